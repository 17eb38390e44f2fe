/*
 * Builds an Excel download summarising visit counts, approval counts and order amounts for each
 * salesperson in scope over a range of months. The start and end months from the request are
 * turned into a list of year-month pairs. Visit records for the whole range are fetched once and
 * then sliced per month. The candidate persons are narrowed by role filters, an explicit id list
 * and the caller's data scope. Each person gets two rows filled side by side, one for the terminal
 * template and one for the channel template, and the request's visittype decides which set is
 * written. Any exception is logged, and its message is returned instead of the file.
 */
using HH.Dingtalk.Core;
using HH.Project.Data;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils;
using HH.Project.Utils.ExportExcel.ExportExcelCore;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos;
using Ralrolix.TorsaNex.WebApi.Template_Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

namespace Ralrolix.TorsaNex.WebApi
{
    public partial class AppHomeController : ControllerBase
    {
        /// <summary>
        /// The response is either a file result or, on failure, the exception message as a plain
        /// object, so callers must check which one they got. StartTime and EndTime are read as
        /// year-month text such as "2024-02", and only the first two dash-separated parts are used.
        /// </summary>
        [HttpPost]
        [Route("ExportVisitInfolist")]
        public object ExportVisitInfolist(GetVisitInfolistReq model)
        {          
            try
            {

                // Rows for the terminal sheet. list1 holds the matching rows for the channel
                // sheet, with one entry per person in each list, in the same order.
                List<AppHomeExportModel.Sheet1.Item> list = new List<AppHomeExportModel.Sheet1.Item>();
                List<AppHomeExportModelQuDao.Sheet1.Item> list1 = new List<AppHomeExportModelQuDao.Sheet1.Item>();
                var db = AllCore.sqlContext;
                DateTime now = DateTime.Now;
                // These lookup tables are loaded in full and filtered in memory afterwards. Only
                // visit records and customers are queried with conditions in the database.
                var REFlist = db.Queryable<REF_User_Roles>().ToList();
                var syslist = db.Queryable<AC_SysRoles>().ToList();
                var userlist = db.Queryable<AC_SysUsers>().ToList();
                var personinfolist = db.Queryable<OR_Person>().ToList();
                var approvallist = db.Queryable<DV_DailyVisitApproval>().ToList();
                var orderlist = db.Queryable<SU_OrderUpload>().ToList();
                List<decimal> useridlist = new List<decimal>();

                // Without a TypeId the id list stays empty. The person filter below then skips
                // this condition through WhereIF instead of matching nobody.
                if (model.TypeId != null)
                {
                    useridlist = REFlist.Where(x=> x.IdSysRoles== model.TypeId).Select(x=> x.IdSysUsers).ToList();
                }
                var asulist = userlist.Where(x => useridlist.Contains(x.Id)).Select(x => x.UserName).ToList();
                List<decimal> useridxlist = new List<decimal>();

                if (model.BuId != null)
                {
                    // BuId is also treated as a role id and matched against the same user-role
                    // link table as TypeId.
                    useridxlist = REFlist.Where(x => x.IdSysRoles == model.BuId).Select(x => x.IdSysUsers).ToList();
                }
                var asuxlist = userlist.Where(x => useridxlist.Contains(x.Id)).Select(x => x.UserName).ToList();

                DateTime starttime = new DateTime();
                DateTime dateTime = new DateTime();

                // Splitting "2024-02" gives "2024" and "02". Text without a dash makes the index
                // read below throw, and the catch turns that into the returned message.
                var list2 = model.StartTime.Split('-').ToList();
                var list3 = model.EndTime.Split('-').ToList();
                int year1 = Convert.ToInt32(list2[0]);
                int mouth = Convert.ToInt32(list2[1]);

                int year2 = Convert.ToInt32(list3[0]);
                int mouth2 = Convert.ToInt32(list3[1]);
                // Rejects years that DateTime cannot represent and months outside 1 to 12 before
                // any date is built from them.
                if (year1 < DateTime.MinValue.Year || year1 > DateTime.MaxValue.Year
                    || year2 < DateTime.MinValue.Year || year2 > DateTime.MaxValue.Year
                    || mouth < 1 || mouth > 12 || mouth2 < 1 || mouth2 > 12)
                {
                    throw new ArgumentException("起止时间格式不正确");
                }
                // Ordered list of months to report. For example, 2023-11 to 2024-02 yields
                // 2023-11, 2023-12, 2024-1 and 2024-2.
                List<YearMouth> list4 = new List<YearMouth>();
                if (year1 < year2)
                {

                    while (year1 <= year2)
                    {
                        // Every year before the end year runs through December. Only the end year
                        // stops at the end month.
                        int mouth3 = 12;
                        if (year1 == year2)
                        {
                            mouth3 = mouth2;
                        }
                        // Captured before the loop body can advance year1, so the break below
                        // still recognises the end year's pass.
                        bool lastyear = year1 == year2;

                        for (int i = mouth; i <= mouth3; i++)
                        {
                            YearMouth YM = new YearMouth();
                            YM.mouth = i;
                            YM.year = year1;
                            list4.Add(YM);
                            // Reaching December moves year1 forward and resets the start month to
                            // January. Because i stops at 12, the new values only take effect on
                            // the next while pass.
                            if (i == 12)
                            {
                                year1 = year1 + 1;
                                mouth = 1;
                            }
                        }
                        if (lastyear)
                        {
                            break;
                        }

                    }
                }
                else
                {
                    // When the start year is not earlier than the end year, only months of the
                    // start year from the start month to the end month are produced. If the end
                    // month is before the start month, list4 is empty and neither month loop below
                    // runs.
                    for (int i = mouth; i <= mouth2; i++)
                    {
                        YearMouth YM = new YearMouth();
                        YM.mouth = i;
                        YM.year = year1;
                        list4.Add(YM);

                    }
                }

                // Number of days in the end month under the current UI culture's calendar. For
                // 2024-02 this is "29", and it closes the query range on that month's last day.
                string dayscout = Thread.CurrentThread.CurrentUICulture.Calendar.GetDaysInMonth(year2, mouth2).ToString();
                // The bounds are built and converted to dates in SQL. Start "2023-11" becomes
                // "2023-11-01 00:00:00" and end "2024-02" becomes "2024-02-29 23:59:59". The
                // records are loaded into memory once for all persons.
                var VisitList = db.Queryable<DV_DayVisitRecord>().Where(x => SqlFunc.ToDate(x.VisitTime) >= SqlFunc.ToDate(SqlFunc.MergeString(model.StartTime, "-01 00:00:00")) && SqlFunc.ToDate(x.VisitTime) <= SqlFunc.ToDate(SqlFunc.MergeString(model.EndTime, "-", dayscout, " 23:59:59"))).ToList();

                // UserId is compared as text against the decimal user ids. Each WhereIF applies
                // only when its filter was supplied, so with no filters every person is kept.
                List<decimal> personlist = personinfolist.WhereIF(model.TypeId != null, x=>useridlist.Select(s => s.ToString()).Contains(x.UserId)).WhereIF(model.BuId != null, x=> useridxlist.Select(s => s.ToString()).Contains(x.UserId)).WhereIF(model.SaleIdList != null, x => model.SaleIdList.Contains(x.Id)).Select(x => x.Id).ToList();

                decimal personid = GetIdPerson();
                // Only non-admin callers have the list cut down to their own scope. Admins keep
                // the full filtered list.
                bool isadmin = DataControlMethod.GetIsAdmin(personid);
                if (!isadmin)
                {
                    // A caller recorded as the sales adviser of a manager set sees the persons
                    // linked to that set, plus themselves.
                    var sms = db.Queryable<SalesManagerSet>().Where(x => x.SalesAdviser == personid).First();

                    if (sms != null)
                    {
                        var smrslist = db.Queryable<Ref_SalesManger_Person>().Where(x => x.SalesManagerId == sms.Id).Select(x => x.PersonId).ToList();
                        smrslist.Add(personid);
                        personlist = personlist.Where(x => smrslist.Contains(x)).ToList();
                    }
                    else
                    {
                        // Otherwise the scope is whatever person ids
                        // DataControlMethod.GetProjectLeaderNum returns for the caller.
                        var personlist2 = DataControlMethod.GetProjectLeaderNum(personid);
                        personlist = personlist.Where(x => personlist2.Contains(x)).ToList();
                    }


                }



                // Each person yields one terminal row and one channel row, and both rows share the
                // role text and name.
                foreach (var personitem in personlist)
                {
                    AppHomeExportModel.Sheet1.Item ExportItem = new AppHomeExportModel.Sheet1.Item();
                    AppHomeExportModelQuDao.Sheet1.Item ExportItem2 = new AppHomeExportModelQuDao.Sheet1.Item();
                    // personitem comes from personinfolist, so Person is found. If no user has
                    // UserName equal to PsnNum, userid2 is null and the person has no roles.
                    var Person = personinfolist.Where(x => x.Id == personitem).FirstOrDefault();

                    var userid2 = userlist.Where(x => x.UserName == Person.PsnNum).FirstOrDefault();

                    // When no user matched, userid2?.Id is null and matches no link row. rul2 is
                    // then empty, and both role strings below become empty.
                    var rul2 = REFlist.Where(x => x.IdSysUsers == userid2?.Id).Select(x => x.IdSysRoles).ToList();
                    // Bu is the comma-joined names of sales-business roles that have a BuName,
                    // plus the four listed map roles, for example "五金,PT". The later Contains
                    // checks are substring tests on this joined text.
                    var userroles2 = syslist.Where(x => rul2.Contains(x.Id)).Where(x => (x.RoleGroup == "销售业务" && x.BuName != null) || (x.RoleGroup == "销售地图用" && (x.Name == "五金" || x.Name == "劳保" || x.Name == "汽保" || x.Name == "PT"))).Select(x => x.Name).ToList();
                    ExportItem.Bu = string.Join(',', userroles2);
                    ExportItem2.Bu = string.Join(',', userroles2);
                    // Type joins only the three listed map roles. Its content decides below
                    // whether the channel coverage columns are filled.
                    var userroles3 = syslist.Where(x => rul2.Contains(x.Id)).Where(x => x.RoleGroup == "销售地图用" && (x.Name == "SFA终端" || x.Name == "SFA渠道" || x.Name == "行业KA")).Select(x => x.Name).ToList();
                    ExportItem.Type = string.Join(',', userroles3);
                    ExportItem2.Type = string.Join(',', userroles3);
                    var Sales = personinfolist.Where(x => x.Id == personitem).FirstOrDefault().Name;
                    ExportItem.Sales = Sales;
                    ExportItem2.Sales = Sales;

                    int CountA = 0;
                    int CountB = 0;
                    int CountC = 0;
                    int CountD = 0;
                    int CountE = 0;
                    int CountF = 0;
                    int CountG = 0;
                    int CountH = 0;
                    int CountI = 0;
                    int CountJ = 0;
                    int CountK = 0;
                    int CountL = 0;
                    int CountM = 0;
                    int CountN = 0;
                    int CountO = 0;
                    int CountP = 0;
                    int CountQ = 0;
                    int CountR = 0;
                    int CountS = 0;
                    int CountT = 0;
                    int CountU = 0;
                    int CountV = 0;


                    // Collects effective visits (state 4, type 88 or 87) over every month in the
                    // range, for all creators. The per-person filter is applied where the list is
                    // read.
                    var VisitModelOther = new List<dataresult>();



                    foreach (var item4 in list4)
                    {
                        int dayscout2 = Thread.CurrentThread.CurrentUICulture.Calendar.GetDaysInMonth(item4.year, item4.mouth);
                        // Month bounds are built as text and parsed, so 2024-2 spans 2024-2-1
                        // 00:00:00 to 2024-2-29 23:59:59.
                        starttime = Convert.ToDateTime(item4.year + "-" + item4.mouth + "-" + 1 + " 00:00:00");
                        dateTime = Convert.ToDateTime(item4.year + "-" + item4.mouth + "-" + dayscout2 + " 23:59:59");
                        var VisitModels = VisitList.Where(a => a.VisitTime.Value >= starttime && a.VisitTime.Value <= dateTime).Where(d => d.VisitState == 4).Where(d => d.IdVisitType == 88 || d.IdVisitType == 87).Select(d => new dataresult
                        {
                            Id = d.Id,
                            IdVisitType = d.IdVisitType,
                            IdCreater = d.IdCreater,
                            OrderAmount = d.OrderAmount,
                            VisitResult = d.VisitResult,
                            customer = d.VisitCustomerId
                        }).ToList();
                        VisitModelOther.AddRange(VisitModels);
                    }

                    // Only rows whose Type includes SFA渠道 get coverage columns, and other rows
                    // leave them unset. The branches are tested in order and only one runs, so a
                    // Bu holding both 五金 and 劳保 fills only the 五金 columns.
                    if (ExportItem2.Type.Contains("SFA渠道"))
                    {
                        if (ExportItem2.Bu.Contains("五金"))
                        {
                            // Each customer the person visited in the range is counted once,
                            // however many visits it had.
                            List<decimal> customeridlist = VisitModelOther.Where(x => x.IdCreater == personitem).Select(x => x.customer).Distinct().ToList();//获取有效拜访情况下渠道拜访过五金

                            // Denominators are the customers of type 86 or 87 assigned to this
                            // person, grouped by level code. A null or unlisted level falls into
                            // the fourth bucket.
                            var assignedcustomers = db.Queryable<CUS_Customer>().Where(x => (x.CustomerTypeId == 86 || x.CustomerTypeId == 87) && x.SalesRepresentativer == personitem).Select(x => new { x.Level, x.SalesRepresentativer }).ToList();
                            CountA = assignedcustomers.Where(x => x.Level == "38").Count();
                            CountB = assignedcustomers.Where(x => x.Level == "39").Count();
                            CountC = assignedcustomers.Where(x => x.Level == "40").Count();
                            CountD = assignedcustomers.Where(x => x.Level != "40" && x.Level != "39" && x.Level != "38").Count();

                            foreach (var item in customeridlist)
                            {
                                // Runs one query per visited customer. A missing customer or an
                                // empty level gives null and lands in the other bucket. The
                                // visited customers are not limited to types 86 and 87 here.
                                var customerlevel = db.Queryable<CUS_Customer>().Where(x => x.Id == item).First()?.Level;
                                if (!string.IsNullOrEmpty(customerlevel) && customerlevel == "38")
                                {
                                    CountE += 1;//A类已拜访数
                                }
                                else if (!string.IsNullOrEmpty(customerlevel) && customerlevel == "39")
                                {
                                    CountF += 1;//B类已拜访数
                                }
                                else if (!string.IsNullOrEmpty(customerlevel) && customerlevel == "40")
                                {
                                    CountG += 1;//C类已拜访数
                                }
                                else
                                {
                                    CountH += 1;//其他已拜访数
                                }
                            }



                            // Written as visited over assigned. For example, 3 visited out of 10
                            // A-level customers gives "3/10".
                            ExportItem2.A = $"{CountE}/{CountA}";
                            ExportItem2.B = $"{CountF}/{CountB}";
                            ExportItem2.C = $"{CountG}/{CountC}";
                            ExportItem2.OtherWJ = $"{CountH}/{CountD}";

                        }
                        else if (ExportItem2.Bu.Contains("劳保"))
                        {
                            // Same scheme as the 五金 branch, with level codes 50, 51 and 52 and a
                            // fourth bucket for the rest.
                            List<decimal> customeridlist = VisitModelOther
                                .Where(x => x.IdCreater == personitem)
                                .Select(x => x.customer)
                                .Distinct().ToList();

                            var assignedcustomers = db.Queryable<CUS_Customer>().Where(x => (x.CustomerTypeId == 86 || x.CustomerTypeId == 87) && x.SalesRepresentativer == personitem).Select(x => new { x.Level, x.SalesRepresentativer }).ToList();

                            CountI = assignedcustomers.Where(x => x.Level == "50").Count();
                            CountJ = assignedcustomers.Where(x => x.Level == "51").Count();
                            CountK = assignedcustomers.Where(x => x.Level == "52").Count();
                            CountL = assignedcustomers.Where(x => x.Level != "50" && x.Level != "51" && x.Level != "52").Count();
                            foreach (var item in customeridlist)
                            {
                                var customerlevel = db.Queryable<CUS_Customer>().Where(x => x.Id == item).First()?.Level;
                                if (!string.IsNullOrEmpty(customerlevel) && customerlevel == "50")
                                {
                                    CountM += 1;//A类已拜访数
                                }
                                else if (!string.IsNullOrEmpty(customerlevel) && customerlevel == "51")
                                {
                                    CountN += 1;//B类已拜访数
                                }
                                else if (!string.IsNullOrEmpty(customerlevel) && customerlevel == "52")
                                {
                                    CountO += 1;//C类已拜访数
                                }
                                else
                                {
                                    CountP += 1;//其他已拜访数
                                }
                            }
                            ExportItem2.YB = $"{CountM}/{CountI}";
                            ExportItem2.BW = $"{CountN}/{CountJ}";
                            ExportItem2.QW = $"{CountO}/{CountK}";
                            ExportItem2.OtherLB = $"{CountP}/{CountL}";
                        }
                        else if (ExportItem2.Bu.Contains("汽保") || ExportItem2.Bu.Contains("PT"))
                        {
                            // 汽保 and PT share one scheme with only two named levels, 45 and 46,
                            // plus other, so they fill three columns.
                            List<decimal> customeridlist = VisitModelOther.Where(x => x.IdCreater == personitem).Select(x => x.customer).Distinct().ToList();
                            var assignedcustomers = db.Queryable<CUS_Customer>().Where(x => (x.CustomerTypeId == 86 || x.CustomerTypeId == 87) && x.SalesRepresentativer == personitem).Select(x => new { x.Level, x.SalesRepresentativer }).ToList();

                            CountQ = assignedcustomers.Where(x => x.Level == "45").Count();
                            CountR = assignedcustomers.Where(x => x.Level == "46").Count();
                            CountS = assignedcustomers.Where(x => x.Level != "45" && x.Level != "46").Count();
                            foreach (var item in customeridlist)
                            {
                                var customerlevel = db.Queryable<CUS_Customer>().Where(x => x.Id == item).First()?.Level;
                                if (!string.IsNullOrEmpty(customerlevel) && customerlevel == "45")
                                {
                                    CountT += 1;//A类已拜访数
                                }
                                else if (!string.IsNullOrEmpty(customerlevel) && customerlevel == "46")
                                {
                                    CountU += 1;//B类已拜访数
                                }
                                else
                                {
                                    CountV += 1;//其他已拜访数
                                }
                            }
                            ExportItem2.KA = $"{CountT}/{CountQ}";
                            ExportItem2.FKA = $"{CountU}/{CountR}";
                            ExportItem2.OtherQBPT = $"{CountV}/{CountS}";
                        }
                    }
                    // Second pass over the same months, which fills the visit counts, approval
                    // counts and money totals. Each field is added to month by month.
                    foreach (var yearMouth in list4)
                    {
                        int dayscout2 = Thread.CurrentThread.CurrentUICulture.Calendar.GetDaysInMonth(yearMouth.year, yearMouth.mouth);
                        starttime = Convert.ToDateTime(yearMouth.year + "-" + yearMouth.mouth + "-" + 1 + " 00:00:00");
                        dateTime = Convert.ToDateTime(yearMouth.year + "-" + yearMouth.mouth + "-" + dayscout2 + " 23:59:59");
                        var VisitModels = VisitList.Where(a => a.VisitTime.Value >= starttime && a.VisitTime.Value <= dateTime).Where(d => d.VisitState == 4).Where(d => d.IdVisitType == 88 || d.IdVisitType == 87).Select(d => new
                        {
                            item = d.Id,
                            IdVisitType = d.IdVisitType,
                            IdCreater = d.IdCreater,
                            OrderAmount = d.OrderAmount,
                            VisitResult = d.VisitResult,
                            VisitCustomerId = d.VisitCustomerId
                        }).ToList();

                        // The terminal row splits visits by type, with 88 in VisitZD and 87 in
                        // VisitQD. The channel row's VisitQD below counts both types together.
                        ExportItem.VisitZD += VisitModels.Where(x => x.IdCreater == personitem && x.IdVisitType == 88).Count();
                        ExportItem.VisitQD += VisitModels.Where(x => x.IdCreater == personitem && x.IdVisitType == 87).Count();
                        ExportItem2.VisitQD += VisitModels.Where(x => x.IdCreater == personitem).Count();

                        // Any approval row for a visit, whatever its status, keeps that visit out
                        // of the unapproved count.
                        List<decimal> approvalist = approvallist.Select(x => x.DayVistId).ToList();

                        int unapprovedcount = 0;
                        unapprovedcount += VisitModels.Where(w => !approvalist.Contains(w.item)).Where(x => x.IdCreater == personitem).Count();
                        ExportItem.VisitUnapproved += unapprovedcount;

                        // Only approval rows with status 1 make a visit count as reviewed.
                        List<decimal> approvelist = approvallist.Where(x => x.ApprovalStatues == 1).Select(x => x.DayVistId).ToList();

                        int reviewedcount = 0;
                        reviewedcount += VisitModels.Where(w => approvelist.Contains(w.item)).Where(x => x.IdCreater == personitem).Count();
                        ExportItem.VisitReviewed += reviewedcount;
                        // The money total converts each visit's OrderAmount with Convert.ToDecimal
                        // before summing.
                        ExportItem.Money += VisitModels.Where(x => x.IdCreater == personitem).Sum(d => Convert.ToDecimal(d.OrderAmount));
                        // ApprovalMoney comes from order uploads, not from visits. It sums audited
                        // uploads timed within this month and tied to the person through
                        // refsalesmangerpersonid.
                        var approvelist2 = orderlist.Where(x => x.auditstate).ToList();
                        var approvelist3 = approvelist2.Where(x => x.time >= starttime && x.time <= dateTime).ToList();
                        ExportItem.ApprovalMoney += approvelist3.Where(x => x.refsalesmangerpersonid == personitem).Sum(x => x.ordermoney);

                    }


                    // Period label made from the request text, such as "2023-11到2024-02".
                    ExportItem.Date = $"{model.StartTime}到{model.EndTime}";
                    ExportItem2.Date = $"{model.StartTime}到{model.EndTime}";

                    list.Add(ExportItem);
                    list1.Add(ExportItem2);
                }
                // Only visittype "终端" selects the terminal sheet. Any other value, null included,
                // produces the channel sheet.
                if (model.visittype == "终端")
                {
                    AppHomeExportModel.Sheet1 sheet = new AppHomeExportModel.Sheet1();
                    sheet.ListData = list;


                    // The template is read from the Template_Files folder under the application's
                    // base directory, and the rows go to the sheet named 首页数据导出.
                    ExportExcelAbs exportExcel = new ExportExcelAbs("Template_AppHome.xlsx", $"{AppDomain.CurrentDomain.BaseDirectory}Template_Files/Template_AppHome.xlsx");
                    exportExcel.AddSheet(sheet, "首页数据导出");
                    var stream = exportExcel.ExportExcel();


                    // Sent as a generic binary download with a fixed .xlsx file name.
                    return File(stream, "application/octet-stream", "首页数据导出.xlsx");
                }
                else
                {
                    AppHomeExportModelQuDao.Sheet1 sheet = new AppHomeExportModelQuDao.Sheet1();
                    sheet.ListData = list1;
                    // The channel export uses its own template file but the same sheet name and
                    // download name.
                    ExportExcelAbs exportExcel = new ExportExcelAbs("Template_AppHomeQuDao.xlsx", $"{AppDomain.CurrentDomain.BaseDirectory}Template_Files/Template_AppHomeQuDao.xlsx");
                    exportExcel.AddSheet(sheet, "首页数据导出");
                    var stream = exportExcel.ExportExcel();
                    return File(stream, "application/octet-stream", "首页数据导出.xlsx");
                }

            }
            catch (Exception ex)
            {
                // Parse errors, the month-range ArgumentException and query failures all end here.
                // Only the message is logged, and that same text is returned as the response body.
                LogHelper.WriteLog(ex.Message, "导出拜访信息汇总列表");
                return ex.Message;

            }
        }
    }
}
