/*
 * Serves POST endpoints to list, add, read, edit and switch on or off competing-goods records in
 * SFA_CompetingGoods, all through the shared SqlSugar context AllCore.sqlContext. Each record
 * keeps its business-unit role ids as one comma-joined string in BUid. Add and edit build that
 * string with string.Join, details splits it back into decimals, and the list both filters on it
 * and turns it into role names through GetBuName. GetIdPerson maps the signed-in user name to a
 * person Id that is stamped on new records. Every endpoint catches exceptions, logs the message
 * under a Chinese label and returns the bare message string in place of a ResultData.
 */
using HH.Dingtalk.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using HH.Project.Dtos.世达;
using Microsoft.AspNetCore.Mvc;
using HH.Project.Dtos;
using Ralrolix.TorsaNex.Dtos;
using Ralrolix.AppBase.Dtos.ResDtos;
using Microsoft.Extensions.FileProviders;
using Ralrolix.AppBase.Filters;
using HH.Project.Utils.Log;
using SqlSugar;
using static Ralrolix.TorsaNex.Dtos.CompetingGoodsDto;

namespace Ralrolix.TorsaNex.WebApi
{
    [Route("api/CompetingGoods")]
    [ApiController]
    [HHAuthIdentity]
    public class CompetingGoodsController : ControllerBase
    {
      
        /// <summary>
        /// Finds the OR_Person row whose PsnNum equals User.Identity.Name and returns its Id. If no
        /// person matches, FirstOrDefault gives 0.
        /// </summary>
        public decimal GetIdPerson()
        {
            var db = AllCore.sqlContext;
            var ding = User.Identity.Name;
            var idList = db.Ado.SqlQuery<decimal>("SELECT Id FROM  OR_Person WHERE PsnNum = @PsnNum",
            new
            {
                PsnNum = ding
            });
            return idList.FirstOrDefault();
        }

        #region 获取角色名称
        /// <summary>
        /// 获取角色名称
        /// </summary>
        /// <param name="buidStr"></param>
        /// <returns></returns>
        private static string GetBuName(string buidStr)
        {
            var db = AllCore.sqlContext;
            // Every comma-separated piece must be numeric, or Convert.ToDecimal throws; an empty
            // piece such as the middle of "1,,2" also throws. Each id costs one query.
            var buIds = buidStr.Split(',');
            var buNames = new List<string>();
            foreach (var id in buIds)
            {
                var ids = Convert.ToDecimal(id);
                // First returns null when no role has this id; such an id adds no name.
                var name = db.Queryable<AC_SysRoles>().First(f => f.Id == ids)?.Name;
                if (name != null) buNames.Add(name);
            }
            // Joins the names with "、", so ids "3,7" for roles named A and B give "A、B". If no id
            // resolves, the result is an empty string.
            return string.Join("、", buNames);
        }
        #endregion

        /// <summary>
        /// 获取竞品列表
        /// </summary>
        [HttpPost]
        [Route("GetCompetingGoodsList")]
        public object GetCompetingGoodsList(GetCompetingGoodsListParamModel model)
        {
            try
            {
                var db = AllCore.sqlContext;
                var roleList = db.Queryable<AC_SysRoles>().ToList();
                // Each WhereIF filter applies only when its condition holds. Both sides of the
                // BUid test are wrapped in commas so only a whole id matches: buId 2 finds ",2,"
                // in ",3,2," but not in ",12,3,". Until paging is done, buName holds the raw BUid
                // string. A State of true shows "打开", and any other value shows "关闭".
                var inputDtos = db.Queryable<SFA_CompetingGoods>()
                 .WhereIF(!string.IsNullOrWhiteSpace(model.brandName), w => w.BrandName.Contains(model.brandName))
                 .WhereIF(model.buId != 0, w => ("," + w.BUid + ",").Contains("," + model.buId.ToString() + ","))
                 .Select(s => new GetCompetingGoodsListDataModel
                 {
                     id = s.Id,
                     brandName = s.BrandName,
                     buName = s.BUid,
                     stateName = s.State == true ? "打开" : "关闭"
                 });
                var totalItemCount = 0;
                // ToPageList fetches only the requested page and sets totalItemCount through the
                // ref argument.
                var pageList = inputDtos.ToPageList(model.pageIndex, model.pageSize, ref totalItemCount);
                // Rounds up, so 23 items at pageSize 10 give 3 pages. A pageSize of 0 throws
                // DivideByZeroException, which lands in the catch.
                var pageCount = Convert.ToInt32(Math.Ceiling((Convert.ToDecimal(totalItemCount) / Convert.ToDecimal(model.pageSize))));

                // Role names are resolved row by row after paging, so only rows on the current
                // page cost GetBuName queries.
                var outputDtos = new PagedList<GetCompetingGoodsListDataModel>
                {
                    TotalItemCount = totalItemCount,
                    PageCount = pageCount,
                    PageSize = model.pageSize,
                    PageIndex = model.pageIndex,
                    DataList = pageList.Select(s => new GetCompetingGoodsListDataModel
                    {
                        id = s.id,
                        brandName = s.brandName,
                        buName = GetBuName(s.buName),
                        stateName = s.stateName
                    }).ToList()
                };
                return ResultData.Success(outputDtos);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "竞品列表");
                return ex.Message;
            }
        }

