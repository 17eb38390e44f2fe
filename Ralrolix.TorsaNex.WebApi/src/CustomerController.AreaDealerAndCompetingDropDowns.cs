/*
 * Serves POST endpoints on CustomerController that return dropdown options as Id/name pairs
 * wrapped in ResultData.Success. Most lists are read through the SqlSugar context in
 * AllCore.sqlContext. Areas are filtered by city, and competing-goods brands by business unit id.
 * Dealer types and customer abilities are the child rows of a named BA_SysEnType parent, picked
 * from the business unit name that GetBUName returns. The distributor list is two fixed entries
 * built in code. Each action catches its own exceptions, logs the message under a label through
 * LogHelper, and returns either ResultData.Fail or the bare message string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos.CustomerDto;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;
using SqlSugar;
using HH.Dingtalk.Core;

namespace Ralrolix.TorsaNex.WebApi
{
    public partial class CustomerController : ControllerBase
    {
        #region 客户下拉
        /// <summary>
        /// 地区字典下拉
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetArea")]
        public object GetArea(GetAreaParamModel model)
        {
            try
            {
                var sqlcontext = AllCore.sqlContext;
                // Keeps only BA_SysArea rows at LevelType 3 whose idSysArea equals the requested
                // city id. A city with no such rows gives an empty list, which is still returned
                // as a success.
                List<GetDropDownListDataModel> getArea = sqlcontext.Queryable<BA_SysArea>()
                    .Where(w => w.LevelType == 3 && w.idSysArea== model.idCity)
                    .Select(s => new GetDropDownListDataModel
                    {
                        Id = s.Id,
                        name = s.Name
                    }).ToList();
                return ResultData.Success(getArea);
            }
            catch (Exception ex)
            {
                // The error is logged under this endpoint's label, and the message goes back
                // inside a ResultData.Fail result.
                LogHelper.WriteLog(ex.Message, "地区下拉");
                return ResultData.Fail(ex.Message);
            }
        }

        /// <summary>
        /// 所属分销商字典
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetDistributorList")]
        public object GetDistributorList()
        {
            try
            {
                // The options come from code, not from the database, so ids 1 and 2 stay fixed
                // unless this method changes.
                List<GetDropDownListDataModel> getDistributorList = new List<GetDropDownListDataModel>();
                getDistributorList.Add(new GetDropDownListDataModel { Id = 1, name = "分销类客户" });
                getDistributorList.Add(new GetDropDownListDataModel { Id = 2, name = "直供类客户" });
                return ResultData.Success(getDistributorList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "所属分销商");
                // On this error path the raw message string is returned without a ResultData
                // wrapper, so failure responses are shaped differently from success responses.
                return ex.Message;
            }

        }
        /// <summary>
        /// 经销商类型字典
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetDealerTypeList")]
        public object GetDealerTypeList(getIdParamModel param)
        {
            try
            {
                var sqlcontext = AllCore.sqlContext;
                // Starts as an empty list, so a business unit name that matches none of the
                // branches below returns an empty success list.
                List<GetDropDownListDataModel> getDealerTypeList = new List<GetDropDownListDataModel>();
                // The name is compared below against exact strings (HT, PPE, AUTO, CWA), so any
                // other casing or value falls through to the empty list.
                var BUName = GetBUName(param.BUid);//获取BU名称 HT/PPE/AUTO/CWA
                if (BUName == "HT" || BUName == "PPE")
                {
                    // Looks up the parent type row by its exact Name. The id is 0 when the row is
                    // absent, and the query runs a second time to read Id when it is present.
                    var enTypeId = sqlcontext.Queryable<BA_SysEnType>().Where(w => w.Name == "经销商类型HT/PPE").ToList().FirstOrDefault() == null
                    ? 0
                    : sqlcontext.Queryable<BA_SysEnType>().Where(w => w.Name == "经销商类型HT/PPE").ToList().FirstOrDefault().Id;
                    // Children are the rows whose IdParent is the found id. If the parent was not
                    // found, the list becomes null, so Success carries null instead of an empty
                    // list.
                    getDealerTypeList = enTypeId != 0 ? sqlcontext.Queryable<BA_SysEnType>()
                        .Where(w => w.IdParent == enTypeId)
                        .Select(s => new GetDropDownListDataModel
                        {
                            Id = s.Id,
                            name = s.Name
                        }).ToList() : null;
                }
                // The same lookup as the HT/PPE branch, with the AUTO parent name. Each branch is
                // a separate if, but at most one can match a single BUName value.
                if (BUName == "AUTO")
                {
                    var enTypeId = sqlcontext.Queryable<BA_SysEnType>().Where(w => w.Name == "经销商类型AUTO").ToList().FirstOrDefault() == null
                    ? 0
                    : sqlcontext.Queryable<BA_SysEnType>().Where(w => w.Name == "经销商类型AUTO").ToList().FirstOrDefault().Id;
                    getDealerTypeList = enTypeId != 0 ? sqlcontext.Queryable<BA_SysEnType>()
                        .Where(w => w.IdParent == enTypeId)
                        .Select(s => new GetDropDownListDataModel
                        {
                            Id = s.Id,
                            name = s.Name
                        }).ToList() : null;
                }
                // The CWA branch follows the same pattern with its own parent row name.
                if (BUName == "CWA")
                {
                    var enTypeId = sqlcontext.Queryable<BA_SysEnType>().Where(w => w.Name == "经销商类型CWA").ToList().FirstOrDefault() == null
                    ? 0
                    : sqlcontext.Queryable<BA_SysEnType>().Where(w => w.Name == "经销商类型CWA").ToList().FirstOrDefault().Id;
                    getDealerTypeList = enTypeId != 0 ? sqlcontext.Queryable<BA_SysEnType>()
                        .Where(w => w.IdParent == enTypeId)
                        .Select(s => new GetDropDownListDataModel
                        {
                            Id = s.Id,
                            name = s.Name
                        }).ToList() : null;
                }

                // For example, BUName "PPE" returns the children of the HT/PPE parent, and BUName
                // "X" returns the empty list created above.
                return ResultData.Success(getDealerTypeList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "经销商类型");
                return ex.Message;
            }

        }
        #endregion

        #region 市场检查
        /// <summary>
        /// 竞品_渠道字典
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("CompetingProducts_Channel")]
        public object CompetingProducts_Channel(getIdParamModel model)
        {
            try
            {
                // Wrapping both sides in commas stops partial matches. For stored BUid "3,12" the
                // test string is ",3,12,". Id 12 looks for ",12," and matches, while id 1 looks
                // for ",1," and does not, even though "12" contains "1".
                var sqlcontext = AllCore.sqlContext;
                // BUid on SFA_CompetingGoods is a comma-separated list of business unit ids; the
                // id has to equal one of its items. Only rows with State true are listed.
                List<GetDropDownListDataModel> CompetingProducts_Channel = sqlcontext.Queryable<SFA_CompetingGoods>()
                    .Where(w => w.State == true && ("," + w.BUid + ",").Contains("," + model.BUid.ToString() + ","))
                    .Select(s => new GetDropDownListDataModel
                    {
                        Id = s.Id,
                        name = s.BrandName
                    }).ToList();
                return ResultData.Success(CompetingProducts_Channel);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "竞品_渠道");
                // As in the other dropdowns, the bare error message is returned here rather than a
                // ResultData result.
                return ex.Message;
            }
        }
        /// <summary>
        /// 竞品_终端字典
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("CompetingProducts_Terminal")]
        public object CompetingProducts_Terminal(getIdParamModel model)
        {
            try
            {
                // Any change to the filter in one of the two competing-goods endpoints has to be
                // repeated in the other to keep both lists the same.
                var sqlcontext = AllCore.sqlContext;
                // Same query as the channel list: both dropdowns read the same brand rows,
                // filtered by active state and the BU id in the list.
                List<GetDropDownListDataModel> CompetingProducts_Terminal = sqlcontext.Queryable<SFA_CompetingGoods>()
                    .Where(w => w.State == true && ("," + w.BUid + ",").Contains("," + model.BUid.ToString() + ","))
                    .Select(s => new GetDropDownListDataModel
                    {
                        Id = s.Id,
                        name = s.BrandName
                    }).ToList();
                return ResultData.Success(CompetingProducts_Terminal);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "竞品_终端");
                return ex.Message;
            }
        }

        #endregion

        #region 2023-新增代理权
        /// <summary>
        /// 客户能力字典
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetCustPowerList")]
        public object GetCustPowerList(getIdParamModel param)
        {

            try
            {
                var sqlcontext = AllCore.sqlContext;

                // Only the AUTO business unit has a customer-ability list here. HT, PPE, CWA and
                // unknown names keep the empty list created below.
                var BUName = GetBUName(param.BUid);//获取BU名称 HT/PPE/AUTO/CWA

                List<GetDropDownListDataModel> custPowerList = new List<GetDropDownListDataModel>();
                if (BUName == "AUTO")
                {
                    // The parent BA_SysEnType row is found by exact name, and its id falls back to
                    // 0 when no row exists. A second query reads the Id.
                    var enTypeId = sqlcontext.Queryable<BA_SysEnType>().Where(w => w.Name == "客户能力AUTO").ToList().FirstOrDefault() == null
                        ? 0
                        : sqlcontext.Queryable<BA_SysEnType>().Where(w => w.Name == "客户能力AUTO").ToList().FirstOrDefault().Id;
                    // With a missing parent the result is null rather than empty, so callers of
                    // this endpoint can receive either shape for "no options".
                    custPowerList = enTypeId != 0 ? sqlcontext.Queryable<BA_SysEnType>()
                        .Where(w => w.IdParent == enTypeId)
                        .Select(s => new GetDropDownListDataModel
                        {
                            Id = s.Id,
                            name = s.Name
                        }).ToList() : null;
                }

                // The list is always wrapped in Success on this path, whether it holds rows, is
                // empty, or is null.
                return ResultData.Success(custPowerList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "客户能力");
                // The failure is logged under this endpoint's own label, and the plain message
                // string is returned.
                return ex.Message;
            }
        }
        #endregion
    }
}
