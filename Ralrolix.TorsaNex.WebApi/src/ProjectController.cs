/*
 * Resolves the signed-in person from the identity name and serves dropdown data: project stages,
 * the business divisions that person may see, a paged terminal-customer search limited by dynamic
 * permissions, and one terminal's level names and sales rep. The person id from GetIdPerson feeds
 * the division and customer queries through DataControlMethod. Each of the four endpoints catches
 * any exception, logs it, and returns the bare message string instead of a ResultData object.
 */
using HH.Dingtalk.Core;
using HH.Project.Data;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos;
using Ralrolix.TorsaNex.Dtos.ProjectDto;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
namespace Ralrolix.TorsaNex.WebApi
{
    [Route("api/project")]
    [ApiController]
    [HHAuthIdentity]
    public partial class ProjectController : ControllerBase
    {
        /// <summary>
        /// 获取登录人员Id
        /// </summary>
        /// <returns></returns>
        public decimal GetIdPerson()
        {
            var sqlContext = AllCore.sqlContext;
            string psnNumOrMobile = User.Identity.Name;
            // The identity name is matched only against PsnNum. When no person matches,
            // FirstOrDefault yields 0, and callers pass that 0 on unchanged.
            var idList = sqlContext.Ado.SqlQuery<decimal>("SELECT Id FROM  OR_Person WHERE PsnNum = @PsnNum", new { PsnNum = psnNumOrMobile });//当前登录人的Id
            return idList.FirstOrDefault();
        }
        #region 下拉