        /// <summary>
        /// 添加竞品
        /// </summary>
        [HttpPost]
        [Route("AddCompetingGoods")]
        public object AddCompetingGoods(AddCompetingGoodsParamModel model)
        {
            try
            {
                var db = AllCore.sqlContext;
                // Failed checks return their message through ResultData.Success, not Fail.
                if (string.IsNullOrWhiteSpace(model.brandName))
                {
                    return ResultData.Success("请输入品牌名称！"); ;
                }
                if (model.buId.Count() == 0)
                {
                    return ResultData.Success("请选择事业部！"); ;
                }
                // GetIdPerson runs twice, once for IdCreater and once inside the name lookup.
                // Creater is null when no person matches, and every new record starts with State
                // true.
                var data = new SFA_CompetingGoods()
                {
                    IdCreater = GetIdPerson(),
                    Creater = db.Queryable<OR_Person>().Where(w => w.Id == GetIdPerson()).Select(s => s.Name).ToList().FirstOrDefault(),
                    CreateTime = System.DateTime.Now,
                    BrandName = model.brandName,
                    BUid = string.Join(",", model.buId),
                    State = true
                };

                var result = db.Insertable<SFA_CompetingGoods>(data).ExecuteCommand();
                // Both outcomes of the insert are returned through ResultData.Success, told apart
                // only by the message text.
                if (result > 0)
                {
                    return ResultData.Success("提交成功"); ;
                }
                else
                {
                    return ResultData.Success("提交失败"); ;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "竞品新增");
                return ex.Message;
            }
        }

        /// <summary>
        /// 竞品详情
        /// </summary>
        [HttpPost]
        [Route("CompetingGoodsDetails")]
        public object CompetingGoodsDetails(CompetingGoodsDetailsParamModel model)
        {
            try
            {
                var ids = new List<decimal>();
                var db = AllCore.sqlContext;
                // When no record has this id, First returns null and reading BUid throws; the
                // catch then returns the exception message.
                var data = db.Queryable<SFA_CompetingGoods>().First(f => f.Id == model.id);
                foreach (var str in data.BUid.Split(','))
                {
                    // decimal.Parse throws on any non-numeric piece, so one bad stored id fails
                    // the whole request.
                    ids.Add(decimal.Parse(str));
                }

                var outputDtos = new CompetingGoodsDetailsDataModel
                {
                   brandName = data.BrandName,
                   buId = ids
                };
                return ResultData.Success(outputDtos);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "竞品详情");
                return ex.Message;
            }
        }

        /// <summary>
        /// 编辑竞品
        /// </summary>
        [HttpPost]
        [Route("UpdateCompetingGoods")]
        public object UpdateCompetingGoods(UpdateCompetingGoodsParamModel model)
        {
            try
            {
                var db = AllCore.sqlContext;
                if (string.IsNullOrWhiteSpace(model.brandName))
                {
                    return ResultData.Success("请输入品牌名称！"); ;
                }
                if (model.buId.Count() == 0)
                {
                    return ResultData.Success("请选择事业部！"); ;
                }
                // The entity carries only Id and the two edited fields. UpdateColumns below limits
                // the UPDATE to BrandName and BUid, so Creater, CreateTime and State stay as
                // stored.
                var data = new SFA_CompetingGoods()
                {
                    Id = model.id,
                    BrandName = model.brandName,
                    BUid = string.Join(",", model.buId),
                  
                };
               var result = db.Updateable<SFA_CompetingGoods>(data).UpdateColumns(it => new { it.BrandName, it.BUid }).ExecuteCommand();
               // When no row matches model.id, zero rows change and the result is ResultData.Fail.
               if (result>0)
               {
                    return ResultData.Success("提交成功"); ;
               }
               else
               {
                    return ResultData.Fail("提交失败"); ;
               }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "竞品编辑");
                return ex.Message;
            }
        }

        /// <summary>
        /// 更改状态
        /// </summary>
        [HttpPost]
        [Route("UpdateGoodsState")]
        public object UpdateGoodsState(UpdateGoodsStateParamModel model)
        {
            try
            {
                var db = AllCore.sqlContext;
                // SetColumns writes only State, on the row chosen by the Where clause, and leaves
                // every other column unchanged.
                var result = db.Updateable<SFA_CompetingGoods>()
                    .SetColumns(it => new SFA_CompetingGoods() { State = model.state })
                    .Where(it => it.Id == model.Id).ExecuteCommand();
                // An unknown Id affects 0 rows and is reported as the failure "修改失败".
                if (result > 0)
                    return ResultData.Success("修改成功");
                else

                    return ResultData.Fail("修改失败");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "竞品修改状态");
                return ex.Message;
            }
        }     
    }
   
}
