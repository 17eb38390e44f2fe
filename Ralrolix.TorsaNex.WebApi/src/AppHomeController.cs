/*
 * Resolves the signed-in user to a person id, checks whether that user may see another person's
 * data, and builds that person's list for today. GetCurrentVisitPlan takes the person either from
 * the caller's identity or from select.code. A person picked by code must pass CanViewPerson
 * first. It then reads today's visit-plan rows and return-visit-plan rows for that person. Each
 * row gets the customer name, level name and type name through separate per-row queries, and the
 * results are wrapped in ResultData.Success. On any exception the error is logged and the bare
 * message string is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using SqlSugar;
using HH.Dingtalk.Core;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils.Log;
namespace Ralrolix.TorsaNex.WebApi
{
    [Route("api/AppHome")]
    [ApiController]
    [HHAuthIdentity]
    public partial class AppHomeController : ControllerBase
    {
        #region GetIdPerson获取当前用户Person表Id
        /// <summary>
        /// 获取当前用户Person表ID
        /// </summary>
        /// <returns></returns>
        public decimal GetIdPerson()
        {
            SqlSugarScope db = AllCore.sqlContext;
            string dingtalkUserId = User.Identity.Name;

            // The identity name is matched against PsnNum, so the login name must equal the
            // person's number.
            var query = (from a in db.Queryable<OR_Person>()
                         where a.PsnNum == dingtalkUserId
                         select a.Id).ToList();

            // With no matching person, FirstOrDefault on the decimal list gives 0 instead of
            // throwing.
            return query.FirstOrDefault();
        }

        /// <summary>
        /// 登录人可否查看该人员的数据：本人、本人团队成员，管理员可查看全部
        /// </summary>
        private bool CanViewPerson(decimal personid)
        {
            decimal myid = GetIdPerson();
            // Access is granted in three cases: the target is the caller, the caller is an admin,
            // or the target is among the ids GetProjectLeaderNum returns for the caller.
            // GetIdPerson runs its query again here.
            return personid == myid || HH.Project.Data.DataControlMethod.GetIsAdmin(myid) || HH.Project.Data.DataControlMethod.GetProjectLeaderNum(myid).Contains(personid);
        }
        #endregion

        #region 我的今日 GetCurrentVisitPlan 

        /// <summary>
        /// 我的今日 GetCurrentVisitPlan 
        /// </summary>
        /// <param name="select">请求参数</param>
        /// <returns></returns>
        [HttpPost("GetCurrentVisitPlan")]
        public object GetCurrentVisitPlan(AppSelect select)
        {

            try
            {

                // The time is captured once, so every date filter in this request uses the same
                // day.
                DateTime now = DateTime.Now;
                //获取日期

                SqlSugarScope db = AllCore.sqlContext;


                decimal personid = 0;

                if (string.IsNullOrEmpty(select.code))
                {
                    personid = GetIdPerson();
                }
                else
                {
                    // An unknown code yields personid 0, which then goes through CanViewPerson
                    // like any other id.
                    personid = db.Queryable<OR_Person>().Where(x => x.PsnNum == select.code).First()?.Id ?? 0;
                    //只能查看本人、本人团队成员的数据，管理员可查看全部
                    if (!CanViewPerson(personid))
                    {
                        return ResultData.Fail("无权查看该人员的数据");
                    }
                }
                



                List<GetCurrentVisitRes> reslist = new List<GetCurrentVisitRes>();


                //拜访计划
                var visitplans =  db.Queryable<WP_VisitPlanRecord>().Where(x => x.Date == now.ToString("yyyy-MM-dd")).Where(x => x.IdCreater == personid).Where(x => x.IdPlanType == 101).Where(x => x.CreateTime <  SqlFunc.ToDate(now.ToString("yyyy-MM-dd 00:00:00"))).With(SqlWith.NoLock).ToList();

                // Only plans dated today with plan type 101 are read. Their CreateTime must also
                // be before today's midnight, so only plans created on an earlier day are listed.
                // For example, a plan made this morning for today is left out.
                foreach (var item in visitplans) {

                    GetCurrentVisitRes res = new GetCurrentVisitRes();
                    var customer = db.Queryable<CUS_Customer>().Where(x => x.Id == item.IdCustomer).First();

                    
                    res.Customer = customer != null ? customer.CompanyName : "";



                    if (customer != null)
                    {
                        if (!String.IsNullOrEmpty(customer.Level))
                        {
                            // Level holds an id as text, and it is converted to a decimal to look
                            // up the level's display name.
                            res.customerlevel = db.Queryable<BA_SysEnType>().Where(x => x.Id == Convert.ToDecimal(customer.Level)).Select(x => x.Name).First();
                        }
                        else
                        {
                            res.customerlevel = "";
                        }
                    }
                    else {
                        res.customerlevel = "";
                    }
                    res.status = "计划内";
                    // The forecast is sent as text with the unit appended, not as a number.
                    res.TargetMoney = item.OrderForecast.ToString() + "万元";
                    res.Time = item.Time;

                    res.visitstate = item.VisitingStage;

                    // The left join keeps the customer even when no type row matches, so Type can
                    // come back null.
                    res.Type = db.Queryable<CUS_Customer, BA_SysEnType>((cs, ba) => new JoinQueryInfos(JoinType.Left, cs.CustomerTypeId == ba.Id)).Where((cs, ba) => cs.Id == item.IdCustomer).Select((cs, ba) => ba.Name).First();

                    reslist.Add(res);

                }



                //回访计划
                var returnplans = db.Queryable<WP_ReturnVisitPlanRecord>().Where(x => x.Date == now.ToString("yyyy-MM-dd")).Where(x => x.IdCreater == personid).Where(x => x.IdPlanType == 212).Where(x => x.CreateTime < SqlFunc.ToDate(now.ToString("yyyy-MM-dd 00:00:00"))).ToList();

                // Return-visit rows are built the same way and appended after the visit rows, so
                // visits come first. Their query uses plan type 212 and has no NoLock hint.
                foreach (var item in returnplans)
                {

                    GetCurrentVisitRes res = new GetCurrentVisitRes();
                    var customer = db.Queryable<CUS_Customer>().Where(x => x.Id == item.IdCustomer).First();


                    res.Customer = customer != null ? customer.CompanyName : "";



                    if (customer != null)
                    {
                        if (!String.IsNullOrEmpty(customer.Level))
                        {
                            res.customerlevel = db.Queryable<BA_SysEnType>().Where(x => x.Id == Convert.ToDecimal(customer.Level)).Select(x => x.Name).First();
                        }
                        else
                        {
                            res.customerlevel = "";
                        }
                    }
                    else
                    {
                        res.customerlevel = "";
                    }
                    res.status = "计划内";
                    res.TargetMoney = item.OrderForecast.ToString() + "万元";
                    res.Time = item.Time;

                    res.Type = db.Queryable<CUS_Customer, BA_SysEnType>((cs, ba) => new JoinQueryInfos(JoinType.Left, cs.CustomerTypeId == ba.Id)).Where((cs, ba) => cs.Id == item.IdCustomer).Select((cs, ba) => ba.Name).First();

                    
                    res.visitstate = item.VisitingStage;

                    reslist.Add(res);

                }


                return ResultData.Success(reslist);
            }
            catch (Exception e)
            {

                LogHelper.WriteLog(e.Message, "错误");
                // This returns the plain message string rather than a ResultData wrapper, so
                // errors reach the client in a different shape.
                return e.Message;
            }
        }
        #endregion
    }
}
