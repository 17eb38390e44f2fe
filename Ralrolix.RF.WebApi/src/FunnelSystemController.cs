/*
 * Serves funnel reports for a business division. The channel, terminal and project endpoints
 * resolve the division's name and a customer-type id, then load that type's visit stages by
 * descending Sn. For each stage they gather the matching customer or project ids and keep a
 * running count. The two visit endpoints return three fixed rows wrapped in a single page. Any
 * exception is logged under a page label, and its message string is returned instead of a
 * ResultData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HH.Dingtalk.Core;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.RF.Dtos.FunnelDto;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Ralrolix.RF.WebApi
{
    [Route("api/Funnel")]
    [ApiController]
    [HHAuthIdentity]
    public class FunnelSystemController : ControllerBase
    {
        /// <summary>
        /// Projection of one visit-stage row; id is matched against a customer's FunnelStatus or a
        /// project's IdStage, and sn orders the funnel.
        /// </summary>
        public class getStageModel
        {
            public decimal id { set; get; }
            public decimal sn { set; get; }
            public string name { set; get; }
        }
        [HttpPost]
        [Route("GetStr")]
        public string GetStr()
        {
            // Returns a constant string and touches no data.
            return "111111111";
        }

        /// <summary>
        /// 渠道状态漏斗页面
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("FunnelStateLists")]
        public object FunnelStateLists(FunnelStateParamModel model)
        {
            try
            {
                var dbContext = AllCore.sqlContext;
                // A zero or negative division id is rejected before any query runs.
                if(model.buId <= 0)
                {
                    return ResultData.Fail("请先选择事业部！");
                }
                // If no role row has this id, the lookup ends in the catch block, and the message
                // is returned as the response.
                var buName = dbContext.Queryable<HH.Project.Dtos.AC_SysRoles>().First(f => f.Id == model.buId).Name;
                // The channel customer type is found by matching both its Name and its Describe
                // text; all stages and customers below are filtered by this id.
                var qudaoTypeId = dbContext.Queryable<HH.Project.Dtos.BA_SysEnType>().First(f => f.Name == "渠道" && f.Describe == "客户类型").Id;
                // Stages come back highest Sn first, so the running count below accumulates from
                // the highest-Sn stage downward.
                var result = dbContext.Queryable<HH.Project.Dtos.世达.DV_VisitStage>().Where(w => w.IdType == qudaoTypeId).OrderBy(o => o.Sn, SqlSugar.OrderByType.Desc).Select(s => new getStageModel
                {
                    id = s.Id,
                    sn = s.Sn,
                    name = s.Name
                }).ToList();
                var resultList = new List<FunnelStateDataModel>();
                // Running total shared across loop iterations, not reset per stage.
                int customerNum = 0;
                foreach (var item in result)
                {
                    // One query runs per stage, restricted to this division, the channel type and
                    // customers whose FunnelStatus equals the stage id.
                    var idCustomerList = dbContext.Queryable<HH.Project.Dtos.世达.CUS_Customer>().Where(w => w.BusinessDivision == model.buId && 
                    w.CustomerTypeId == qudaoTypeId && w.FunnelStatus == item.id).Select(s => s.Id).ToList();
                    // Each row's count is cumulative. With stages Sn 3, 2, 1 holding 5, 2 and 4
                    // customers, the rows get 5, 7 and 11.
                    customerNum += idCustomerList.Count();
                    resultList.Add(new FunnelStateDataModel
                    {
                        sn = item.sn,
                        buName = buName,
                        visitResult = item.name,
                        customerNum = customerNum,
                        idCustomerList = string.Join(",", idCustomerList)
                    });
                }
                // Rows are re-sorted ascending by sn, so the example above becomes sn 1 → 11, sn 2
                // → 7, sn 3 → 5, and the lowest-sn stage carries the widest total.
                return ResultData.Success(resultList.OrderBy(o=>o.sn).ToList());
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message,"渠道状态漏斗页面");
                // Callers receive a bare string here, while success and validation paths return
                // ResultData.
                return ex.Message;
            }
        }

        /// <summary>
        /// 终端状态漏斗页面
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("TerminalStateList")]
        public object TerminalStateList(TerminalStateParamModel model)
        {
            try
            {
                var dbContext = AllCore.sqlContext;
                if (model.buId <= 0)
                {
                    return ResultData.Fail("请先选择事业部！");
                }
                var buName = dbContext.Queryable<HH.Project.Dtos.AC_SysRoles>().First(f => f.Id == model.buId).Name;
                // Same flow as the channel funnel, but the customer type is matched on the
                // terminal name.
                var zhongTypeId = dbContext.Queryable<HH.Project.Dtos.BA_SysEnType>().First(f => f.Name == "终端" && f.Describe == "客户类型").Id;
                var result = dbContext.Queryable<HH.Project.Dtos.世达.DV_VisitStage>().Where(w => w.IdType == zhongTypeId).OrderBy(o => o.Sn, SqlSugar.OrderByType.Desc).Select(s => new getStageModel
                {
                    id = s.Id,
                    sn = s.Sn,
                    name = s.Name
                }).ToList();
                var resultList = new List<TerminalStateDataModel>();
                int customerNum = 0;
                foreach (var item in result)
                {
                    var idCustomerList = dbContext.Queryable<HH.Project.Dtos.世达.CUS_Customer>().Where(w => w.BusinessDivision == model.buId &&
                    w.CustomerTypeId == zhongTypeId && w.FunnelStatus == item.id).Select(s => s.Id).ToList();
                    // Cumulative in the same way as the channel funnel, counting from the
                    // highest-Sn stage.
                    customerNum += idCustomerList.Count();
                    resultList.Add(new TerminalStateDataModel
                    {
                        sn = item.sn,
                        buName = buName,
                        visitResult = item.name,
                        customerNum = customerNum,
                        idCustomerList = string.Join(",", idCustomerList)
                    });
                }
                // Re-sorted ascending by sn after the descending accumulation.
                return ResultData.Success(resultList.OrderBy(o => o.sn).ToList());
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "终端状态漏斗页面");
                return ex.Message;
            }
        }

        /// <summary>
        /// 渠道访问漏斗页面
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("FunnelVisitList")]
        public object FunnelVisitList(FunnelVisitParamModel model)
        {
            try
            {
                var dataList = new List<FunnelVisitDataModel>();
                // Fixed sample rows; the request's fields other than paging are not read.
                dataList.Add(new FunnelVisitDataModel { department = "HT", visitResult = "会面", customerNum = 110 });
                dataList.Add(new FunnelVisitDataModel { department = "PPE", visitResult = "成交", customerNum = 130 });
                dataList.Add(new FunnelVisitDataModel { department = "HT", visitResult = "会面", customerNum = 180 });

                // The totals are hard-coded to match the three rows. pageSize and pageIndex are
                // echoed back without slicing the list.
                var pageInfo = new PagedList<FunnelVisitDataModel>()
                {
                    TotalItemCount = 3,
                    PageCount = 1,
                    PageSize = model.pageSize,
                    PageIndex = model.pageIndex,
                    DataList = dataList
                };
                return ResultData.Success(pageInfo);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "渠道访问漏斗页面");
                return ex.Message;
            }
        }

        /// <summary>
        /// 终端漏斗
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("TerminalVisitList")]
        public object TerminalVisitList(TerminalVisitParamModel model)
        {
            try
            {
                var dataList = new List<TerminalVisitDataModel>();
                // Fixed sample rows, in the same style as the channel visit list.
                dataList.Add(new TerminalVisitDataModel { department = "HT", visitResult = "成交", customerNum = 130 });
                dataList.Add(new TerminalVisitDataModel { department = "PPE", visitResult = "会面", customerNum = 150 });
                dataList.Add(new TerminalVisitDataModel { department = "HT", visitResult = "会面", customerNum = 130 });

                // The counts are fixed at three items on one page, whatever paging values are
                // supplied.
                var pageInfo = new PagedList<TerminalVisitDataModel>()
                {
                    TotalItemCount = 3,
                    PageCount = 1,
                    PageSize = model.pageSize,
                    PageIndex = model.pageIndex,
                    DataList = dataList
                };
                return ResultData.Success(pageInfo);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "终端访问漏斗页面");
                return ex.Message;
            }
        }

        /// <summary>
        /// 项目阶段
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("ProjectAccessFunnelList")]
        public object ProjectAccessFunnelList(ProjectVisitParamModel model)
        {
            try
            {
                var dbContext = AllCore.sqlContext;
                // Unlike the state funnels, no positive-buId check comes first, so an unmatched id
                // reaches the catch block through this lookup.
                var buName = dbContext.Queryable<HH.Project.Dtos.AC_SysRoles>().First(f => f.Id == model.buId).Name;
                // Only the stages of the project customer type are used; projects themselves are
                // not filtered by type below.
                var projectTypeId = dbContext.Queryable<HH.Project.Dtos.BA_SysEnType>().First(f => f.Name == "项目" && f.Describe == "客户类型").Id;
                var projectStage = dbContext.Queryable<HH.Project.Dtos.世达.DV_VisitStage>().Where(w => w.IdType == projectTypeId).OrderBy(o => o.Sn, SqlSugar.OrderByType.Desc).Select(s => new getStageModel
                {
                    id = s.Id,
                    sn = s.Sn,
                    name = s.Name
                }).ToList();
                var resultList = new List<ProjectVisitDataModel>();
                int customerNum = 0;
                foreach (var item in projectStage)
                {
                    // Counts PR_Project rows by BuId and IdStage, so the ids collected here are
                    // project ids despite the variable name.
                    var idCustomerList = dbContext.Queryable<HH.Project.Dtos.世达.PR_Project>().Where(w => w.BuId == model.buId &&
                    w.IdStage == item.id).Select(s => s.Id).ToList();

                    // Running total across stages, from the highest Sn downward as in the state
                    // funnels.
                    customerNum += idCustomerList.Count();
                    // No sn is copied onto these rows, so they cannot be re-sorted by stage
                    // afterwards.
                    resultList.Add(new ProjectVisitDataModel
                    {
                        buName = buName,
                        visitResult = item.name,
                        customerNum = customerNum,
                        idCustomerList = string.Join(",", idCustomerList)
                    });
                }
                // Returned in the descending-Sn order of the loop, so the largest cumulative count
                // is the last row, the reverse of the state endpoints.
                return ResultData.Success(resultList);
            }
            catch (Exception ex)
            {
                // Logged under the project page label; the raw message is then returned to the
                // caller.
                LogHelper.WriteLog(ex.Message, "项目访问漏斗页面");
                return ex.Message;
            }
        }
    }
}
