/*
 * Builds a two-entry visit summary for the app home page. The first entry holds the figures of the
 * requesting or named person, and the second holds the figures of everyone in that person's
 * visible staff list. The request's Day, Mouth or Year flag picks a time window, which filters the
 * plan, return-plan and visit queries. Those queries are then narrowed to the staff list, loaded
 * into memory and counted with LINQ. Order totals are read separately for the current calendar
 * year.
 */
using HH.Project.Data;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils;
using HH.Project.Utils.Log;
using HH.Dingtalk.Core;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Syncfusion.XlsIO;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Ralrolix.AppBase;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos;
using Ralrolix.TorsaNex.WebApi;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// App首页
    /// </summary>
    public partial class AppHomeController : ControllerBase
    {   /// <summary>
        /// 拜访信息总览
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Microsoft.AspNetCore.Mvc.Route("GetVisitInfo")]
        public object GetVisitInfo(GetCurrentVisitPlanReq model)
        {
            try
            {
                List<GetCurrentVisitPlanRes> result = new List<GetCurrentVisitPlanRes>();
                SqlSugarScope context = AllCore.sqlContext;
                // SqlSugar reads CommandTimeOut in seconds, and the value is set on the context
                // taken from AllCore.sqlContext, so later commands through that context use it
                // too.
                context.Ado.CommandTimeOut = 3000;
                DateTime now = DateTime.Now;
                //计划
                var planq = context.Queryable<WP_VisitPlanRecord>();
                //周返回计划
                var returnq = context.Queryable<WP_ReturnVisitPlanRecord>();
                //日拜访记录
                var visitq = context.Queryable<DV_DayVisitRecord>();
                var orderq = context.Queryable<SU_OrderUpload>();
                // model1 carries the single person's figures and model2 the team's; each figure
                // below is computed twice, once over the whole staff list and once restricted to
                // IdCreater equal to personid.
                GetCurrentVisitPlanRes model1 = new GetCurrentVisitPlanRes(); model1.isTeam = false;
                GetCurrentVisitPlanRes model2 = new GetCurrentVisitPlanRes(); model2.isTeam = true;
                // When none of Day, Mouth or Year is set, both bounds keep DateTime.MinValue, so
                // the range filters below compare against that single instant.
                DateTime starttime = new DateTime();
                DateTime dateTime = new DateTime();
                // The three flags are checked in order and each overwrites the bounds, so if
                // several are set Day wins over Year and Year wins over Mouth.
                if (model.Mouth)
                {
                    // The last day comes from the current UI culture's calendar; for a 30-day
                    // month the window runs from day 1 at 00:00:00 to day 30 at 23:59:59, with
                    // both bounds built as text and parsed back by Convert.ToDateTime.
                    int days = Thread.CurrentThread.CurrentUICulture.Calendar.GetDaysInMonth(now.Year, now.Month);
                    starttime = Convert.ToDateTime(now.ToString("yyyy") + "-" + now.ToString("MM") + "-" + 1 + " " + "00:00:00");
                    dateTime = Convert.ToDateTime(now.ToString("yyyy") + "-" + now.ToString("MM") + "-" + days + " " + "23:59:59");
                }
                if (model.Year)
                {
                    starttime = Convert.ToDateTime(now.ToString("yyyy") + "-" + "01" + "-" + "01" + " " + "00:00:00");
                    dateTime = Convert.ToDateTime(now.ToString("yyyy") + "-" + "12" + "-" + "31" + " " + "23:59:59");
                }
                if (model.Day)
                {
                    starttime = Convert.ToDateTime(now.ToString("yyyy-MM-dd 00:00:00"));

                    dateTime = Convert.ToDateTime(now.ToString("yyyy-MM-dd 23:59:59"));
                }

                // Plans and return plans keep date and time in separate columns, so the filter
                // joins them with a space and converts the result to a date in SQL before
                // comparing; visits use their single VisitTime column instead.
                planq = planq.Where(s => SqlFunc.ToDate(SqlFunc.MergeString(s.Date, " ", s.Time)) >= starttime && SqlFunc.ToDate(SqlFunc.MergeString(s.Date, " ", s.Time)) <= dateTime);
                returnq = returnq.Where(s => SqlFunc.ToDate(SqlFunc.MergeString(s.Date, " ", s.Time)) >= starttime && SqlFunc.ToDate(SqlFunc.MergeString(s.Date, " ", s.Time)) <= dateTime);
                visitq = visitq.Where(d => SqlFunc.ToDate(d.VisitTime) >= starttime && SqlFunc.ToDate(d.VisitTime) <= dateTime);

                decimal personid = default(decimal);
                // With no code the caller's own person id is used; with a code the person is
                // looked up by PsnNum, an unknown code gives id 0, and CanViewPerson must approve
                // the id before any data is read.
                if (string.IsNullOrEmpty(model.code))
                {
                    personid = GetIdPerson();
                }
                else
                {
                    personid = context.Queryable<OR_Person>().First(x => x.PsnNum == model.code)?.Id ?? 0;
                    //只能查看本人、本人团队成员的数据，管理员可查看全部
                    if (!CanViewPerson(personid))
                    {
                        return ResultData.Fail("无权查看该人员的数据");
                    }
                }
                LogHelper.WriteLog(personid.ToString(), "OP");
                List<decimal> personlist = new List<decimal>();
                // Admins get every person id, while others get the list from
                // DataControlMethod.GetProjectLeaderNum. This list bounds all team figures, and
                // personal figures are drawn from the same rows, so the person's own rows count
                // only if their id is in it.
                bool isadmin = DataControlMethod.GetIsAdmin(personid);
                if (isadmin)
                {
                    personlist = context.Queryable<OR_Person>().Select(x => x.Id).ToList();
                }
                else
                {
                    personlist = DataControlMethod.GetProjectLeaderNum(personid);
                }
                //项目员的计划
                planq = planq.Where(x => personlist.Contains(x.IdCreater));
                //各种过滤查询条件
                planq = planq.Where(x => x.IdPlanType == 101);
                // Day mode also keeps only plans created before today's midnight; Mouth and Year
                // modes drop plans scheduled later than the current moment, so future entries in
                // the month or year are not counted.
                planq = planq.WhereIF(model.Day, x => x.CreateTime < SqlFunc.ToDate(now.ToString("yyyy-MM-dd 00:00:00")));
                planq = planq.WhereIF(model.Mouth, x => SqlFunc.ToDate(SqlFunc.MergeString(x.Date, " ", x.Time)) <= now);
                planq = planq.WhereIF(model.Year, x => SqlFunc.ToDate(SqlFunc.MergeString(x.Date, " ", x.Time)) <= now).With(SqlWith.NoLock);

                // Customer and creator pairs are loaded once so that team and personal counts come
                // from the same rows in memory.
                var tuanzd = planq.Select(x => new { x.IdCustomer, x.IdCreater }).ToList();
                returnq = returnq.Where(x => personlist.Contains(x.IdCreater));
                returnq = returnq.Where(x => x.IdPlanType == 212);
                returnq = returnq.WhereIF(model.Day, x => x.CreateTime < SqlFunc.ToDate(now.ToString("yyyy-MM-dd 00:00:00")));
                returnq = returnq.WhereIF(model.Mouth, x => SqlFunc.ToDate(SqlFunc.MergeString(x.Date, " ", x.Time)) <= now);
                returnq = returnq.WhereIF(model.Year, x => SqlFunc.ToDate(SqlFunc.MergeString(x.Date, " ", x.Time)) <= now).With(SqlWith.NoLock);

                var benzd = returnq.Select(x => new { x.IdCustomer, x.IdCreater }).ToList();
                // The team plan count is the number of distinct customers across weekly plans and
                // return plans, so a customer with one plan of each counts once; the personal
                // count repeats this on rows created by personid.
                List<decimal> tuanq = tuanzd.Select(s => s.IdCustomer).ToList().Distinct().ToList();
                List<decimal> tuanh = benzd.Select(s => s.IdCustomer).ToList().Distinct().ToList();
                var tuancount = tuanq.Union(tuanh).ToList().Distinct().Count();
                List<decimal> benq = tuanzd.Where(x=>x.IdCreater == personid).Select(s => s.IdCustomer).Distinct().ToList();
                List<decimal> benh = benzd.Where(x => x.IdCreater == personid).Select(s => s.IdCustomer).Distinct().ToList();
                int bencount = benq.Union(benh).ToList().Distinct().Count();

                //计划总数
                List<decimal> tuan = tuanq.Union(tuanh).ToList().Distinct().ToList();
                List<decimal> ben = benq.Union(benh).ToList().Distinct().ToList();
                // One query fetches the customer type of every counted customer. Team and personal
                // sets are then split in memory: type 31 goes to channelplan and type 56 to
                // terminalplan, and customers of other types fall into neither.
                var typeinfo = context.Queryable<CUS_Customer>().Where(x => tuan.Contains(x.Id) || ben.Contains(x.Id)).Select(x => new { x.Id, x.CustomerTypeId }).ToList();
                int tuanchannelplan = typeinfo.Where(x => tuan.Contains(x.Id) && x.CustomerTypeId == 31).Count();
                int tuanterminalplan = typeinfo.Where(x => tuan.Contains(x.Id) && x.CustomerTypeId == 56).Count();
                int benchannelplan = typeinfo.Where(x => ben.Contains(x.Id) && x.CustomerTypeId == 31).Count();
                int benterminalplan = typeinfo.Where(x => ben.Contains(x.Id) && x.CustomerTypeId == 56).Count();
                model2.Plan = tuancount;
                model1.Plan = bencount;
                model2.terminalplan = tuanterminalplan;
                model2.channelplan = tuanchannelplan;
                model1.terminalplan = benterminalplan;
                model1.channelplan = benchannelplan;
                //团队自定拜访
                visitq = visitq.Where(d => SqlFunc.ToDate(d.CreateTime) <= now);
                //团队人
                visitq = visitq.Where(d => personlist.Contains(SqlFunc.ToDecimal(d.IdCreater)));
              
                // Only visits with state 4 and visit type 88 or 87 are kept, and the NoLock hint
                // reads the table without shared locks.
                visitq = visitq.Where(d => d.VisitState == 4).Where(d=>d.IdVisitType == 88 || d.IdVisitType == 87).With(SqlWith.NoLock);
                // The fields needed by every later count are loaded once, and visitInfo1 then adds
                // a computed stay length to each row.
                var visitInfo = visitq.Select(d => new { d.Id, d.IdVisitType, d.IdCreater, d.OrderAmount, d.VisitResult, intime = d.InTime, outtime = d.OutTime }).ToList();
                var visitInfo1 = visitInfo.Select(x =>
                {
                    var id = x.Id;
                    var idvisittype = x.IdVisitType;
                    var idcreater = x.IdCreater;
                    var orderamount = x.OrderAmount;
                    var visitResult = x.VisitResult;
                    // Stay length is the span from InTime to OutTime in minutes, kept as text, or
                    // an empty string when either time is missing; a visit from 9:00 to 9:45 gives
                    // "45".
                    var time = x.intime != null && x.outtime != null ? (x.outtime - x.intime).Value.TotalMinutes.ToString() : "";
                    return new { Id = id, IdVisitType = idvisittype, IdCreater = idcreater, OrderAmount = orderamount, VisitResult = visitResult, stoptime = time };
                }).ToList();
                //拜访数量
                model2.VisitZD = visitInfo.Where(x => x.IdVisitType == 88).Count();
                // Type 88 visits feed VisitZD, and this line keeps only those created by personid.
                model1.VisitZD = visitInfo.Where(x =>x.IdCreater == personid && x.IdVisitType == 88).Count();
                model2.VisitQD = visitInfo.Where(x => x.IdVisitType == 87 || x.IdVisitType == 86).Count();
                model1.VisitQD = visitInfo.Where(x => x.IdCreater == personid && (x.IdVisitType == 87 || x.IdVisitType == 86)).Count();

                //待审批数量
                var approvalq = context.Queryable<DV_DailyVisitApproval>();
                // All approval rows are read without any filter, and a visit with any row here
                // counts as submitted whatever its status.
                var approvalInfo = approvalq.Select(x => new { x.DayVistId, x.ApprovalStatues }).ToList();
                                       
                List<decimal> approvallist = approvalInfo.Select(x => x.DayVistId).ToList();
                int tuanunapproval = 0;
                int benunapproval = 0;
                // Unapproved counts add two cases. The first is type 87 visits with no approval
                // row whose result contains M3, M4 or M5. The second is type 88 visits with no
                // approval row whose result contains M3 together with 100, or M4, M5 or M6, and
                // whose stay exceeds 30 minutes. A 20-minute type 88 visit is left out and a
                // 45-minute one is counted.
                tuanunapproval = tuanunapproval + visitInfo.Where(x => x.IdVisitType == 87 && !approvallist.Contains(x.Id)).Where(x => !string.IsNullOrEmpty(x.VisitResult) && (x.VisitResult.Contains("M3") || x.VisitResult.Contains("M4") || x.VisitResult.Contains("M5"))).Count();
                benunapproval = benunapproval + visitInfo1.Where(x => x.IdCreater == personid && x.IdVisitType == 88 && !approvallist.Contains(x.Id)).Where(x => !string.IsNullOrEmpty(x.VisitResult) && ((x.VisitResult.Contains("M3") 
                    && x.VisitResult.Contains("100")) || x.VisitResult.Contains("M4") || x.VisitResult.Contains("M5") 
                    || x.VisitResult.Contains("M6"))).Where(x => x.stoptime != "" && Convert.ToDouble(x.stoptime) > 30).Count();
                tuanunapproval = tuanunapproval + visitInfo1.Where(x => x.IdVisitType == 88 && !approvallist.Contains(x.Id)).Where(x => !string.IsNullOrEmpty(x.VisitResult) && ((x.VisitResult.Contains("M3") 
                    && x.VisitResult.Contains("100")) || x.VisitResult.Contains("M4") || x.VisitResult.Contains("M5") 
                    || x.VisitResult.Contains("M6"))).Where(x=>x.stoptime != "" && Convert.ToDouble(x.stoptime) > 30).Count();
                benunapproval = benunapproval + visitInfo.Where(x => x.IdCreater == personid && x.IdVisitType == 87 && !approvallist.Contains(x.Id)).Where(x => !string.IsNullOrEmpty(x.VisitResult) && (x.VisitResult.Contains("M3") || x.VisitResult.Contains("M4") || x.VisitResult.Contains("M5"))).Count();
                model2.VisitUnapproved = tuanunapproval;
                model1.VisitUnapproved = benunapproval;

                int tuanapproval = 0;
                int benapproval = 0;
                // Reviewed counts use only approval rows with ApprovalStatues 1 and count only
                // type 87 visits whose result has M3, M4 or M5, so type 88 visits never add to
                // VisitReviewed.
                List<decimal> approvedlist = approvalInfo.Where(x => x.ApprovalStatues == 1).Select(x => x.DayVistId).ToList();
                tuanapproval = tuanapproval + visitInfo.Where(x => x.IdVisitType == 87 && approvedlist.Contains(x.Id) && !string.IsNullOrEmpty(x.VisitResult)
                && (x.VisitResult.Contains("M3") || x.VisitResult.Contains("M4") || x.VisitResult.Contains("M5"))).Count();
                benapproval = benapproval + visitInfo.Where(x => x.IdCreater == personid).Where(x => x.IdVisitType == 87 && approvedlist.Contains(x.Id) && !string.IsNullOrEmpty(x.VisitResult)
&& (x.VisitResult.Contains("M3") || x.VisitResult.Contains("M4") || x.VisitResult.Contains("M5"))).Count();
                //团队审批
                model2.VisitReviewed = tuanapproval;
                model1.VisitReviewed = benapproval;

                //拜访金额
                model2.Money = visitInfo.Sum(d => Convert.ToDecimal(d.OrderAmount));
                // Visit order amounts are summed over all kept visits for the team, and over those
                // created by personid for the person.
                model1.Money = visitInfo.Where(x=>x.IdCreater == personid).Sum(d => Convert.ToDecimal(d.OrderAmount));
                // Orders are matched to the staff list through refsalesmangerpersonid and loaded
                // whole into memory before the year filter runs.
                var tuanorders = orderq.Where(x=>personlist.Contains(x.refsalesmangerpersonid)).ToList();//获取订单统计当前项目经理数据
                // This compares the order year with the current year rather than with the request
                // window, so a Day or Mouth request still reports the whole year's orders.
                var thisYearShuJu = tuanorders.Where(x => Convert.ToDateTime(x.time).ToString("yyyy") == DateTime.Now.ToString("yyyy")).ToList();//筛选今年的
                // Both ApprovalMoney figures come from the same team order set: the first entry
                // sums only orders with approvalprocessstate 2, and the second sums all of them.
                model1.ApprovalMoney =  thisYearShuJu.Where(x => x.approvalprocessstate == 2).Sum(x => x.ordermoney);
                model2.ApprovalMoney = thisYearShuJu.Sum(x => x.ordermoney);
                result.Add(model1);
                result.Add(model2);
                return ResultData.Success(result);
            }
            catch (Exception ex)
            {
                // On any error the stack trace is logged, and the bare exception message is
                // returned as the response body instead of a ResultData wrapper.
                LogHelper.WriteLog(ex.StackTrace, "获取拜访信息汇总");
                return ex.Message;
            }
        }
    }
}
