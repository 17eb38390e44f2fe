/*
 * Serves drop-down data for the customer API. Each POST action resolves a business unit name from
 * the request's BUid, then reads dictionary rows from BA_SysEnType or SFA_Industry through the
 * SqlSugarScope in AllCore.sqlContext and maps them to Id/name pairs. The BA_SysEnType lookups use
 * two steps: find a parent row by its Name, then return the rows whose IdParent equals that
 * parent's Id. Results are wrapped by ResultData.Success. On exception the actions log and return
 * either ResultData.Fail or the bare message string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HH.Dingtalk.Core;
using Ralrolix.AppBase.Filters;
using CustomerDto = Ralrolix.TorsaNex.Dtos.CustomerDto;
using Microsoft.AspNetCore.Mvc;
using Ralrolix.AppBase.Dtos.ResDtos;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils.Log;
using SqlSugar;

namespace Ralrolix.TorsaNex.WebApi
{
    public partial class CustomerController : ControllerBase
    {
        [HttpPost]
        [Route("GetLevelList")]
        public object GetLevelList(CustomerDto.getIdParamModel param)
        {
            object result;
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                string buName = GetBUName(param.BUid);
                LogHelper.WriteLog(buName, "OP");
                List<CustomerDto.GetDropDownListDataModel> list = new List<CustomerDto.GetDropDownListDataModel>();
                if (buName == "HT")
                {
                    // ToList materializes every row with that Name and FirstOrDefault keeps the
                    // first, so with duplicate names the database's row order decides which parent
                    // is used.
                    BA_SysEnType enType = db.Queryable<BA_SysEnType>().Where(w => w.Name == "级别HT").ToList().FirstOrDefault();
                    // Zero marks "parent not found". In that case the list below becomes null
                    // rather than empty, and Success is handed null.
                    decimal enTypeId = enType == null ? decimal.Zero : enType.Id;
                    list = enTypeId == decimal.Zero
                        ? null
                        : db.Queryable<BA_SysEnType>()
                            .Where(w => w.IdParent == enTypeId)
                            .Select(s => new CustomerDto.GetDropDownListDataModel { Id = s.Id, name = s.Name })
                            .ToList();
                }
                if (buName == "PPE" || buName == "CWA")
                {
                    BA_SysEnType enType = db.Queryable<BA_SysEnType>().Where(w => w.Name == "级别PPE/CWA").ToList().FirstOrDefault();
                    decimal enTypeId = enType == null ? decimal.Zero : enType.Id;
                    list = enTypeId == decimal.Zero
                        ? null
                        : db.Queryable<BA_SysEnType>()
                            .Where(w => w.IdParent == enTypeId)
                            .Select(s => new CustomerDto.GetDropDownListDataModel { Id = s.Id, name = s.Name })
                            .ToList();
                }
                if (buName == "AUTO")
                {
                    BA_SysEnType enType = db.Queryable<BA_SysEnType>().Where(w => w.Name == "级别AUTO").ToList().FirstOrDefault();
                    decimal enTypeId = enType == null ? decimal.Zero : enType.Id;
                    list = enTypeId == decimal.Zero
                        ? null
                        : db.Queryable<BA_SysEnType>()
                            .Where(w => w.IdParent == enTypeId)
                            .Select(s => new CustomerDto.GetDropDownListDataModel { Id = s.Id, name = s.Name })
                            .ToList();
                }
                result = ResultData.Success(list);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "级别下拉");
                result = ResultData.Fail(ex.Message);
            }
            return result;
        }

        [HttpPost]
        [Route("GetTerminalLevelList")]
        public object GetTerminalLevelList(CustomerDto.getIdParamModel param)
        {
            object result;
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                string buName = GetBUName(param.BUid);
                LogHelper.WriteLog("原事业部名：" + buName, "OP");
                List<CustomerDto.GetDropDownListDataModel> list = new List<CustomerDto.GetDropDownListDataModel>();
                if (buName == "AUTO" || buName == "CWA")
                {
                    // Reads the whole BA_SysEnType table once and filters it in memory for both
                    // the parent and its children. That takes one query instead of two, at the
                    // cost of loading every row.
                    List<BA_SysEnType> enTypes = db.Queryable<BA_SysEnType>().ToList();
                    BA_SysEnType enType = enTypes.Where(w => w.Name == "终端级别").ToList().FirstOrDefault();
                    decimal enTypeId = enType == null ? decimal.Zero : enType.Id;
                    list = enTypeId == decimal.Zero
                        ? null
                        : enTypes.Where(w => w.IdParent == enTypeId)
                            .Select(s => new CustomerDto.GetDropDownListDataModel { Id = s.Id, name = s.Name })
                            .ToList();
                }
                result = ResultData.Success(list);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "终端——级别下拉");
                result = ResultData.Fail(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Business types exist only for the HT unit. Any other unit name yields an empty list, and
        /// a missing HT parent yields null.
        /// </summary>
        [HttpPost]
        [Route("GetBusinessTypeList")]
        public object GetBusinessTypeList(CustomerDto.getIdParamModel param)
        {
            object result;
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                string buName = GetBUName(param.BUid);
                List<CustomerDto.GetDropDownListDataModel> list = new List<CustomerDto.GetDropDownListDataModel>();
                if (buName == "HT")
                {
                    List<BA_SysEnType> enTypes = db.Queryable<BA_SysEnType>().ToList();
                    BA_SysEnType enType = enTypes.Where(w => w.Name == "业务分类HT").ToList().FirstOrDefault();
                    decimal enTypeId = enType == null ? decimal.Zero : enType.Id;
                    list = enTypeId == decimal.Zero
                        ? null
                        : enTypes.Where(w => w.IdParent == enTypeId)
                            .Select(s => new CustomerDto.GetDropDownListDataModel { Id = s.Id, name = s.Name })
                            .ToList();
                }
                result = ResultData.Success(list);
            }
            catch (Exception ex)
            {
                // Logs ex.ToString(), which includes the stack trace, unlike the other actions,
                // which log only the message.
                LogHelper.WriteLog(ex.ToString(), "业务分类");
                // On failure the message string itself is returned, not a ResultData object, so
                // the response shape differs from the success case.
                result = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Returns a plain string, not a ResultData. AUTO gets the first unit label; every other
        /// name, including an empty one, gets the second. Only the GetBUName call can throw inside
        /// the try.
        /// </summary>
        [HttpPost]
        [Route("GetScaleUnitStr")]
        public object GetScaleUnitStr(CustomerDto.getIdParamModel param)
        {
            try
            {
                string buName = GetBUName(param.BUid);
                if (buName == "AUTO")
                {
                    return "万元";
                }
                return "亿元";
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "规模的单位");
                return ResultData.Fail(ex.Message);
            }
        }

        [HttpPost]
        [Route("GetIndustryList")]
        public object GetIndustryList(CustomerDto.getIdParamModel param)
        {
            object result;
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                // Raises the command timeout on the context's Ado object before the role and
                // industry queries run.
                db.Ado.CommandTimeOut = 3000;
                // Looks the unit name up directly in AC_SysRoles instead of calling GetBUName. An
                // unknown BUid leaves the name as "" through the null-conditional and ??.
                string buName = db.Queryable<AC_SysRoles>().First(f => f.Id == param.BUid)?.Name ?? "";
                // Contains is a substring test on BUName. With buName "" every active industry
                // matches, and with "CWA" a BUName that merely includes "CWA" also matches.
                List<CustomerDto.GetDropDownListDataModel> list = db.Queryable<SFA_Industry>()
                    .Where(w => w.State == true && w.BUName.Contains(buName))
                    .Select(s => new CustomerDto.GetDropDownListDataModel { Id = s.Id, name = s.IndustryName })
                    .ToList();
                result = ResultData.Success(list);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "行业");
                result = ex.Message;
            }
            return result;
        }

        [HttpPost]
        [Route("GetIndustryListSearch")]
        public object GetIndustryListSearch(CustomerDto.GetIndustryListSearchParamModel param)
        {
            object result;
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                db.Ado.CommandTimeOut = 3000;
                string buName = db.Queryable<AC_SysRoles>().First(f => f.Id == param.BUid)?.Name ?? "";
                // Uses exact equality, unlike GetIndustryList. With an unknown BUid, buName is ""
                // and only rows whose BUName equals "" match.
                List<CustomerDto.GetDropDownListDataModel> list = db.Queryable<SFA_Industry>()
                    .Where(w => w.State == true && w.BUName == buName)
                    .WhereIF(!string.IsNullOrWhiteSpace(param.SearchValues), w => w.IndustryName.Contains(param.SearchValues))
                    .Select(s => new CustomerDto.GetDropDownListDataModel { Id = s.Id, name = s.IndustryName })
                    .ToList();
                result = ResultData.Success(list);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "行业下拉(模糊搜索)");
                result = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Takes no parameter and does not depend on any business unit. The parent row must match
        /// the given string in both Name and Describe.
        /// </summary>
        [HttpPost]
        [Route("ProductDemandList")]
        public object ProductDemandList()
        {
            object result;
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                // The null-conditional turns "no parent row" into zero, so a missing parent leads
                // to a null list rather than an exception.
                decimal typeId = db.Queryable<BA_SysEnType>()
                    .Where(w => w.Name == "竞品类型" && w.Describe == "竞品类型")
                    .ToList()
                    .FirstOrDefault()?.Id ?? decimal.Zero;
                List<CustomerDto.GetDropDownListDataModel> list = typeId == decimal.Zero
                    ? null
                    : db.Queryable<BA_SysEnType>()
                        .Where(w => w.IdParent == typeId)
                        .Select(s => new CustomerDto.GetDropDownListDataModel { Id = s.Id, name = s.Name })
                        .ToList();
                result = ResultData.Success(list);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "产品需求");
                result = ex.Message;
            }
            return result;
        }
    }
}
