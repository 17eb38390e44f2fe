/*
 * Serves a POST endpoint that builds two channel-visit summaries for a date window picked by the
 * request flags: one entry with isTeam false and one with isTeam true. The requester is resolved
 * to a person id, which is widened into a list of person ids: everyone for an admin, otherwise
 * what GetProjectLeaderNum returns. That list is split by whether each person holds one of four
 * named roles in the 销售地图用 role group. Plan counts come from two plan tables and visit counts from
 * the day-visit table, while the requester's own role picks the customer divisions, level codes
 * and column labels of the breakdown strings. Any exception is logged and its message string is
 * returned in place of the ResultData wrapper.
 */
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.TorsaNex.Dtos;
using HH.Dingtalk.Core;
using HH.Project.Data;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils.Log;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// 统计分析相关
    /// </summary>
    public partial class AppHomeController : ControllerBase
    {
        #region 统计分析 年 月/当月 日 数据

        /// <summary>
        /// 获取年月 当月汇总 渠道拜访
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost, Route("GetQuDaoVisitInfo")]
        public object GetQuDaoVisitInfo(GetCurrentVisitPlanReq model)
        {
            // Everything runs inside one try, so a failing query or a First() with no match ends
            // the request through the catch at the bottom.
            try
            {
                // Filled at the very end with exactly two entries, qudaowork first and qudaoall
                // second.
                List<GetCurrentQuDaoVisitPlanRes> list = new List<GetCurrentQuDaoVisitPlanRes>();
                var db = AllCore.sqlContext;
                // User-to-role pairs limited to roles in the 销售地图用 group named 五金, 劳保, 汽保 or PT;
                // UserName is later matched against a person's PsnNum to find that person's role.
                var personrolelist = db.Queryable<REF_User_Roles, AC_SysUsers, AC_SysRoles>((o, i, c) =>
                         new JoinQueryInfos(
                             JoinType.Left, o.IdSysUsers == i.Id,
                            JoinType.Left, o.IdSysRoles == c.Id
                            ))
                .Where((o, i, c) => c.RoleGroup == "销售地图用" && (c.Name == "五金" || c.Name == "劳保" || c.Name == "汽保" || c.Name == "PT"))
                .Select((o, i, c) => new
                {
                    UserName = i.UserName,
                    Name = c.Name
                }).ToList();
                // Every person is loaded into memory once and used for all id-to-PsnNum lookups
                // below, so no per-person database round trip is made.
                var PersonList = db.Queryable<OR_Person>().ToList();
                DateTime now = DateTime.Now;
                // Base queryables for the two plan tables and the day-visit table; each metric
                // below works on a Clone so its extra conditions are built from its own copy.
                var plan = db.Queryable<WP_VisitPlanRecord>();
                var planre = db.Queryable<WP_ReturnVisitPlanRecord>();
                var day = db.Queryable<DV_DayVisitRecord>();
                // qudaowork is returned with isTeam false and qudaoall with isTeam true; both get
                // Plan, VisitQD, ColName and ColValue set further down.
                GetCurrentQuDaoVisitPlanRes qudaowork = new GetCurrentQuDaoVisitPlanRes();
                qudaowork.isTeam = false;
                GetCurrentQuDaoVisitPlanRes qudaoall = new GetCurrentQuDaoVisitPlanRes();
                qudaoall.isTeam = true;

                // If none of the three flags is set, both bounds stay at the default DateTime
                // value, so every date comparison below uses that empty window.
                DateTime starttime = new DateTime();
                DateTime datetime = new DateTime();
                // The flags are checked in this order and each one overwrites the bounds, so when
                // several are set Day wins over Year and Year wins over Mouth.
                if (model.Mouth)
                {
                    // Example: for February 2024 this returns 29, so the window becomes 2024-02-01
                    // 00:00:00 through 2024-02-29 23:59:59.
                    int dayss_mouth = Thread.CurrentThread.CurrentUICulture.Calendar.GetDaysInMonth(now.Year, now.Month);//获得当月天数
                    starttime = Convert.ToDateTime($"{now.ToString("yyyy")}-{now.ToString("MM")}-{1.ToString()} 00:00:00");
                    datetime = Convert.ToDateTime($"{ now.ToString("yyyy")}-{ now.ToString("MM")}-{ dayss_mouth.ToString() } 23:59:59");
                }
                if (model.Year)
                {
                    // Year mode covers the whole calendar year, from January 1 at midnight to
                    // December 31 at 23:59:59.
                    starttime = Convert.ToDateTime($"{now.ToString("yyyy")}-01-01 00:00:00");
                    datetime = Convert.ToDateTime($"{ now.ToString("yyyy")}-12-31 23:59:59");
                }
                if (model.Day)
                {
                    // Day mode covers today only, by formatting now at the first and last second
                    // of the day and parsing the text back.
                    starttime = Convert.ToDateTime(now.ToString("yyyy-MM-dd 00:00:00"));
                    datetime = Convert.ToDateTime(now.ToString("yyyy-MM-dd 23:59:59"));
                }
                // The window is applied to each base query with both bounds inclusive; plan rows
                // join their Date and Time text with a space before conversion, while visit rows
                // convert VisitTime directly.
                plan.Where(s => SqlFunc.ToDate(SqlFunc.MergeString(s.Date, " ", s.Time)) >= starttime && SqlFunc.ToDate(SqlFunc.MergeString(s.Date, " ", s.Time)) <= datetime);
                planre.Where(s => SqlFunc.ToDate(SqlFunc.MergeString(s.Date, " ", s.Time)) >= starttime && SqlFunc.ToDate(SqlFunc.MergeString(s.Date, " ", s.Time)) <= datetime);
                day.Where(d => SqlFunc.ToDate(d.VisitTime) >= starttime && SqlFunc.ToDate(d.VisitTime) <= datetime);
                decimal personid = 0;
                // With no code in the request the current user's person id is used; otherwise the
                // code is matched against PsnNum and an unknown code gives 0.
                if (string.IsNullOrEmpty(model.code))
                { 
                    personid = GetIdPerson();
                }
                else
                {
                    personid = PersonList.FirstOrDefault(x => x.PsnNum == model.code)?.Id ?? 0;
                }
              
                var personlist = new List<decimal>();
                //若是管理员 则返回全部
                var isAdmin = DataControlMethod.GetIsAdmin(personid);
                // An admin sees every person id; anyone else sees only the ids GetProjectLeaderNum
                // returns for them.
                if (isAdmin)
                {
                    personlist = PersonList.Select(x => x.Id).ToList();

                }
                else
                {
                    personlist = DataControlMethod.GetProjectLeaderNum(personid);
                }
                // First() throws when personid matches no person, for example 0 from an unknown
                // code, and the catch then returns the exception message.
                string psnnum = PersonList.Where(x => x.Id == personid).Select(x => x.PsnNum).First();

                // Role name of the requester among the four roles, or null; null or any other name
                // leaves both ColName and ColValue as empty lists.
                string personrole =personrolelist.Where(x =>x.UserName == psnnum).Select(x =>x.Name).FirstOrDefault();
                var personlistreal = new List<decimal>();
                var personlistnotreal = new List<decimal>();
                // Splits the visible people into those holding one of the four roles
                // (personlistreal) and those without (personlistnotreal); each id lands in exactly
                // one list.
                foreach (var personitem in personlist)
                {
                    // First() again throws if an id from personlist has no matching person, which
                    // sends the request to the catch.
                    var psnnuml = PersonList.Where(x => x.Id == personitem).Select(x => x.PsnNum).First();
                    string personroleinout = personrolelist.Where(x => x.UserName == psnnuml).Select(x => x.Name).FirstOrDefault();
                    if (!string.IsNullOrEmpty(personroleinout))
                    {
                        personlistreal.Add(personitem);
                    }
                    else
                    {
                        personlistnotreal.Add(personitem);
                    }
                }


                #region 计划次数
                //本月计划数
                var WP_PlanQu = plan.Clone().Where(x => personlist.Contains(x.IdCreater)).Where(x => x.IdPlanType == 101)
                    .WhereIF(model.Day, x => x.CreateTime < SqlFunc.ToDate(now.ToString("yyyy-MM-dd 00:00:00")))
                    .WhereIF(model.Mouth, s => SqlFunc.ToDate(SqlFunc.MergeString(s.Date, " ", s.Time)) <= now).WhereIF(model.Year, s => SqlFunc.ToDate(SqlFunc.MergeString(s.Date, " ", s.Time)) <= now).With(SqlWith.NoLock)
                   .Select(x => new
                   {
                       IdCustomer = x.IdCustomer,
                       IdCreater = x.IdCreater
                   }).ToList();
                // Return-visit plans of type 212 get the same creator and time filters as the type
                // 101 visit plans: in Day mode only plans created before today's midnight count,
                // and in Mouth or Year mode only plans whose date and time are not after now.
                var WP_PlanQuBack = planre.Clone().Where(x => personlist.Contains(x.IdCreater)).Where(x => x.IdPlanType == 212)
                     .WhereIF(model.Day, x => x.CreateTime < SqlFunc.ToDate(now.ToString("yyyy-MM-dd 00:00:00")))
                     .WhereIF(model.Mouth, s => SqlFunc.ToDate(SqlFunc.MergeString(s.Date, " ", s.Time)) <= now).WhereIF(model.Year, s => SqlFunc.ToDate(SqlFunc.MergeString(s.Date, " ", s.Time)) <= now).With(SqlWith.NoLock)
                    .Select(x => new
                    {
                        IdCustomer = x.IdCustomer,
                        IdCreater = x.IdCreater
                    }).ToList();

                //去重后的计划数
                var WP_PlanWorkIdCustomer = WP_PlanQu.Select(s => s.IdCustomer).Distinct().ToList();
                // Both plan lists are reduced to distinct customer ids, so a customer planned many
                // times counts once per list.
                var WP_PlanAllIdCustomer = WP_PlanQuBack.Select(s => s.IdCustomer).Distinct().ToList();
                // Union removes duplicates across the two lists, so the Distinct before Count
                // changes nothing; example: customers {1,2} and {2,3} give a Plan of 3.
                var WP_PlanAllIdCustomerAll = WP_PlanWorkIdCustomer.Union(WP_PlanAllIdCustomer);
                int WP_PlanAllIdCustomerAllCount = WP_PlanAllIdCustomerAll.Distinct().Count();
                // Same distinct-customer count, but only for plans created by people in
                // personlistreal.
                var WP_PlanRealWorkIdCustomerReal = WP_PlanQu.Where(x => personlistreal.Contains(x.IdCreater)).Select(s => s.IdCustomer).Distinct().ToList();
                var WP_PlanAllWorkIdCustomerReal = WP_PlanQuBack.Where(x => personlistreal.Contains(x.IdCreater)).Select(s => s.IdCustomer).Distinct().ToList();
                int WP_PlanRealWorkIdCustomerRealCount = WP_PlanRealWorkIdCustomerReal.Union(WP_PlanAllWorkIdCustomerReal).Distinct().Count();

                // The isTeam true entry gets the plan count over every visible person, the isTeam
                // false entry the count over role holders only.
                qudaoall.Plan = WP_PlanAllIdCustomerAllCount;
                qudaowork.Plan = WP_PlanRealWorkIdCustomerRealCount;

                #endregion 计划次数

                #region 拜访次数
                //实际拜访数
                var DV_DayVistiList2 = day.Clone().Where(d => SqlFunc.ToDate(d.CreateTime) <= now).Where(d => personlist.Contains(SqlFunc.ToDecimal(d.IdCreater))).Where(d => d.VisitState == 4).Where(d => d.IdVisitType == 88 || d.IdVisitType == 87).With(SqlWith.NoLock).Select(d => new
                {
                    Id = d.Id,
                    IdVisitType = d.IdVisitType,
                    IdCreater = d.IdCreater,
                    OrderAmount = d.OrderAmount,
                    VisitResult = d.VisitResult,
                    intime = d.InTime,
                    outtime = d.OutTime,
                    customer = d.VisitCustomerId
                }).ToList();
                // The visit query kept only types 88 and 87, so this filter on 87 or 86 in
                // practice counts the type 87 visits, each visit row counted once.
                var DV_DayVistiList2Qudao = DV_DayVistiList2.Where(x => x.IdVisitType == 87 || x.IdVisitType == 86).Count();

                // VisitQD is the denominator for the percentages later: qudaoall uses all visible
                // people, qudaowork only personlistreal, with a null creator treated as 0.
                qudaoall.VisitQD = DV_DayVistiList2Qudao;
                qudaowork.VisitQD = DV_DayVistiList2.Where(x => x.IdVisitType == 87 || x.IdVisitType == 86).Where(x => personlistreal.Contains(x.IdCreater ?? 0)).Count();
                //去重后的实际拜访数

                var DV_DayVistiListIdCustomer = DV_DayVistiList2.Where(x => x.IdVisitType == 87 || x.IdVisitType == 86).Distinct().Select(x => x.customer).ToList();

                //被管理人
                var DV_DayVistiListIdCustomerA = DV_DayVistiList2.Where(x => x.IdVisitType == 87 || x.IdVisitType == 86).Where(x => personlistreal.Contains(x.IdCreater ?? 0)).Distinct().Select(x => x.customer).ToList();

                // Distinct here works on whole rows, which include the visit Id, so a customer
                // visited twice stays twice in each of these three lists; the loops below
                // therefore count visits per column, not distinct customers.
                var DV_DayVistiListIdCustomerNotReal = DV_DayVistiList2.Where(x => x.IdVisitType == 87 || x.IdVisitType == 86).Where(x => personlistnotreal.Contains(x.IdCreater ?? 0)).Distinct().Select(x => x.customer).ToList();

                // webtitlecountnum and webtitleall become qudaowork's values and labels,
                // webtitlecountA and webtitleAll become qudaoall's; each value list is kept in
                // step with its label list.
                List<string> webtitlecountnum = new List<string>();
                List<string> webtitleall = new List<string>();
                List<string> webtitlecountA = new List<string>();
                List<string> webtitleAll = new List<string>();

                //五金劳保汽保专用
                #region 渠道 五金 渠道类型、对应人、和渠道等级、和渠道类型都可以确定自己数量
                if (!string.IsNullOrEmpty(personrole) && personrole == "五金")
                {
                    // Active customers in division 57 with type 86 or 87 whose sales
                    // representative is visible; only level, owner and type are pulled into
                    // memory.
                    var ThisPeronCustomerRole = db.Queryable<CUS_Customer>().Where(x => x.BusinessDivision == 57).Where(x => (x.CustomerTypeId == 86 || x.CustomerTypeId == 87) && personlist.Contains(x.SalesRepresentativer) && x.Status == true).Select(x => new
                    {
                        level = x.Level,
                        SalesRepresentativer = x.SalesRepresentativer,
                        CustomerTypeId = x.CustomerTypeId
                    }).ToList();

                    // personlist was already applied in the query, so this list holds the same
                    // rows as ThisPeronCustomerRole.
                    var peronCustomerRole = ThisPeronCustomerRole.Where(x => personlist.Contains(x.SalesRepresentativer)).ToList();
                    // Level codes 38, 39 and 40 fill columns A, B and C for customers not of type
                    // 86; type 86 customers of any level go to the 分销商 column.
                    int aNum1 = peronCustomerRole.Where(x => x.level == "38").Where(x => x.CustomerTypeId != 86).Count();
                    int bNum1 = peronCustomerRole.Where(x => x.level == "39").Where(x => x.CustomerTypeId != 86).Count();
                    int cNum1 = peronCustomerRole.Where(x => x.level == "40").Where(x => x.CustomerTypeId != 86).Count();
                    int fxsNum1 = peronCustomerRole.Where(x => x.CustomerTypeId == 86).Count();
                    // Customers whose level is none of the three codes make up the remainder,
                    // which is folded into C; example: 10 customers with 2 A, 3 B, 1 C and 2 type
                    // 86 leave 2, so C shows 3.
                    int cNum3 = ThisPeronCustomerRole.Count() - aNum1 - bNum1 - cNum1 - fxsNum1;
                    cNum1 = cNum1 + cNum3;
                    int aNum3 = 0, bNum3 = 0, cNum4 = 0, fxsNum3 = 0;

                   // Fetches only division 57 customers among those visited; visited customers
                   // from other divisions are absent here, so their lookups below return null.
                   var Relateditem= db.Queryable<CUS_Customer>().Where(x=>DV_DayVistiListIdCustomer.Contains(x.Id)).Where(x => x.BusinessDivision == 57).ToList();
                    foreach (var item in DV_DayVistiListIdCustomer)
                    {
                        // Each visited customer id is looked up twice in memory, once for level
                        // and once for type; a missing customer yields null for both.
                        string level = Relateditem.FirstOrDefault(x => x.Id == item)?.Level;

                        decimal? CustomerTypeId = Relateditem.FirstOrDefault(x => x.Id == item)?.CustomerTypeId;
                        // A level code counts only when the type is 87; a type 86 customer with
                        // level 38 falls through to the 分销商 count.
                        if (!string.IsNullOrEmpty(level) && level == "38" && CustomerTypeId != null && CustomerTypeId == 87)
                        {
                            aNum3 = aNum3 + 1;
                        }
                        else if (!string.IsNullOrEmpty(level) && level == "39" && CustomerTypeId != null && CustomerTypeId == 87)
                        {
                            bNum3 = bNum3 + 1;
                        }
                        else if (!string.IsNullOrEmpty(level) && level == "40" && CustomerTypeId != null && CustomerTypeId == 87)
                        {
                            cNum4 = cNum4 + 1;
                        }
                        else
                        {
                            if (CustomerTypeId != null && CustomerTypeId == 86)
                            {
                                fxsNum3 = fxsNum3 + 1;
                            }
                            else
                            {
                                // Visits whose customer has no recognised level, or was not found
                                // in division 57, are counted in C.
                                cNum4 = cNum4 + 1;
                            }
                        }
                    }

                    // Each entry reads visits 家次 (customers 家) followed by the visit share;
                    // example: 3 visits, 5 customers and VisitQD 12 give "3家次(5家) " plus
                    // ChangeStr("25%"). With VisitQD 0 the double division yields NaN or infinity
                    // rather than throwing.
                    webtitlecountnum.Add($"{ aNum3.ToString()}家次({aNum1.ToString()}家) { ChangeStr(((double)aNum3 / (double)(qudaowork.VisitQD)).ToString("0%"))}");
                    webtitlecountnum.Add($"{ bNum3.ToString()}家次({bNum1.ToString()}家) { ChangeStr(((double)bNum3 / (double)(qudaowork.VisitQD)).ToString("0%"))}");
                    webtitlecountnum.Add($"{ cNum4.ToString()}家次({cNum1.ToString()}家) { ChangeStr(((double)cNum4 / (double)(qudaowork.VisitQD)).ToString("0%"))}");
                    webtitlecountnum.Add($"{ fxsNum3.ToString()}家次({fxsNum1.ToString()}家) { ChangeStr(((double)fxsNum3 / (double)(qudaowork.VisitQD)).ToString("0%"))}");

                    // Labels are added in the same order as the four values above, so position i
                    // of the label list names value i.
                    webtitleall.Add("A");
                    webtitleall.Add("B");
                    webtitleall.Add("C");
                    webtitleall.Add("分销商");

                    //被管理人

                    var peronCustomerRoleA = ThisPeronCustomerRole.Where(x => personlistreal.Contains(x.SalesRepresentativer)).ToList();
                    // Same level split, limited to customers whose representative is in
                    // personlistreal.
                    int aNumA1 = peronCustomerRoleA.Where(x => x.level == "38").Where(x => x.CustomerTypeId != 86).Count();
                    int bNumA1 = peronCustomerRoleA.Where(x => x.level == "39").Where(x => x.CustomerTypeId != 86).Count();
                    int cNumA1 = peronCustomerRoleA.Where(x => x.level == "40").Where(x => x.CustomerTypeId != 86).Count();
                    int fxsNumA1 = peronCustomerRoleA.Where(x => x.CustomerTypeId == 86).Count();
                    // The remainder is taken from the full ThisPeronCustomerRole count, so
                    // customers owned by visible people without a role are added to C as well.
                    int cNumA3 = ThisPeronCustomerRole.Count() - aNumA1 - bNumA1 - cNumA1 - fxsNumA1;
                    cNumA1 = cNumA1 + cNumA3;

                    int aNumA3 = 0, bNumA3 = 0, cNumA4 = 0, fxsNumA3 = 0;

                    // Same division lookup, this time for the customers visited by role holders.
                    var RelateditemA = db.Queryable<CUS_Customer>().Where(x => x.BusinessDivision == 57).Where(x => DV_DayVistiListIdCustomerA.Contains(x.Id)).ToList();
                    foreach (var item in DV_DayVistiListIdCustomerA)
                    {
                        string level = RelateditemA.FirstOrDefault(x => x.Id == item)?.Level;

                        decimal? CustomerTypeId = RelateditemA.FirstOrDefault(x => x.Id == item)?.CustomerTypeId;
                        if (!string.IsNullOrEmpty(level) && level == "38" && CustomerTypeId != null && CustomerTypeId == 87)
                        {
                            aNumA3 = aNumA3 + 1;
                        }
                        else if (!string.IsNullOrEmpty(level) && level == "39" && CustomerTypeId != null && CustomerTypeId == 87)
                        {
                            bNumA3 = bNumA3 + 1;
                        }
                        else if (!string.IsNullOrEmpty(level) && level == "40" && CustomerTypeId != null && CustomerTypeId == 87)
                        {
                            cNumA4 = cNumA4 + 1;
                        }
                        else
                        {
                            if (CustomerTypeId != null && CustomerTypeId == 86)
                            {
                                fxsNumA3 = fxsNumA3 + 1;
                            }
                            else
                            {
                                cNumA4 = cNumA4 + 1;
                            }
                        }
                    }
                    // Visits by people without a role are not sorted by level and are all added to
                    // the C visit count of the qudaoall entry.
                    cNumA4 = cNumA4 + DV_DayVistiListIdCustomerNotReal.Count();
                    // The qudaoall strings divide by qudaoall.VisitQD, which covers every visible
                    // person.
                    webtitlecountA.Add($"{ aNumA3.ToString()}家次({aNumA1.ToString()}家) { ChangeStr(((double)aNumA3 / (double)(qudaoall.VisitQD)).ToString("0%"))}");
                    webtitlecountA.Add($"{ bNumA3.ToString()}家次({bNumA1.ToString()}家) { ChangeStr(((double)bNumA3 / (double)(qudaoall.VisitQD)).ToString("0%"))}");
                    webtitlecountA.Add($"{ cNumA4.ToString()}家次({cNumA1.ToString()}家) { ChangeStr(((double)cNumA4 / (double)(qudaoall.VisitQD)).ToString("0%"))}");
                    webtitlecountA.Add($"{ fxsNumA3.ToString()}家次({fxsNumA1.ToString()}家) { ChangeStr(((double)fxsNumA3 / (double)(qudaoall.VisitQD)).ToString("0%"))}");

                    webtitleAll.Add("A");
                    webtitleAll.Add("B");
                    webtitleAll.Add("C");
                    webtitleAll.Add("分销商");

                }
                #endregion

                #region 汽保
                // Same structure as the 五金 block but for division 59 with level codes 50, 51 and
                // 52; the remainder here goes to the first column, not the third.
                if (!string.IsNullOrEmpty(personrole) && personrole == "汽保")
                {
                    // Active type 86 or 87 customers in division 59 owned by any visible person.
                    var ThisPeronCustomerRole = db.Queryable<CUS_Customer>().Where(x => x.BusinessDivision == 59).Where(x => (x.CustomerTypeId == 86 || x.CustomerTypeId == 87) && personlist.Contains(x.SalesRepresentativer) && x.Status == true).Select(x => new
                    {
                        level = x.Level,
                        SalesRepresentativer = x.SalesRepresentativer,
                        CustomerTypeId = x.CustomerTypeId
                    }).ToList();
                    var peronCustomerRole = ThisPeronCustomerRole.Where(x => personlist.Contains(x.SalesRepresentativer)).ToList();

                    int aNum1 = peronCustomerRole.Where(x => x.level == "50").Where(x => x.CustomerTypeId != 86).Count();
                    int bNum1 = peronCustomerRole.Where(x => x.level == "51").Where(x => x.CustomerTypeId != 86).Count();
                    int cNum1 = peronCustomerRole.Where(x => x.level == "52").Where(x => x.CustomerTypeId != 86).Count();
                    int fxsNum1 = peronCustomerRole.Where(x => x.CustomerTypeId == 86).Count();
                    // Customers with none of the three level codes are folded into the first
                    // column (labelled 一般).
                    int cNum3 = ThisPeronCustomerRole.Count() - aNum1 - bNum1 - cNum1 - fxsNum1;
                    aNum1 = aNum1 + cNum3;

                    int aNum3 = 0, bNum3 = 0, cNum4 = 0, fxsNum3 = 0;

                    // Visited customers outside division 59 are not returned, so their visits fall
                    // to the remainder branch below.
                    var Relateditem = db.Queryable<CUS_Customer>().Where(x => x.BusinessDivision == 59).Where(x => DV_DayVistiListIdCustomer.Contains(x.Id)).ToList();
                    foreach (var item in DV_DayVistiListIdCustomer)
                    {
                        string level = Relateditem.FirstOrDefault(x => x.Id == item)?.Level;

                        decimal? CustomerTypeId = Relateditem.FirstOrDefault(x => x.Id == item)?.CustomerTypeId;
                        if (!string.IsNullOrEmpty(level) && level == "50" && CustomerTypeId != null && CustomerTypeId == 87)
                        {
                            aNum3 = aNum3 + 1;
                        }
                        else if (!string.IsNullOrEmpty(level) && level == "51" && CustomerTypeId != null && CustomerTypeId == 87)
                        {
                            bNum3 = bNum3 + 1;
                        }
                        else if (!string.IsNullOrEmpty(level) && level == "52" && CustomerTypeId != null && CustomerTypeId == 87)
                        {
                            cNum4 = cNum4 + 1;
                        }
                        else
                        {
                            if (CustomerTypeId != null && CustomerTypeId == 86)
                            {
                                fxsNum3 = fxsNum3 + 1;
                            }
                            else
                            {
                                // Unmatched or unknown-level visits count toward the first column
                                // in this block.
                                aNum3 = aNum3 + 1;
                            }
                        }
                    }

                    // Value and label order matches: 一般, 百万, 千万, then 分销商.
                    webtitlecountnum.Add($"{ aNum3.ToString()}家次({aNum1.ToString()}家) { ChangeStr(((double)aNum3 / (double)(qudaowork.VisitQD)).ToString("0%"))}");
                    webtitlecountnum.Add($"{ bNum3.ToString()}家次({bNum1.ToString()}家) { ChangeStr(((double)bNum3 / (double)(qudaowork.VisitQD)).ToString("0%"))}");
                    webtitlecountnum.Add($"{ cNum4.ToString()}家次({cNum1.ToString()}家) { ChangeStr(((double)cNum4 / (double)(qudaowork.VisitQD)).ToString("0%"))}");
                    webtitlecountnum.Add($"{ fxsNum3.ToString()}家次({fxsNum1.ToString()}家) { ChangeStr(((double)fxsNum3 / (double)(qudaowork.VisitQD)).ToString("0%"))}");

                    webtitleall.Add("一般");
                    webtitleall.Add("百万");
                    webtitleall.Add("千万");
                    webtitleall.Add("分销商");

                    //被管理
                    var peronCustomerRoleA = ThisPeronCustomerRole.Where(x => personlistreal.Contains(x.SalesRepresentativer)).ToList();

                    // Counts for customers owned by role holders only; the remainder below again
                    // subtracts from the full customer list.
                    int aNumA1 = peronCustomerRoleA.Where(x => x.level == "50").Where(x => x.CustomerTypeId != 86).Count();
                    int bNumA1 = peronCustomerRoleA.Where(x => x.level == "51").Where(x => x.CustomerTypeId != 86).Count();
                    int cNumA1 = peronCustomerRoleA.Where(x => x.level == "52").Where(x => x.CustomerTypeId != 86).Count();
                    int fxsNumA1 = peronCustomerRoleA.Where(x => x.CustomerTypeId == 86).Count();
                    int cNumA3 = ThisPeronCustomerRole.Count() - aNumA1 - bNumA1 - cNumA1 - fxsNumA1;
                    // So customers of people without a role also end up in the first column's
                    // customer total.
                    aNumA1 = aNumA1 + cNumA3;

                    int aNumA3 = 0, bNumA3 = 0, cNumA4 = 0, fxsNumA3 = 0;

                    var RelateditemA = db.Queryable<CUS_Customer>().Where(x => x.BusinessDivision == 59).Where(x => DV_DayVistiListIdCustomerA.Contains(x.Id)).ToList();
                    foreach (var item in DV_DayVistiListIdCustomerA)
                    {
                        string level = RelateditemA.FirstOrDefault(x => x.Id == item)?.Level;

                        decimal? CustomerTypeId = RelateditemA.FirstOrDefault(x => x.Id == item)?.CustomerTypeId;
                        if (!string.IsNullOrEmpty(level) && level == "50" && CustomerTypeId != null && CustomerTypeId == 87)
                        {
                            aNumA3 = aNumA3 + 1;
                        }
                        else if (!string.IsNullOrEmpty(level) && level == "51" && CustomerTypeId != null && CustomerTypeId == 87)
                        {
                            bNumA3 = bNumA3 + 1;
                        }
                        else if (!string.IsNullOrEmpty(level) && level == "52" && CustomerTypeId != null && CustomerTypeId == 87)
                        {
                            cNumA4 = cNumA4 + 1;
                        }
                        else
                        {
                            if (CustomerTypeId != null && CustomerTypeId == 86)
                            {
                                fxsNumA3 = fxsNumA3 + 1;
                            }
                            else
                            {
                                // As above, unrecognised visits by role holders go to the first
                                // column.
                                aNumA3 = aNumA3 + 1;
                            }
                        }
                    }

                    // All visits by people without a role are added to the first column's visit
                    // count for qudaoall.
                    aNumA3 = aNumA3 + DV_DayVistiListIdCustomerNotReal.Count();
                    // Percentages for the isTeam true entry use qudaoall.VisitQD as denominator.
                    webtitlecountA.Add($"{ aNumA3.ToString()}家次({aNumA1.ToString()}家) { ChangeStr(((double)aNumA3 / (double)(qudaoall.VisitQD)).ToString("0%"))}");
                    webtitlecountA.Add($"{ bNumA3.ToString()}家次({bNumA1.ToString()}家) { ChangeStr(((double)bNumA3 / (double)(qudaoall.VisitQD)).ToString("0%"))}");
                    webtitlecountA.Add($"{ cNumA4.ToString()}家次({cNumA1.ToString()}家) { ChangeStr(((double)cNumA4 / (double)(qudaoall.VisitQD)).ToString("0%"))}");
                    webtitlecountA.Add($"{ fxsNumA3.ToString()}家次({fxsNumA1.ToString()}家) { ChangeStr(((double)fxsNumA3 / (double)(qudaoall.VisitQD)).ToString("0%"))}");

                    webtitleAll.Add("一般");
                    webtitleAll.Add("百万");
                    webtitleAll.Add("千万");
                    webtitleAll.Add("分销商");

                }
                #endregion

                #region 劳保1 类型和等级确定
                // 劳保 and PT requesters share this block, which uses three columns instead of four
                // and spans divisions 58, 60, 61 and 62.
                if (!string.IsNullOrEmpty(personrole) && (personrole == "劳保" || personrole == "PT"))
                {
                    // Active type 86 or 87 customers of visible people in any of the four
                    // divisions.
                    var ThisPeronCustomerRole = db.Queryable<CUS_Customer>().Where(x => x.BusinessDivision == 58 || x.BusinessDivision == 60 || x.BusinessDivision == 61 || x.BusinessDivision == 62).Where(x => (x.CustomerTypeId == 86 || x.CustomerTypeId == 87) && personlist.Contains(x.SalesRepresentativer) && x.Status == true).Select(x => new
                    {
                        level = x.Level,
                        SalesRepresentativer = x.SalesRepresentativer,
                        CustomerTypeId = x.CustomerTypeId
                    }).ToList();

                    // Level 45 gives KA, level 46 gives 非KA, type 86 gives 分销商; the totals are
                    // taken straight from the full list.
                    int aNum1 = ThisPeronCustomerRole.Where(x => x.level == "45").Where(x => x.CustomerTypeId != 86).Count();
                    int bNum1 = ThisPeronCustomerRole.Where(x => x.level == "46").Where(x => x.CustomerTypeId != 86).Count();
                    int fxsNum1 = ThisPeronCustomerRole.Where(x => x.CustomerTypeId == 86).Count();
                    // Every other customer is added to the 非KA total; example: 8 customers with 2
                    // at level 45, 3 at level 46 and 1 of type 86 leave 2, giving 非KA 5.
                    int cNum3 = ThisPeronCustomerRole.Count() - aNum1 - bNum1 - fxsNum1;
                    bNum1 = bNum1 + cNum3;
                    int aNum3 = 0, bNum3 = 0, fxsNum3 = 0;

                    // Only visited customers belonging to one of the four divisions are fetched
                    // for the level lookups.
                    var Relateditem = db.Queryable<CUS_Customer>().Where(x => x.BusinessDivision == 58 || x.BusinessDivision == 60 || x.BusinessDivision == 61 || x.BusinessDivision == 62).Where(x => DV_DayVistiListIdCustomer.Contains(x.Id)).ToList();
                    foreach (var item in DV_DayVistiListIdCustomer)
                    {

                        string level = Relateditem.FirstOrDefault(x => x.Id == item)?.Level;

                        decimal? CustomerTypeId = Relateditem.FirstOrDefault(x => x.Id == item)?.CustomerTypeId;

                        // Only two level codes are checked here, each requiring type 87.
                        if (!string.IsNullOrEmpty(level) && level == "45" && CustomerTypeId != null && CustomerTypeId == 87)
                        {
                            aNum3 = aNum3 + 1;
                        }
                        else if (!string.IsNullOrEmpty(level) && level == "46" && CustomerTypeId != null && CustomerTypeId == 87)
                        {
                            bNum3 = bNum3 + 1;
                        }

                        else
                        {
                            if (CustomerTypeId != null && CustomerTypeId == 86)
                            {
                                fxsNum3 = fxsNum3 + 1;
                            }
                            else
                            {
                                // Anything not KA and not type 86, including customers not found,
                                // is counted as 非KA.
                                bNum3 = bNum3 + 1;
                            }
                        }
                    }

                    // Three value strings, matching the three labels added right after.
                    webtitlecountnum.Add($"{ aNum3.ToString()}家次({aNum1.ToString()}家) { ChangeStr(((double)aNum3 / (double)(qudaowork.VisitQD)).ToString("0%"))}");
                    webtitlecountnum.Add($"{ bNum3.ToString()}家次({bNum1.ToString()}家) { ChangeStr(((double)bNum3 / (double)(qudaowork.VisitQD)).ToString("0%"))}");
                    webtitlecountnum.Add($"{ fxsNum3.ToString()}家次({fxsNum1.ToString()}家) { ChangeStr(((double)fxsNum3 / (double)(qudaowork.VisitQD)).ToString("0%"))}");

                    webtitleall.Add("KA");
                    webtitleall.Add("非KA");
                    webtitleall.Add("分销商");
                    //被管理人

                    int aNumA1 = ThisPeronCustomerRole.Where(x => x.level == "45").Where(x => x.CustomerTypeId != 86).Count();
                    // Unlike the two blocks above, these totals are not limited to personlistreal,
                    // so they equal the first set of totals.
                    int bNumA1 = ThisPeronCustomerRole.Where(x => x.level == "46").Where(x => x.CustomerTypeId != 86).Count();
                    int fxsNumA1 = ThisPeronCustomerRole.Where(x => x.CustomerTypeId == 86).Count();
                    // The remainder again goes to 非KA, matching the first set.
                    int cNumA3 = ThisPeronCustomerRole.Count() - aNumA1 - bNumA1 - fxsNumA1;
                    bNumA1 = bNumA1 + cNumA3;

                    int aNumA3 = 0, bNumA3 = 0, fxsNumA3 = 0;


                    // Lookup for customers visited by role holders, limited to the same four
                    // divisions.
                    var RelateditemA = db.Queryable<CUS_Customer>().Where(x => x.BusinessDivision == 58 || x.BusinessDivision == 60 || x.BusinessDivision == 61 || x.BusinessDivision == 62).Where(x => DV_DayVistiListIdCustomerA.Contains(x.Id)).ToList();
                    foreach (var item in DV_DayVistiListIdCustomerA)
                    {
                        string level = RelateditemA.FirstOrDefault(x => x.Id == item)?.Level;

                        decimal? CustomerTypeId = RelateditemA.FirstOrDefault(x => x.Id == item)?.CustomerTypeId;

                        if (!string.IsNullOrEmpty(level) && level == "45" && CustomerTypeId != null && CustomerTypeId == 87)
                        {
                            aNumA3 = aNumA3 + 1;
                        }
                        else if (!string.IsNullOrEmpty(level) && level == "46" && CustomerTypeId != null && CustomerTypeId == 87)
                        {
                            bNumA3 = bNumA3 + 1;
                        }

                        else
                        {
                            if (CustomerTypeId != null && CustomerTypeId == 86)
                            {
                                fxsNumA3 = fxsNumA3 + 1;
                            }
                            else
                            {
                                bNumA3 = bNumA3 + 1;
                            }
                        }
                    }

                    // Visits by people without a role are all added to the 非KA visit count of
                    // qudaoall.
                    bNumA3 = bNumA3 + DV_DayVistiListIdCustomerNotReal.Count();
                    // Shares for the isTeam true entry, divided by qudaoall.VisitQD.
                    webtitlecountA.Add($"{ aNumA3.ToString()}家次({aNumA1.ToString()}家) { ChangeStr(((double)aNumA3 / (double)(qudaoall.VisitQD)).ToString("0%"))}");
                    webtitlecountA.Add($"{ bNumA3.ToString()}家次({bNumA1.ToString()}家) { ChangeStr(((double)bNumA3 / (double)(qudaoall.VisitQD)).ToString("0%"))}");
                    webtitlecountA.Add($"{ fxsNumA3.ToString()}家次({fxsNumA1.ToString()}家) { ChangeStr(((double)fxsNumA3 / (double)(qudaoall.VisitQD)).ToString("0%"))}");

                    webtitleAll.Add("KA");
                    webtitleAll.Add("非KA");
                    webtitleAll.Add("分销商");

                }
                #endregion

                // When no role block ran, these assignments set empty lists rather than leaving
                // the properties at their defaults.
                qudaowork.ColValue = webtitlecountnum;
                qudaowork.ColName = webtitleall;
                qudaoall.ColValue = webtitlecountA;
                qudaoall.ColName = webtitleAll;
                #endregion 拜访次数

                // Order in the result is fixed: the isTeam false entry first, then the isTeam true
                // entry.
                list.Add(qudaowork);
                list.Add(qudaoall);
                // Both entries are returned together inside the success wrapper.
                return ResultData.Success(list);
            }
            catch (Exception ex)
            {
                // Only the stack trace is written to the log; the caller receives the bare
                // exception message string instead of a ResultData object.
                LogHelper.WriteLog(ex.StackTrace, "获取渠道拜访信息汇总");
                return ex.Message;
            }
        }

        #endregion 统计分析
    }
}
