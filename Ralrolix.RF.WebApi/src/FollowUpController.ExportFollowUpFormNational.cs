/*
 * Builds a downloadable Excel follow-up report for one year, listing each customer of type "分销/直供"
 * in the requested business division. All monthly input rows are loaded once into memory. Each
 * customer is then expanded into eleven rows, in the order of the `types` list. Five rows use the
 * customer's own monthly records, five sum the records of customers whose `Distributor` is that
 * customer (the "（出货）" rows), and one shows stock. The rows fill a template workbook that is
 * streamed back as a file, and any exception is returned as a failure result instead of a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HH.Dingtalk.Core;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils.ExportExcel;
using HH.Project.Utils.ExportExcel.ExportExcelCore;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.RF.WebApi.Template_Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Ralrolix.RF.WebApi
{
    public partial class FollowUpController : ControllerBase
    {
        /// <summary>
        /// GET endpoint that takes the report year, the month that ends the YTD window, and the
        /// business division id, all as strings. It returns either a file result or a `ResultData`
        /// failure object, which is why the return type is `object`.
        /// </summary>
        [HttpGet("ExportFollowUpFormNational")]
        public object ExportFollowUpFormNational(string year,string month,string buId)
        {
            try
            {
                // A `buId` that is not numeric throws a FormatException here, which the catch
                // below turns into a failure result.
                decimal buIds = Convert.ToDecimal(buId);
                // Normalises the year and month into the "yyyy-MM" form used in the file name. For
                // example, year "2023" and month "3" parse as 1 March 2023 and format as
                // "2023-03". A month outside 1–12 fails to parse and ends in the catch block.
                string dateYearMonthData = Convert.ToDateTime(year+"-"+month).ToString("yyyy-MM");
                // Every month-input row is read into memory without a filter. All the per-customer
                // and per-distributor lookups below then run in memory against this one list, not
                // against the database.
                List<FU_MonthInput> dataInfo = AllCore.sqlContext.Queryable<FU_MonthInput>().ToList();
                //所有分销商id
                var fenxiaoid = AllCore.sqlContext.Queryable<BA_SysEnType>().First(f => f.Name == "分销/直供" && f.Describe == "客户类型")?.Id ?? 0;
                // Collects the ids of customers whose type is the looked-up id and whose business
                // division matches `buIds`. If the type lookup yields null, the `?? 0` makes the
                // filter compare against type id 0. Each id in this list becomes one block of
                // eleven report rows.
                List<decimal> fenxiaoidList = AllCore.sqlContext.Queryable<CUS_Customer>()
                    .Where(w => w.CustomerTypeId== fenxiaoid && w.BusinessDivision == buIds).Select(w => w.Id)
                    .ToList();
                // Row labels, in output order. Each label matches exactly one of the eleven `if
                // (dd == ...)` branches below, so every customer produces exactly eleven rows in
                // this order. The label is also written into the row's Type column.
                List<string> types = new List<string>() { "PD", "实际", "去年同期", "完成率", "增长率",
                    "PD（出货）", "实际（出货）", "去年同期（出货）", "完成率（出货）", "增长率（出货）", "库存" 
                };

                #region 模板导出
                // The first argument is the download workbook name, built from "yyyy-MM". The
                // second is the template workbook under the application's base directory, into
                // which the sheet data is merged.
                ExportExcelAbs exportExcel = new ExportExcelAbs($"分销商跟进表_{dateYearMonthData}.xlsx", AppDomain.CurrentDomain.BaseDirectory + "Template_Files/Template_FollowUpForm_Area.xlsx");
                // Accumulates every report row for every customer. It becomes the sheet's
                // `ListData` once all loops finish.
                List<Template_FollowUpForm_Area.Sheet1.Item> listData =
                    new List<Template_FollowUpForm_Area.Sheet1.Item>();
                // Scratch cells for January–December, shared by all rows. Each branch's loop runs
                // i = 1..12, and its switch assigns every one of them before the row object is
                // built, so a row never carries month values left over from the previous row.
                string m1 = "",
                       m2 = "",
                       m3 = "",
                       m4 = "",
                       m5 = "",
                       m6 = "",
                       m7 = "",
                       m8 = "",
                       m9 = "",
                       m10 = "",
                       m11 = "",
                       m12 = "";
                // Outer loop, one pass per customer id from `fenxiaoidList`, in the order the
                // query returned them.
                foreach (var cus in fenxiaoidList)
                {
                    // One database query per customer for the display name. If no customer
                    // matches, `?.` leaves the name null and the row still gets added.
                    var cusName = AllCore.sqlContext.Queryable<CUS_Customer>().First(s => s.Id == cus)?.CompanyName;
                    // Inner loop over the eleven row labels. Each pass runs at most one branch,
                    // because the labels are distinct.
                    foreach (var dd in types)
                    {
                        // Plan row: the customer's own `MonthPD` for each month of the report
                        // year.
                        if (dd == "PD")
                        {
                            // Only records whose `IdCustomer` is this customer. The result is a
                            // list, never null, so the `datalist == null` checks below always take
                            // the second branch.
                            var datalist = dataInfo.Where(s => s.IdCustomer == cus).ToList();
                            decimal total = 0, ytdtotal = 0;
                            // Fixed twelve-month loop. `i` both builds the "yyyy-MM" key and picks
                            // which month cell is filled.
                            for (int i = 1; i <= 12; i++)
                            {
                                // Builds the lookup key for month i of the report year. For year
                                // "2023" and i = 7 it gives "2023-07", which must match the stored
                                // `YearMonth` string exactly.
                                string yearMonthFor = Convert.ToDateTime(year + "-" + i).ToString("yyyy-MM");
                                string orgMonth = MonthContrast(yearMonthFor);
                                // Takes the first record for that month only. When no record
                                // exists, `?.` makes `res1` null, so the month cell is left empty.
                                string res1 = datalist == null ? "" : datalist.FirstOrDefault(s => s.YearMonth == yearMonthFor)?.MonthPD.ToString();
                                // `Convert.ToDecimal` turns a null string into 0, so a missing
                                // month adds nothing to the totals. `Total` always covers all
                                // twelve months.
                                total += Convert.ToDecimal(res1);
                                // YTD takes months 1 through `month` inclusive. With month "3",
                                // January–March are added to `ytdtotal`; with "12", YTD equals
                                // Total.
                                if (i <= Convert.ToDecimal(month))
                                {
                                    ytdtotal += Convert.ToDecimal(res1);
                                }

                                // Routes month i's text into the matching scratch cell. Case 1
                                // fills January and case 12 fills December.
                                switch (i)
                                {
                                    case 1: m1 = res1; break;
                                    case 2: m2 = res1; break;
                                    case 3: m3 = res1; break;
                                    case 4: m4 = res1; break;
                                    case 5: m5 = res1; break;
                                    case 6: m6 = res1; break;
                                    case 7: m7 = res1; break;
                                    case 8: m8 = res1; break;
                                    case 9: m9 = res1; break;
                                    case 10: m10 = res1; break;
                                    case 11: m11 = res1; break;
                                    case 12: m12 = res1; break;
                                }

                            }
                            // The plan row shows raw numbers. YTD and Total are the decimal sums
                            // formatted with `ToString()`, and SN is fixed to "全国" on every row.
                            listData.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                            {
                                SN = "全国",
                                CustomerName = cusName,
                                Type = dd,
                                YTD = ytdtotal.ToString(),
                                Total = total.ToString(),
                                Jan = m1,
                                Feb = m2,
                                Mar = m3,
                                Apr = m4,
                                May = m5,
                                Jun = m6,
                                Jul = m7,
                                Aug = m8,
                                Sep = m9,
                                Oct = m10,
                                Nov = m11,
                                Dec = m12,
                            });
                        }
                        // Actual row: same path as the plan row, but it reads `MonthReality` for
                        // each month of the report year.
                        if (dd == "实际")
                        {
                            var datalist = dataInfo.Where(s => s.IdCustomer == cus).ToList();
                            decimal total = 0, ytdtotal = 0;
                            for (int i = 1; i <= 12; i++)
                            {
                                string yearMonthFor = Convert.ToDateTime(year + "-" + i).ToString("yyyy-MM");
                                string orgMonth = MonthContrast(yearMonthFor);
                                // As in the plan row, a missing month gives null, which becomes an
                                // empty cell and contributes 0 to the sums.
                                string res1 = datalist == null ? "" : datalist.FirstOrDefault(s => s.YearMonth == yearMonthFor)?.MonthReality.ToString();
                                total += Convert.ToDecimal(res1);
                                if (i <= Convert.ToDecimal(month))
                                {
                                    ytdtotal += Convert.ToDecimal(res1);
                                }

                                switch (i)
                                {
                                    case 1: m1 = res1; break;
                                    case 2: m2 = res1; break;
                                    case 3: m3 = res1; break;
                                    case 4: m4 = res1; break;
                                    case 5: m5 = res1; break;
                                    case 6: m6 = res1; break;
                                    case 7: m7 = res1; break;
                                    case 8: m8 = res1; break;
                                    case 9: m9 = res1; break;
                                    case 10: m10 = res1; break;
                                    case 11: m11 = res1; break;
                                    case 12: m12 = res1; break;
                                }

                            }
                            listData.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                            {
                                SN = "全国",
                                CustomerName = cusName,
                                Type = dd,
                                YTD = ytdtotal.ToString(),
                                Total = total.ToString(),
                                Jan = m1,
                                Feb = m2,
                                Mar = m3,
                                Apr = m4,
                                May = m5,
                                Jun = m6,
                                Jul = m7,
                                Aug = m8,
                                Sep = m9,
                                Oct = m10,
                                Nov = m11,
                                Dec = m12,
                            });
                        }
                        // Prior-year row: the customer's `MonthReality` for the same months one
                        // year earlier, summed the same way.
                        if (dd == "去年同期")
                        {
                            var datalist = dataInfo.Where(s => s.IdCustomer == cus).ToList();
                            decimal total = 0, ytdtotal = 0;
                            for (int i = 1; i <= 12; i++)
                            {
                                // Subtracts one from the numeric year before joining the month.
                                // For year "2023" and i = 5 this builds "2022-5".
                                string yearMonthFor = Convert.ToDecimal(year) - 1 + "-" + i;
                                // Re-formats the prior-year string into the "yyyy-MM" key. For
                                // example, "2022-5" becomes "2022-05", matching the stored
                                // `YearMonth` format.
                                string yearMonthFor2 = Convert.ToDateTime(yearMonthFor).ToString("yyyy-MM");
                                string orgMonth = MonthContrast(yearMonthFor2);
                                // Looks up the prior-year record, still restricted to this
                                // customer's own rows. The YTD window below still uses `month`
                                // from the request.
                                string res1 = datalist == null ? "" : datalist.FirstOrDefault(s => s.YearMonth == yearMonthFor2)?.MonthReality.ToString();
                                total += Convert.ToDecimal(res1);
                                if (i <= Convert.ToDecimal(month))
                                {
                                    ytdtotal += Convert.ToDecimal(res1);
                                }

                                switch (i)
                                {
                                    case 1: m1 = res1; break;
                                    case 2: m2 = res1; break;
                                    case 3: m3 = res1; break;
                                    case 4: m4 = res1; break;
                                    case 5: m5 = res1; break;
                                    case 6: m6 = res1; break;
                                    case 7: m7 = res1; break;
                                    case 8: m8 = res1; break;
                                    case 9: m9 = res1; break;
                                    case 10: m10 = res1; break;
                                    case 11: m11 = res1; break;
                                    case 12: m12 = res1; break;
                                }

                            }
                            listData.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                            {
                                SN = "全国",
                                CustomerName = cusName,
                                Type = dd,
                                YTD = ytdtotal.ToString(),
                                Total = total.ToString(),
                                Jan = m1,
                                Feb = m2,
                                Mar = m3,
                                Apr = m4,
                                May = m5,
                                Jun = m6,
                                Jul = m7,
                                Aug = m8,
                                Sep = m9,
                                Oct = m10,
                                Nov = m11,
                                Dec = m12,
                            });
                        }
                        // Completion-rate row: actual divided by plan for each month, plus YTD and
                        // whole-year ratios built from summed amounts rather than from averaged
                        // monthly percentages.
                        if (dd == "完成率")
                        {
                            var datalist = dataInfo.Where(s => s.IdCustomer == cus).ToList();
                            // In this branch, `total` and `ytdtotal2` collect plan (`MonthPD`),
                            // while `total2` and `ytdtotal` collect actual (`MonthReality`). The
                            // ratios below depend on this pairing.
                            decimal total = 0, ytdtotal = 0, total2 = 0, ytdtotal2 = 0;
                            for (int i = 1; i <= 12; i++)
                            {
                                string yearMonthFor = Convert.ToDateTime(year + "-" + i).ToString("yyyy-MM");

                                string orgMonth = MonthContrast(yearMonthFor);
                                // `Convert.ToDecimal` on a null object gives 0, so a month without
                                // a record counts as zero plan.
                                decimal d = datalist == null ? 0 :(Convert.ToDecimal(datalist?.FirstOrDefault(s => s.YearMonth == yearMonthFor)?.MonthPD));
                                total += d;
                                if (i <= Convert.ToDecimal(month))
                                {
                                    // Plan for months 1..`month` goes to `ytdtotal2`, the YTD
                                    // denominator.
                                    ytdtotal2 += d;
                                }
                                decimal d2 = datalist == null ? 0 :(Convert.ToDecimal(datalist?.FirstOrDefault(s => s.YearMonth == yearMonthFor)?.MonthReality));
                                total2 += d2;
                                if (i <= Convert.ToDecimal(month))
                                {
                            
                                    // Actual for months 1..`month` goes to `ytdtotal`, the YTD
                                    // numerator.
                                    ytdtotal += d2;
                                }

                                string res1 = "0";
                                // The monthly cell is left blank when either plan or actual is
                                // zero. This avoids dividing by zero and also hides a 0% month.
                                if (d2 == 0 || d == 0)
                                {
                                    res1 = "";
                                }
                                else
                                {
                                    // Percentage rounded to two decimals with `Math.Round`'s
                                    // default to-even midpoint rule. For example, actual 90 over
                                    // plan 100 gives "90%", and actual 2 over plan 3 gives 66.666…
                                    // rounded to "66.67%".
                                    res1 = Math.Round(d2 / d * 100, 2).ToString()+"%";
                                }

                                switch (i)
                                {
                                    case 1: m1 = res1; break;
                                    case 2: m2 = res1; break;
                                    case 3: m3 = res1; break;
                                    case 4: m4 = res1; break;
                                    case 5: m5 = res1; break;
                                    case 6: m6 = res1; break;
                                    case 7: m7 = res1; break;
                                    case 8: m8 = res1; break;
                                    case 9: m9 = res1; break;
                                    case 10: m10 = res1; break;
                                    case 11: m11 = res1; break;
                                    case 12: m12 = res1; break;
                                }

                            }

                            // YTD completion is summed actual over summed plan for months
                            // 1..`month`. It shows "/" only when the plan sum is zero, so a
                            // nonzero plan with zero actual yields "0%" here even though the
                            // monthly cells are blank.
                            string ytd = ytdtotal2 == 0 ? "/": Math.Round(ytdtotal / ytdtotal2 * 100, 2) + "%";
                            // Whole-year completion is `total2` (actual) over `total` (plan)
                            // across all twelve months, with "/" when the plan total is zero.
                            string totals = total == 0 ? "/" : Math.Round(total2 / total * 100, 2)+"%";
                            
                            listData.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                            {
                                SN = "全国",
                                CustomerName = cusName,
                                Type = dd,
                                YTD = ytd,
                                Total = totals,
                                Jan = m1,
                                Feb = m2,
                                Mar = m3,
                                Apr = m4,
                                May = m5,
                                Jun = m6,
                                Jul = m7,
                                Aug = m8,
                                Sep = m9,
                                Oct = m10,
                                Nov = m11,
                                Dec = m12,
                            });
                        }
                        // Growth-rate row: this year's actual compared with the same month of the
                        // previous year, from the customer's own records.
                        if (dd == "增长率")
                        {
                            var datalist = dataInfo.Where(s => s.IdCustomer == cus).ToList();
                            decimal total = 0, ytdtotal = 0, total2 = 0, ytdtotal2 = 0;
                            for (int i = 1; i <= 12; i++)
                            {
                                string yearMonthFor = Convert.ToDateTime(year + "-" + i).ToString("yyyy-MM");

                                string orgMonth = MonthContrast(yearMonthFor);
                                // `d` is this year's actual for month i. It feeds `total` and
                                // `ytdtotal`.
                                decimal d = datalist == null ? 0 :(Convert.ToDecimal(datalist?.FirstOrDefault(s => s.YearMonth == yearMonthFor)?.MonthReality));
                                total += d;
                                if (i <= Convert.ToDecimal(month))
                                {
                                    ytdtotal += d;
                                }
                                // Builds the prior-year string the same way as the prior-year row.
                                // For example, "2023" and i = 11 give "2022-11".
                                string LastaYear = Convert.ToDecimal(year) - 1 + "-" + i;
                                string LastMonthFor = Convert.ToDateTime(LastaYear).ToString("yyyy-MM");
                                // `d2` is last year's actual for the same month. It feeds `total2`
                                // and `ytdtotal2`, the denominators of the growth ratios.
                                decimal d2 = datalist == null ? 0 :(Convert.ToDecimal(datalist?.FirstOrDefault(s => s.YearMonth == LastMonthFor)?.MonthReality));
                                total2 += d2;
                                if (i <= Convert.ToDecimal(month))
                                {
                                    ytdtotal2 += d2;
                                }


                                string res1 ="0";
                                // The cell is left blank if either year's value is zero. A zero
                                // last-year value would otherwise divide by zero.
                                if (d == 0 || d2 == 0)
                                {
                                    res1 = "";
                                }
                                else
                                {
                                    // Growth is (this year − last year) / last year × 100. For
                                    // example, 120 against 100 gives "20%", and 80 against 100
                                    // gives "-20%".
                                    res1 = Math.Round(((d - d2) / d2 * 100),2).ToString()+"%";
                                }

                                switch (i)
                                {
                                    case 1: m1 = res1; break;
                                    case 2: m2 = res1; break;
                                    case 3: m3 = res1; break;
                                    case 4: m4 = res1; break;
                                    case 5: m5 = res1; break;
                                    case 6: m6 = res1; break;
                                    case 7: m7 = res1; break;
                                    case 8: m8 = res1; break;
                                    case 9: m9 = res1; break;
                                    case 10: m10 = res1; break;
                                    case 11: m11 = res1; break;
                                    case 12: m12 = res1; break;
                                }

                            }
                            // YTD growth compares the summed months 1..`month` of both years. It
                            // shows "/" when last year's YTD sum is zero.
                            string ytd = ytdtotal2 == 0 ? "/" : Math.Round((ytdtotal - ytdtotal2) / ytdtotal2 * 100, 2) + "%";
                            // Whole-year growth compares the twelve-month sums, with "/" when last
                            // year's total is zero.
                            string totals = total2 == 0 ? "/" : Math.Round((total - total2) / total2 * 100, 2)+"%";
                            listData.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                            {
                                SN = "全国",
                                CustomerName = cusName,
                                Type = dd,
                                YTD = ytd,
                                Total = totals,
                                Jan = m1,
                                Feb = m2,
                                Mar = m3,
                                Apr = m4,
                                May = m5,
                                Jun = m6,
                                Jul = m7,
                                Aug = m8,
                                Sep = m9,
                                Oct = m10,
                                Nov = m11,
                                Dec = m12,
                            });
                        }

                        // Shipment plan row: sums `MonthPD` over every customer whose
                        // `Distributor` field equals the current customer, not over the customer's
                        // own records.
                        if (dd == "PD（出货）")
                        {
                            // Queries the ids of customers linked to this one through
                            // `Distributor`. The same query runs again in each of the five "（出货）"
                            // branches.
                            List<decimal> jingxiao = AllCore.sqlContext.Queryable<CUS_Customer>().Where(f=>f.Distributor==cus).Select(f=>f.Id).ToList();
                            // Keeps only the in-memory records belonging to those linked
                            // customers. If there are none, the list is empty and every monthly
                            // sum is 0.
                            var datalist = dataInfo.Where(f=>jingxiao.Contains(f.IdCustomer)).ToList();
                            decimal total = 0, ytdtotal = 0;
                            for (int i = 1; i <= 12; i++)
                            {
                                string yearMonthFor = Convert.ToDateTime(year + "-" + i).ToString("yyyy-MM");
                                string orgMonth = MonthContrast(yearMonthFor);
                                // `Sum` over all linked customers' records for that month. An
                                // empty match sums to 0, so `res1` is "0" rather than null, unlike
                                // the per-customer rows.
                                string res1 = datalist == null ? "" :(datalist?.Where(s => s.YearMonth == yearMonthFor).Sum(s => s.MonthPD)).ToString();
                                total += Convert.ToDecimal(res1);
                                if (i <= Convert.ToDecimal(month))
                                {
                                    ytdtotal += Convert.ToDecimal(res1);
                                }

                                // Only this display copy turns "0" into a blank cell. The totals
                                // above have already used the numeric value, so YTD and Total
                                // still print "0" when nothing was shipped.
                                string ys = res1 == "0" ? "": res1;
                                switch (i)
                                {
                                    case 1: m1 = ys; break;
                                    case 2: m2 = ys; break;
                                    case 3: m3 = ys; break;
                                    case 4: m4 = ys; break;
                                    case 5: m5 = ys; break;
                                    case 6: m6 = ys; break;
                                    case 7: m7 = ys; break;
                                    case 8: m8 = ys; break;
                                    case 9: m9 = ys; break;
                                    case 10: m10 = ys; break;
                                    case 11: m11 = ys; break;
                                    case 12: m12 = ys; break;
                                }

                            }
                            listData.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                            {
                                SN = "全国",
                                CustomerName = cusName,
                                Type = dd,
                                YTD = ytdtotal.ToString(),
                                Total = total.ToString(),
                                Jan = m1,
                                Feb = m2,
                                Mar = m3,
                                Apr = m4,
                                May = m5,
                                Jun = m6,
                                Jul = m7,
                                Aug = m8,
                                Sep = m9,
                                Oct = m10,
                                Nov = m11,
                                Dec = m12,
                            });
                        }
                        // Shipment actual row: the same aggregation over linked customers, using
                        // `MonthReality`.
                        if (dd == "实际（出货）")
                        {
                            List<decimal> jingxiao = AllCore.sqlContext.Queryable<CUS_Customer>().Where(f=>f.Distributor==cus).Select(f=>f.Id).ToList();
                            var datalist = dataInfo.Where(f=>jingxiao.Contains(f.IdCustomer)).ToList();
                            decimal total = 0, ytdtotal = 0;
                            for (int i = 1; i <= 12; i++)
                            {
                                string yearMonthFor = Convert.ToDateTime(year + "-" + i).ToString("yyyy-MM");
                                string orgMonth = MonthContrast(yearMonthFor);
                                
                                // Sums every linked customer's actual for the month. Several
                                // records per month are all added, whereas the per-customer rows
                                // take only the first.
                                string res1 = datalist == null ? "" :(datalist?.Where(s => s.YearMonth == yearMonthFor).Sum(s => s.MonthReality)).ToString();
                                total += Convert.ToDecimal(res1);
                                if (i <= Convert.ToDecimal(month))
                                {
                                    ytdtotal += Convert.ToDecimal(res1);
                                }
                                // Blanks a zero month for display, as in the shipment plan row.
                                string ys = res1 == "0" ? "": res1;
                                switch (i)
                                {
                                    case 1: m1 = ys; break;
                                    case 2: m2 = ys; break;
                                    case 3: m3 = ys; break;
                                    case 4: m4 = ys; break;
                                    case 5: m5 = ys; break;
                                    case 6: m6 = ys; break;
                                    case 7: m7 = ys; break;
                                    case 8: m8 = ys; break;
                                    case 9: m9 = ys; break;
                                    case 10: m10 = ys; break;
                                    case 11: m11 = ys; break;
                                    case 12: m12 = ys; break;
                                }

                            }
                            listData.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                            {
                                SN = "全国",
                                CustomerName = cusName,
                                Type = dd,
                                YTD = ytdtotal.ToString(),
                                Total = total.ToString(),
                                Jan = m1,
                                Feb = m2,
                                Mar = m3,
                                Apr = m4,
                                May = m5,
                                Jun = m6,
                                Jul = m7,
                                Aug = m8,
                                Sep = m9,
                                Oct = m10,
                                Nov = m11,
                                Dec = m12,
                            });
                        }
                        // Prior-year shipment row: linked customers' `MonthReality` for the same
                        // months of the previous year.
                        if (dd == "去年同期（出货）")
                        {
                            List<decimal> jingxiao = AllCore.sqlContext.Queryable<CUS_Customer>().Where(f=>f.Distributor==cus).Select(f=>f.Id).ToList();
                            var datalist = dataInfo.Where(f=>jingxiao.Contains(f.IdCustomer)).ToList();
                            decimal total = 0, ytdtotal = 0;
                            for (int i = 1; i <= 12; i++)
                            {
                                // Prior-year month string. For example, year "2024" and i = 2 give
                                // "2023-2", which the next line normalises to "2023-02".
                                string yearMonthFor = Convert.ToDecimal(year) - 1 + "-" + i;
                                string yearMonthFor2 = Convert.ToDateTime(yearMonthFor).ToString("yyyy-MM");
                                string orgMonth = MonthContrast(yearMonthFor2);
                                
                                // Monthly sum over linked customers for the prior-year key. Both
                                // the twelve-month total and the YTD window are computed from
                                // these sums.
                                string res1 = datalist == null ? "" :(datalist?.Where(s => s.YearMonth == yearMonthFor2).Sum(s => s.MonthReality))?.ToString();
                                total += Convert.ToDecimal(res1);
                                if (i <= Convert.ToDecimal(month))
                                {
                                    ytdtotal += Convert.ToDecimal(res1);
                                }

                                string ys = res1 == "0" ? "": res1;
                                switch (i)
                                {
                                    case 1: m1 = ys; break;
                                    case 2: m2 = ys; break;
                                    case 3: m3 = ys; break;
                                    case 4: m4 = ys; break;
                                    case 5: m5 = ys; break;
                                    case 6: m6 = ys; break;
                                    case 7: m7 = ys; break;
                                    case 8: m8 = ys; break;
                                    case 9: m9 = ys; break;
                                    case 10: m10 = ys; break;
                                    case 11: m11 = ys; break;
                                    case 12: m12 = ys; break;
                                }

                            }

                            listData.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                            {
                                SN = "全国",
                                CustomerName = cusName,
                                Type = dd,
                                YTD = ytdtotal.ToString(),
                                Total = total.ToString(),
                                Jan = m1,
                                Feb = m2,
                                Mar = m3,
                                Apr = m4,
                                May = m5,
                                Jun = m6,
                                Jul = m7,
                                Aug = m8,
                                Sep = m9,
                                Oct = m10,
                                Nov = m11,
                                Dec = m12,
                            });
                        }
                        // Shipment completion row: the completion-rate calculation applied to sums
                        // over linked customers.
                        if (dd == "完成率（出货）")
                        {
                            List<decimal> jingxiao = AllCore.sqlContext.Queryable<CUS_Customer>().Where(f=>f.Distributor==cus).Select(f=>f.Id).ToList();
                            var datalist = dataInfo.Where(f=>jingxiao.Contains(f.IdCustomer)).ToList();
                            decimal total = 0, ytdtotal = 0, total2 = 0, ytdtotal2 = 0;
                            for (int i = 1; i <= 12; i++)
                            {
                                string yearMonthFor = Convert.ToDateTime(year + "-" + i).ToString("yyyy-MM");

                                string orgMonth = MonthContrast(yearMonthFor);
                                // `d` is the plan summed across linked customers for month i. It
                                // feeds `total` and `ytdtotal2`, the plan sides of the ratios.
                                decimal d = datalist == null ? 0 : datalist.Where(s => s.YearMonth == yearMonthFor).Sum(s => s.MonthPD);

                                total += d;
                                if (i <= Convert.ToDecimal(month))
                                {
                                    ytdtotal2 += d;
                                }
                                // `d2` is the actual summed across linked customers. It feeds
                                // `total2` and `ytdtotal`, the actual sides.
                                decimal d2 = datalist == null ? 0 : datalist.Where(s => s.YearMonth == yearMonthFor).Sum(s => s.MonthReality);

                                total2 += d2;
                                if (i <= Convert.ToDecimal(month))
                                {
                                    ytdtotal += d2;
                                }

                                // The cell is blank when either summed side is zero. Otherwise it
                                // holds actual ÷ plan × 100, rounded to two places.
                                string res1 = "0";
                                if (d2 == 0 || d == 0)
                                {
                                    res1 = "";
                                }
                                else
                                {
                                    // Example: linked customers' plan sums to 200 and actual to
                                    // 150, so the cell reads "75%".
                                    res1 = Math.Round(d2 / d * 100, 2).ToString()+"%";
                                }

                                switch (i)
                                {
                                    case 1: m1 = res1; break;
                                    case 2: m2 = res1; break;
                                    case 3: m3 = res1; break;
                                    case 4: m4 = res1; break;
                                    case 5: m5 = res1; break;
                                    case 6: m6 = res1; break;
                                    case 7: m7 = res1; break;
                                    case 8: m8 = res1; break;
                                    case 9: m9 = res1; break;
                                    case 10: m10 = res1; break;
                                    case 11: m11 = res1; break;
                                    case 12: m12 = res1; break;
                                }

                            }
                            // YTD shipment completion is the summed actual over the summed plan
                            // for months 1..`month`, with "/" when that plan sum is zero.
                            string ytd = ytdtotal2 == 0 ?"/":Math.Round(ytdtotal / ytdtotal2 * 100, 2) + "%";
                            string totals = total == 0 ? "/" :Math.Round(total2 / total * 100, 2)+"%";

                            listData.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                            {
                                SN = "全国",
                                CustomerName = cusName,
                                Type = dd,
                                YTD = ytd,
                                Total = totals,
                                Jan = m1,
                                Feb = m2,
                                Mar = m3,
                                Apr = m4,
                                May = m5,
                                Jun = m6,
                                Jul = m7,
                                Aug = m8,
                                Sep = m9,
                                Oct = m10,
                                Nov = m11,
                                Dec = m12,
                            });
                        }
                        // Shipment growth row: this year's summed actual over linked customers
                        // compared with the previous year's sums.
                        if (dd == "增长率（出货）")
                        {
                            List<decimal> jingxiao = AllCore.sqlContext.Queryable<CUS_Customer>().Where(f=>f.Distributor==cus).Select(f=>f.Id).ToList();
                            var datalist = dataInfo.Where(f=>jingxiao.Contains(f.IdCustomer)).ToList();
                            decimal total = 0, ytdtotal = 0, total2 = 0, ytdtotal2 = 0;
                            for (int i = 1; i <= 12; i++)
                            {
                                string yearMonthFor = Convert.ToDateTime(year + "-" + i).ToString("yyyy-MM");

                                string orgMonth = MonthContrast(yearMonthFor);
                                // This year's total across linked customers for month i. It forms
                                // the numerator side of growth.
                                decimal d = datalist == null ? 0 : datalist.Where(s => s.YearMonth == yearMonthFor).Sum(s => s.MonthReality) ;
                                total += d;
                                if (i <= Convert.ToDecimal(month))
                                {
                                    ytdtotal += d;
                                }
                                string LastaYear = Convert.ToDecimal(year) - 1 + "-" + i;
                                string LastMonthFor = Convert.ToDateTime(LastaYear).ToString("yyyy-MM");
                                // Last year's total across linked customers for the same month. It
                                // is the base that growth is measured against.
                                decimal d2 = datalist == null ? 0 : datalist.Where(s => s.YearMonth == LastMonthFor).Sum(s => s.MonthReality);
                                total2 += d2;
                                if (i <= Convert.ToDecimal(month))
                                {
                                    ytdtotal2 += d2;
                                }

                                string res1 = "0";
                                if (d == 0 || d2 == 0)
                                {
                                    res1 = "";
                                }
                                else
                                {
                                    // Example: linked customers shipped 300 this month and 250 a
                                    // year earlier, so (300 − 250) / 250 × 100 gives "20%".
                                    res1 = Math.Round(((d - d2) / d2 * 100),2).ToString()+"%";
                                }
                                switch (i)
                                {
                                    case 1: m1 = res1; break;
                                    case 2: m2 = res1; break;
                                    case 3: m3 = res1; break;
                                    case 4: m4 = res1; break;
                                    case 5: m5 = res1; break;
                                    case 6: m6 = res1; break;
                                    case 7: m7 = res1; break;
                                    case 8: m8 = res1; break;
                                    case 9: m9 = res1; break;
                                    case 10: m10 = res1; break;
                                    case 11: m11 = res1; break;
                                    case 12: m12 = res1; break;
                                }

                            }
                            // YTD and whole-year shipment growth are computed from summed amounts,
                            // showing "/" when the prior-year base sum is zero.
                            string ytd = ytdtotal2 == 0 ? "/": Math.Round((ytdtotal - ytdtotal2) / ytdtotal2 * 100, 2) + "%";
                            string totals2 = total2 == 0 ? "/": Math.Round((total - total2) / total2 * 100, 2) + "%";
                                
                            listData.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                            {
                                SN = "全国",
                                CustomerName = cusName,
                                Type = dd,
                                YTD = ytd,
                                Total = totals2,
                                Jan = m1,
                                Feb = m2,
                                Mar = m3,
                                Apr = m4,
                                May = m5,
                                Jun = m6,
                                Jul = m7,
                                Aug = m8,
                                Sep = m9,
                                Oct = m10,
                                Nov = m11,
                                Dec = m12,
                            });
                        }
                        // Stock row: the customer's own `Stock` value for each month of the report
                        // year.
                        if (dd == "库存")
                        {
                            var datalist = dataInfo.Where(s => s.IdCustomer == cus).ToList();
                            decimal total = 0, ytdtotal = 0;
                            for (int i = 1; i <= 12; i++)
                            {
                                string yearMonthFor = Convert.ToDateTime(year + "-" + i).ToString("yyyy-MM");
                                string orgMonth = MonthContrast(yearMonthFor);
                                // As in the plan row, a month without a record gives null and an
                                // empty cell. A record's stock prints as its raw decimal text.
                                string res1 = datalist == null ? "" : datalist.FirstOrDefault(s => s.YearMonth == yearMonthFor)?.Stock.ToString();
                                // Total and YTD here add up the monthly stock figures in the same
                                // way as the flow rows. For example, stock of 10, 20 and 30 for
                                // January–March with month "3" gives a YTD of 60.
                                total += Convert.ToDecimal(res1);
                                if (i <= Convert.ToDecimal(month))
                                {
                                    ytdtotal += Convert.ToDecimal(res1);
                                }

                                switch (i)
                                {
                                    case 1: m1 = res1; break;
                                    case 2: m2 = res1; break;
                                    case 3: m3 = res1; break;
                                    case 4: m4 = res1; break;
                                    case 5: m5 = res1; break;
                                    case 6: m6 = res1; break;
                                    case 7: m7 = res1; break;
                                    case 8: m8 = res1; break;
                                    case 9: m9 = res1; break;
                                    case 10: m10 = res1; break;
                                    case 11: m11 = res1; break;
                                    case 12: m12 = res1; break;
                                }
                            }
                            listData.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                            {
                                SN = "全国",
                                CustomerName = cusName,
                                Type = dd,
                                YTD = ytdtotal.ToString(),
                                Total = total.ToString(),
                                Jan = m1,
                                Feb = m2,
                                Mar = m3,
                                Apr = m4,
                                May = m5,
                                Jun = m6,
                                Jul = m7,
                                Aug = m8,
                                Sep = m9,
                                Oct = m10,
                                Nov = m11,
                                Dec = m12,
                            });
                        }
                    }
                }

                // Wraps the rows with the requested year and month strings as the sheet object,
                // which `exportExcel` fills into the template.
                Template_FollowUpForm_Area.Sheet1 sheet1 = new Template_FollowUpForm_Area.Sheet1();
                sheet1.Year = year;
                sheet1.Month = month;
                sheet1.ListData = listData;
                // Adds the populated sheet under the given sheet name. The last two arguments are
                // passed unchanged to `AddSheet`.
                exportExcel.AddSheet<Template_FollowUpForm_Area.Sheet1>(sheet1, "分销商跟进表导出（全国）", 0, false);
                // Renders the workbook into a stream only after all rows are in `listData`. Adding
                // rows after this point would not reach the file.
                var stream = exportExcel.ExportExcel();
                // The download name combines "yyyy-MM" with the current server time formatted
                // "HH:mm:ss". It is sent as a generic binary content type.
                return File(stream, "application/octet-stream", $"分销商跟进表{dateYearMonthData}{DateTime.Now.ToString("HH:mm:ss")}.xlsx");
                #endregion
            }
            catch (Exception e)
            {
                // Any exception from parsing, querying or export becomes a failure result carrying
                // only the exception message, so the caller gets JSON data instead of a file.
                return ResultData.Fail(e.Message);
            }
        }
    }
}