        /// <summary>
        /// 项目阶段下拉列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("ProjectStageList")]
        public object ProjectStageList()
        {
            try
            {
                var sqlContext = AllCore.sqlContext;
                // The type id falls back to 0 when no "项目" / "客户类型" row exists. The stage query
                // then returns only stages stored with IdType 0, which may be none.
                decimal typeId = sqlContext.Queryable<BA_SysEnType>().Where(w => w.Name == "项目" && w.Describe == "客户类型").Select(s => s.Id).ToList().FirstOrDefault();
                var query = sqlContext.Queryable<DV_VisitStage>().Where(w => w.IdType == typeId).Select(s => new ProjectDto.GetDropDownListDataModel
                {
                    id = s.Id,
                    name = s.Name,
                }).ToList();

                return ResultData.Success(query);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "项目阶段下拉");
                return e.Message;
            }
        }
        /// <summary>
        /// 事业部下拉列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetBUList")]
        public object GetBUList()
        {
            try
            {
                var sqlContext = AllCore.sqlContext;
                // SqlSugar measures this timeout in seconds, so the query below may run for a long
                // time before failing.
                sqlContext.Ado.CommandTimeOut = 3000;
                decimal psnId = GetIdPerson();//当前登录人的Id
                // Only roles whose id is in this list, that belong to the "销售业务" group and that
                // have a non-null BuName end up in the dropdown.
                var idBuList = DataControlMethod.GetBUIdList(psnId);//事业部Id集合
                var query = sqlContext.Queryable<AC_SysRoles>().Where(w => idBuList.Contains(w.Id) && w.RoleGroup == "销售业务" && w.BuName != null).Select(s => new ProjectDto.GetDropDownListDataModel
                {
                    id = s.Id,
                    name = s.Name,
                }).ToList();
                return ResultData.Success(query);
            }
            catch (Exception e)
            {
                // An exception whose full text contains "中文" is logged with a fixed short message.
                // Any other exception is logged with e.ToString(), which includes the stack trace.
                if (e.ToString().Contains("中文"))
                {
                    LogHelper.WriteLog("Chinese not host", "事业部下拉three");
                }
                else
                {
                    LogHelper.WriteLog(e.ToString(), "事业部下拉");
                }
                return e.Message;
            }
        }
        /// <summary>
        /// 终端客户下拉列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("TerminalCustomerList")]
        public object TerminalCustomerList(TerminalCustomerListParamModel model)
        {
            try
            {
                var sqlContext = AllCore.sqlContext;
                decimal psnId = GetIdPerson();//当前登录人的Id
                bool isAdmin = DataControlMethod.GetIsAdmin(psnId);//是否为系统管理员

                // This works like the stage lookup but uses the "终端" type, and falls back to 0
                // when the row is missing.
                decimal typeId = sqlContext.Queryable<BA_SysEnType>().Where(w => w.Name == "终端" && w.Describe == "客户类型").Select(s => s.Id).ToList().FirstOrDefault();
                #region 动态权限
                //查询用户在动态控制表中符合当前实体的具体条件选项
                List<IConditionalModel> conModels = DataControlMethod.ConvertDynamicPermissions(DataControlMethod.DynamicPermissions(User.Identity.Name,psnId, 7, this,ref isAdmin));
                var query = AllCore.sqlContext.Queryable<CUS_Customer>()
                    .WhereIF(!isAdmin && conModels.Count == 0, x => false)//为空则不开放权限
                    .Where(conModels)
                    .Where(w =>
                    w.BusinessDivision == model.buid//事业部
                    && w.CustomerTypeId == typeId//客户类型
                    && w.Status == true//是否锁定客户
                    && w.ApprovalStatus == 1
                    );
                query.WhereIF(!string.IsNullOrWhiteSpace(model.searchValue), w => w.CompanyName.Contains(model.searchValue));

                int totalCount = 0;
                // ToPageList sets totalCount, through ref, to the number of matches across all
                // pages, not only those on this page.
                var list = query.Select(s => new ProjectDto.GetDropDownListDataModel
                {
                    id = s.Id,
                    name = s.CompanyName,
                }).ToPageList(model.pageIndex, model.pageSize, ref totalCount);

                // The page count is rounded up. For example, 45 matches with pageSize 20 gives
                // 2.25, which becomes 3. A pageSize of 0 makes the decimal division throw, and the
                // request ends in the catch block.
                var pageCount = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(totalCount) / Convert.ToDecimal(model.pageSize)));
                PagedList<ProjectDto.GetDropDownListDataModel> result = new PagedList<ProjectDto.GetDropDownListDataModel>
                {
                    TotalItemCount = totalCount,
                    PageCount = pageCount,
                    PageSize = model.pageSize,
                    PageIndex = model.pageIndex,
                    DataList = list,
                };
                #endregion
                return ResultData.Success(result);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "终端客户下拉");
                return e.Message;
            }
        }
        /// <summary>
        /// 终端级别、终端负责人
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetTerminalLevelAndSales")]
        public object GetTerminalLevelAndSales(GetTerminalLevelAndSalesParamModel model)
        {
            try
            {
                var sqlContext = AllCore.sqlContext;
                #region 终端级别
                // Full-width commas are turned into ASCII commas before splitting. A missing
                // customer or an empty level field gives an empty array, so levelStr comes out as
                // "".
                var idlist = sqlContext.Queryable<CUS_Customer>().First(f => f.Id == model.idTerminal)?.TeminalLevel?.Replace("，", ",")?.Split(',') ?? new string[] { };
                List<string> temList = sqlContext.Queryable<BA_SysEnType>().Where(w => idlist.Contains(w.Id.ToString())).Select(s => s.Name).ToList();
                var levelStr = String.Join("、", temList);
                #endregion

                #region 终端负责人
                // Falls back to 0 when the customer is missing or has no rep. The person lookup
                // then finds no one, and salesName becomes "".
                var salesId = sqlContext.Queryable<CUS_Customer>().First(f => f.Id == model.idTerminal)?.SalesRepresentativer ?? 0;
                var salesName = sqlContext.Queryable<OR_Person>().First(f => f.Id == salesId)?.Name ?? "";//销售代表
                #endregion

                var query = new ProjectDto.GetTerminalLevelAndSalesDataModel
                {
                    levelStr = levelStr,
                    salesName = salesName
                };

                return ResultData.Success(query);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "获取终端级别、终端销售");
                return e.Message;
            }
        }
        #endregion
    }
}
