/*
 * Builds an Excel follow-up workbook for the distributor customers of one business division and
 * one year, with one sheet per sales area. All monthly follow-up rows are loaded once and filtered
 * in memory per customer. Each customer gets eleven rows: its own MonthPD, MonthReality,
 * prior-year MonthReality, completion and growth rates, then the same five figures summed over the
 * customers whose Distributor points to it, and finally Stock. Every row carries twelve monthly
 * cells, a year-to-date value up to the requested month and a full-year total. The rows fill a
 * template workbook that is returned as a file download, and any exception returns a failure
 * result instead.
 */
using HH.Dingtalk.Core;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils;
using HH.Project.Utils.ExportExcel.ExportExcelCore;
using Ralrolix.AppBase.Dtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.RF.Dtos;
using Ralrolix.RF.WebApi.Template_Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Ralrolix.RF.WebApi
{
    public partial class FollowUpController : ControllerBase
    {
        /// <summary>
        /// 分销商跟进表按区域导出
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="buId"></param>
        /// <returns></returns>
        [HttpGet("ExportFollowUpFormByArea")]
        public object ExportFollowUpFormByArea(string year, string month,string buId)
        {
            // Every step runs inside this try, so a bad buId, year or month, a missing template
            // file or a database error becomes a failure result rather than an unhandled
            // exception.
            try
            {
                // A single shared SqlSugar context serves the whole export, both the up-front
                // loads and the many per-customer queries inside the loops.
                var db = AllCore.sqlContext;
                // The business division id arrives as text and is parsed to decimal to compare
                // with CUS_Customer.BusinessDivision, so non-numeric input throws and reaches the
                // catch block.
                decimal buIds = Convert.ToDecimal(buId);
                // Normalises the requested period for the file names, for example year "2023" and
                // month "5" give "2023-05". The raw year and month strings are still used below
                // for the monthly keys and the year-to-date cut-off.
                string date = Convert.ToDateTime(year + "-" + month).ToString("yyyy-MM");

                // Loads every FU_MonthInput row without filtering, so each later per-customer and
                // per-month lookup is done in memory on this list rather than by a new query.
                List<FU_MonthInput> FU_Month = db.Queryable<FU_MonthInput>().ToList();
                // Looks up the customer-type id whose Name and Describe match the distributor
                // category. If the lookup yields no row, the id falls back to 0 and the customer
                // query below matches only customers whose type id is 0.
                var fenxiaoid = db.Queryable<BA_SysEnType>().First(f => f.Name == "分销/直供" && f.Describe == "客户类型")?.Id ?? 0;
                // Only customers of the distributor type that belong to the requested business
                // division are exported. Area filtering happens later, per sheet, on this
                // in-memory list.
                List<CUS_Customer> customers = db.Queryable<CUS_Customer>().Where(w => w.CustomerTypeId== fenxiaoid&&w.BusinessDivision== buIds).ToList();
                // The eleven row kinds, in the order they are emitted for each customer. Each
                // string must match exactly one of the if blocks below, so renaming an entry here
                // without renaming its block drops that row from the sheet.
                List<string> types = new List<string>() { "PD", "实际", "去年同期", "完成率", "增长率", "PD（出货）", "实际（出货）", $"去年同期（出货）", "完成率（出货）", "增长率（出货）","库存" };

                // Collects the distinct area names among the four fixed names that exist in
                // BA_SysEnType. An area with no row in that table gets no sheet, and the order of
                // the sheets follows whatever order this query returns.
                List<string> area = db.Queryable<BA_SysEnType>().Where(b => b.Name == "东区" || b.Name == "南区" || b.Name == "西区" || b.Name == "北区").GroupBy(b => b.Name).Select(b => b.Name).ToList();
                // Creates the workbook from the area template under the application's base
                // directory; the first argument carries the period-based file name. Every sheet
                // added in the loop goes into this one object, which is only exported after the
                // loop.
                ExportExcelAbs exportExcel = new ExportExcelAbs($"分销商跟进表_{date}.xlsx", System.AppDomain.CurrentDomain.BaseDirectory + "Template_Files/Template_FollowUpForm_Area.xlsx");
                // Each iteration builds the rows for one area and adds them as a sheet named after
                // the area.
                foreach (string areaname in area)
                {
                    // Collects the output rows of the current area; it is created anew per area,
                    // so rows never leak from one sheet into the next.
                    List<Template_FollowUpForm_Area.Sheet1.Item> item = new List<Template_FollowUpForm_Area.Sheet1.Item>();
                    // Holds every BA_SysEnType id carrying the current area name. Several ids can
                    // share one name, and customers in any of them belong to this sheet.
                    List<decimal> areaid = new List<decimal>();
                    // Each case runs the same query with its own literal name. A name outside the
                    // four cases would leave the id list empty and yield a sheet with no rows, but
                    // the query above only returns these four names.
                    switch (areaname)
                    {
                        case "东区":
                            areaid = db.Queryable<BA_SysEnType>().Where(b => b.Name == "东区").Select(b => b.Id).ToList();
                            break;
                        case "南区":
                            areaid = db.Queryable<BA_SysEnType>().Where(b => b.Name == "南区").Select(b => b.Id).ToList();
                            break;
                        case "西区":
                            areaid = db.Queryable<BA_SysEnType>().Where(b => b.Name == "西区").Select(b => b.Id).ToList();
                            break;
                        case "北区":
                            areaid = db.Queryable<BA_SysEnType>().Where(b => b.Name == "北区").Select(b => b.Id).ToList();
                            break;
                        default:
                            break;
                    }
                    // Picks the ids of the division's distributor customers whose AreaId is one of
                    // the area's ids. A customer appears on at most one sheet unless the same
                    // AreaId is listed under two area names.
                    List<decimal> CustomerList = customers.Where(s => areaid.Contains(s.AreaId)).Select(s => s.Id).ToList();
                    // These twelve month cells are shared by every row kind and every customer of
                    // this area. Each block below assigns all twelve before it builds its row, so
                    // values from an earlier row are always overwritten and never carried over.
                    string Jan = "";
                    string Feb = "";
                    string Mar = "";
                    string Apr = "";
                    string May = "";
                    string Jun = "";
                    string Jul = "";
                    string Aug = "";
                    string Sep = "";
                    string Oct = "";
                    string Nov = "";
                    string Dec = "";

                    // For each customer of the area, eleven rows are appended in the order of the
                    // types list.
                    foreach (var customerId in CustomerList)
                    {
                        // The display name is fetched by a separate query per customer; if no row
                        // is found, the name is null and the rows are still written with an empty
                        // customer cell.
                        var customerName = db.Queryable<CUS_Customer>().First(s => s.Id == customerId)?.CompanyName;
                        // Exactly one of the eleven if blocks below runs for each type string, so
                        // every customer contributes exactly eleven rows.
                        foreach (string type in types)
                        {
                            // PD row: the customer's own MonthPD for each month of the requested
                            // year, with its year-to-date and full-year sums.
                            if (type == "PD")
                            {
                                // The customer's own monthly rows, taken from the list loaded up
                                // front; a customer without rows gets an empty list, so every
                                // month is blank and both sums are 0.
                                var monthPD = FU_Month.Where(s => s.IdCustomer == customerId).ToList();
                                decimal Total = 0;
                                decimal YTD = 0;
                                // Months 1 to 12 are walked in order so the switch below can
                                // assign each month's cell from the loop index.
                                for (int i = 1; i < 13; i++)
                                {
                                    // Builds the key used to match FU_MonthInput.YearMonth, for
                                    // example year "2023" and i = 3 give "2023-03", so stored keys
                                    // must use the same zero-padded year-month form.
                                    string yearMonthFor = Convert.ToDateTime(year + "-" + i.ToString()).ToString("yyyy-MM");
                                    string month1 = MonthContrast(yearMonthFor);
                                    // Takes the first record for that month and turns its MonthPD
                                    // into text. When no record matches, the value is null, so the
                                    // cell stays blank.
                                    var PDValue = monthPD != null ? monthPD.FirstOrDefault(s => s.YearMonth == yearMonthFor)?.MonthPD.ToString() : "";
                                    // A null value converts to 0, so months without a record add
                                    // nothing to the full-year total.
                                    Total += Convert.ToDecimal(PDValue);
                                    // The year-to-date sum covers months up to and including the
                                    // requested month; with month "5", January to May are added
                                    // and June onward only count toward Total.
                                    if (i <= Convert.ToDecimal(month))
                                    {
                                        YTD += Convert.ToDecimal(PDValue);
                                    }
                                    // Copies the month's value into the matching cell: 1 is
                                    // January through 12 is December.
                                    switch (i)
                                    {
                                        case 1:
                                            Jan = PDValue; break;
                                        case 2:
                                            Feb = PDValue; break;
                                        case 3:
                                            Mar = PDValue; break;
                                        case 4:
                                            Apr = PDValue; break;
                                        case 5:
                                            May = PDValue; break;
                                        case 6:
                                            Jun = PDValue; break;
                                        case 7:
                                            Jul = PDValue; break;
                                        case 8:
                                            Aug = PDValue; break;
                                        case 9:
                                            Sep = PDValue; break;
                                        case 10:
                                            Oct = PDValue; break;
                                        case 11:
                                            Nov = PDValue; break;
                                        case 12:
                                            Dec = PDValue; break;
                                        default:
                                            break;
                                    }
                                }
                                // SN holds the area name, and YTD and Total are written as plain
                                // decimal text, while the monthly cells keep the stored text as
                                // is.
                                item.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                                {
                                    SN = areaname,
                                    CustomerName = customerName,
                                    Type = type,
                                    YTD = YTD.ToString(),
                                    Total = Total.ToString(),
                                    Jan = Jan,
                                    Feb = Feb,
                                    Mar = Mar,
                                    Apr = Apr,
                                    May = May,
                                    Jun = Jun,
                                    Jul = Jul,
                                    Aug = Aug,
                                    Sep = Sep,
                                    Oct = Oct,
                                    Nov = Nov,
                                    Dec = Dec
                                });
                            }
                            // Actual row: the same walk as the PD row, but it reads MonthReality
                            // for each month of the requested year.
                            if (type == "实际")
                            {
                                // The customer's own monthly rows; months without a record end up
                                // as blank cells and add 0 to both sums.
                                var monthReality = FU_Month.Where(s => s.IdCustomer == customerId).ToList();
                                decimal Total = 0;
                                decimal YTD = 0;
                                for (int i = 1; i < 13; i++)
                                {
                                    string yearMonthFor = Convert.ToDateTime(year + "-" + i.ToString()).ToString("yyyy-MM");
                                    string month1 = MonthContrast(yearMonthFor);
                                    // The first record's MonthReality for the month as text, or
                                    // null when the month has no record, which becomes a blank
                                    // cell.
                                    var realityValue = monthReality != null ? monthReality.FirstOrDefault(s => s.YearMonth == yearMonthFor)?.MonthReality.ToString() : "";
                                    Total += Convert.ToDecimal(realityValue);
                                    if (i <= Convert.ToDecimal(month))
                                    {
                                        YTD += Convert.ToDecimal(realityValue);
                                    }
                                    switch (i)
                                    {
                                        case 1:
                                            Jan = realityValue; break;
                                        case 2:
                                            Feb = realityValue; break;
                                        case 3:
                                            Mar = realityValue; break;
                                        case 4:
                                            Apr = realityValue; break;
                                        case 5:
                                            May = realityValue; break;
                                        case 6:
                                            Jun = realityValue; break;
                                        case 7:
                                            Jul = realityValue; break;
                                        case 8:
                                            Aug = realityValue; break;
                                        case 9:
                                            Sep = realityValue; break;
                                        case 10:
                                            Oct = realityValue; break;
                                        case 11:
                                            Nov = realityValue; break;
                                        case 12:
                                            Dec = realityValue; break;
                                        default:
                                            break;
                                    }
                                }
                                item.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                                {
                                    SN = areaname,
                                    CustomerName = customerName,
                                    Type = type,
                                    YTD = YTD.ToString(),
                                    Total = Total.ToString(),
                                    Jan = Jan,
                                    Feb = Feb,
                                    Mar = Mar,
                                    Apr = Apr,
                                    May = May,
                                    Jun = Jun,
                                    Jul = Jul,
                                    Aug = Aug,
                                    Sep = Sep,
                                    Oct = Oct,
                                    Nov = Nov,
                                    Dec = Dec
                                });
                            }
                            // Prior-year row: the customer's MonthReality for the twelve months of
                            // the year before the requested one. The year-to-date cut-off still
                            // uses the requested month, so it lines up with the current-year rows.
                            if (type == "去年同期")
                            {
                                var monthReality = FU_Month.Where(s => s.IdCustomer == customerId).ToList();
                                decimal Total = 0;
                                decimal YTD = 0;
                                for (int i = 1; i < 13; i++)
                                {
                                    // Shifts the key one year back, for example year "2023" and i
                                    // = 4 give "2022-04". The year must be numeric or the
                                    // conversion throws.
                                    string yearMonthFor = Convert.ToDateTime((Convert.ToDecimal(year) - 1) + "-" + i.ToString()).ToString("yyyy-MM");
                                    string month1 = MonthContrast(yearMonthFor);
                                    // The record is matched against the prior-year key; the list
                                    // is the same per-customer list used for the current year, so
                                    // both years must be present in FU_MonthInput.
                                    var realityValue = monthReality != null ? monthReality.FirstOrDefault(s => s.YearMonth == yearMonthFor)?.MonthReality.ToString() : "";
                                    Total += Convert.ToDecimal(realityValue);
                                    if (i <= Convert.ToDecimal(month))
                                    {
                                        YTD += Convert.ToDecimal(realityValue);
                                    }
                                    switch (i)
                                    {
                                        case 1:
                                            Jan = realityValue; break;
                                        case 2:
                                            Feb = realityValue; break;
                                        case 3:
                                            Mar = realityValue; break;
                                        case 4:
                                            Apr = realityValue; break;
                                        case 5:
                                            May = realityValue; break;
                                        case 6:
                                            Jun = realityValue; break;
                                        case 7:
                                            Jul = realityValue; break;
                                        case 8:
                                            Aug = realityValue; break;
                                        case 9:
                                            Sep = realityValue; break;
                                        case 10:
                                            Oct = realityValue; break;
                                        case 11:
                                            Nov = realityValue; break;
                                        case 12:
                                            Dec = realityValue; break;
                                        default:
                                            break;
                                    }
                                }
                                item.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                                {
                                    SN = areaname,
                                    CustomerName = customerName,
                                    Type = type,
                                    YTD = YTD.ToString(),
                                    Total = Total.ToString(),
                                    Jan = Jan,
                                    Feb = Feb,
                                    Mar = Mar,
                                    Apr = Apr,
                                    May = May,
                                    Jun = Jun,
                                    Jul = Jul,
                                    Aug = Aug,
                                    Sep = Sep,
                                    Oct = Oct,
                                    Nov = Nov,
                                    Dec = Dec
                                });
                            }
                            // Completion-rate row: each month's MonthReality as a percentage of
                            // that month's MonthPD, plus the same ratio over the year-to-date and
                            // full-year sums.
                            if (type == "完成率")
                            {
                                var monthReality = FU_Month.Where(s => s.IdCustomer == customerId).ToList();
                                decimal TotalPD = 0;
                                decimal TotalReality = 0;
                                decimal YTDPD = 0;
                                decimal YTDReality = 0;
                                for (int i = 1; i < 13; i++)
                                {
                                    string yearMonthFor = Convert.ToDateTime(year + "-" + i.ToString()).ToString("yyyy-MM");
                                    string month1 = MonthContrast(yearMonthFor);
                                    // The month's MonthPD as a number; Convert.ToDecimal turns a
                                    // missing record, seen as null, into 0.
                                    decimal PDValue = monthReality == null ? 0 : Convert.ToDecimal(monthReality.FirstOrDefault(s => s.YearMonth == yearMonthFor)?.MonthPD);
                                    TotalPD += PDValue;
                                    if (i <= Convert.ToDecimal(month))
                                    {
                                        YTDPD += PDValue;
                                    }
                                    // The month's MonthReality read from the same record list; a
                                    // missing record gives 0, and the 0 later blanks the monthly
                                    // cell.
                                    decimal realityValue = monthReality == null ? 0 : Convert.ToDecimal(monthReality.FirstOrDefault(s => s.YearMonth == yearMonthFor)?.MonthReality);
                                    TotalReality += realityValue;
                                    if (i <= Convert.ToDecimal(month))
                                    {
                                        YTDReality += realityValue;
                                    }
                                    // The monthly cell is blank whenever either side is 0, which
                                    // also avoids dividing by zero. So a month with a MonthPD
                                    // figure but no MonthReality shows blank rather than 0%.
                                    string percentValue = "0";
                                    if (realityValue == 0 || PDValue == 0)
                                    {
                                        percentValue = "";
                                    }
                                    else
                                    {
                                        // Rounded to two decimals and suffixed with a percent
                                        // sign; for example MonthReality 2 against MonthPD 3 gives
                                        // 2 / 3 × 100 = 66.666…, which prints as 66.67%.
                                        percentValue = (Math.Round((realityValue / PDValue) * 100, 2)).ToString() + "%";
                                    }
                                    switch (i)
                                    {
                                        case 1:
                                            Jan = percentValue; break;
                                        case 2:
                                            Feb = percentValue; break;
                                        case 3:
                                            Mar = percentValue; break;
                                        case 4:
                                            Apr = percentValue; break;
                                        case 5:
                                            May = percentValue; break;
                                        case 6:
                                            Jun = percentValue; break;
                                        case 7:
                                            Jul = percentValue; break;
                                        case 8:
                                            Aug = percentValue; break;
                                        case 9:
                                            Sep = percentValue; break;
                                        case 10:
                                            Oct = percentValue; break;
                                        case 11:
                                            Nov = percentValue; break;
                                        case 12:
                                            Dec = percentValue; break;
                                        default:
                                            break;
                                    }
                                }
                                // The year-to-date rate divides the summed MonthReality by the
                                // summed MonthPD up to the requested month; when that MonthPD sum
                                // is 0, the cell shows "/" instead.
                                string YTD = YTDPD == 0 ? "/" : (Math.Round((YTDReality / YTDPD) * 100, 2)).ToString() + "%";
                                // The full-year rate uses the twelve-month sums, with the same "/"
                                // marker when the MonthPD sum is 0. Months where only MonthReality
                                // is 0 still count here, unlike in the monthly cells.
                                string Total = TotalPD == 0 ? "/" : (Math.Round((TotalReality / TotalPD) * 100, 2)).ToString() + "%";
                                item.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                                {
                                    SN = areaname,
                                    CustomerName = customerName,
                                    Type = type,
                                    YTD = YTD,
                                    Total = Total,
                                    Jan = Jan,
                                    Feb = Feb,
                                    Mar = Mar,
                                    Apr = Apr,
                                    May = May,
                                    Jun = Jun,
                                    Jul = Jul,
                                    Aug = Aug,
                                    Sep = Sep,
                                    Oct = Oct,
                                    Nov = Nov,
                                    Dec = Dec
                                });
                            }
                            // Growth-rate row: each month's MonthReality compared with the same
                            // month one year earlier, plus the same comparison over the
                            // year-to-date and full-year sums.
                            if (type == "增长率")
                            {
                                var monthReality = FU_Month.Where(s => s.IdCustomer == customerId).ToList();
                                decimal TotalReality = 0;
                                decimal TotalRealityLast = 0;
                                decimal YTDReality = 0;
                                decimal YTDRealityLast = 0;
                                for (int i = 1; i < 13; i++)
                                {
                                    string yearMonthFor = Convert.ToDateTime(year + "-" + i.ToString()).ToString("yyyy-MM");
                                    string month1 = MonthContrast(yearMonthFor);
                                    // The current-year MonthReality for the month, 0 when the
                                    // customer has no record for it.
                                    decimal realityValue = monthReality == null ? 0 : Convert.ToDecimal(monthReality.FirstOrDefault(s => s.YearMonth == yearMonthFor)?.MonthReality);
                                    TotalReality += realityValue;
                                    if (i <= Convert.ToDecimal(month))
                                    {
                                        YTDReality += realityValue;
                                    }
                                    // Builds the same month one year earlier, for example "2022-7"
                                    // becomes "2022-07", to look up the prior-year figure in the
                                    // same per-customer list.
                                    var LastYear = (Convert.ToDecimal(year) - 1) + "-" + i.ToString();
                                    string LastMonthFor = Convert.ToDateTime(LastYear).ToString("yyyy-MM");
                                    // The prior-year MonthReality for the month, 0 when there is
                                    // no record; it feeds both the monthly growth and the
                                    // prior-year sums.
                                    decimal realityLastValue = monthReality == null ? 0 : Convert.ToDecimal(monthReality.FirstOrDefault(s => s.YearMonth == LastMonthFor)?.MonthReality);
                                    TotalRealityLast += realityLastValue;
                                    if (i <= Convert.ToDecimal(month))
                                    {
                                        YTDRealityLast += realityLastValue;
                                    }
                                    string percentValue = "0";
                                    // The monthly cell is blank whenever either year is 0, so a
                                    // drop to zero or a new month with no history shows blank
                                    // rather than -100% or a division by zero.
                                    if (realityValue == 0 || realityLastValue == 0)
                                    {
                                        percentValue = "";
                                    }
                                    else
                                    {
                                        // Growth is (current − prior) / prior × 100, rounded to
                                        // two decimals; for example a rise from 3 to 5 gives 2 / 3
                                        // × 100, which prints as 66.67%, and a fall gives a
                                        // negative percentage.
                                        percentValue = (Math.Round(((realityValue - realityLastValue) / realityLastValue) * 100, 2)).ToString() + "%";
                                    }
                                    switch (i)
                                    {
                                        case 1:
                                            Jan = percentValue; break;
                                        case 2:
                                            Feb = percentValue; break;
                                        case 3:
                                            Mar = percentValue; break;
                                        case 4:
                                            Apr = percentValue; break;
                                        case 5:
                                            May = percentValue; break;
                                        case 6:
                                            Jun = percentValue; break;
                                        case 7:
                                            Jul = percentValue; break;
                                        case 8:
                                            Aug = percentValue; break;
                                        case 9:
                                            Sep = percentValue; break;
                                        case 10:
                                            Oct = percentValue; break;
                                        case 11:
                                            Nov = percentValue; break;
                                        case 12:
                                            Dec = percentValue; break;
                                        default:
                                            break;
                                    }
                                }
                                // The year-to-date growth compares sums up to the requested month
                                // and shows "/" when the prior-year sum is 0.
                                string YTD = YTDRealityLast == 0 ? "/" : (Math.Round(((YTDReality - YTDRealityLast) / YTDRealityLast) * 100, 2)).ToString() + "%";
                                // The full-year growth compares the twelve-month sums, with the
                                // same "/" marker when the prior-year total is 0.
                                string Total = TotalRealityLast == 0 ? "/" : (Math.Round(((TotalReality - TotalRealityLast) / TotalRealityLast) * 100, 2)).ToString() + "%";
                                item.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                                {
                                    SN = areaname,
                                    CustomerName = customerName,
                                    Type = type,
                                    YTD = YTD,
                                    Total = Total,
                                    Jan = Jan,
                                    Feb = Feb,
                                    Mar = Mar,
                                    Apr = Apr,
                                    May = May,
                                    Jun = Jun,
                                    Jul = Jul,
                                    Aug = Aug,
                                    Sep = Sep,
                                    Oct = Oct,
                                    Nov = Nov,
                                    Dec = Dec
                                });
                            }
                            // PD (shipment) row: for each month, the MonthPD of every customer
                            // whose Distributor is this customer, summed, instead of the
                            // customer's own figure.
                            if (type == "PD（出货）")
                            {
                                // Queries the ids of the customers whose Distributor field holds
                                // the current customer id. These are not limited to the division
                                // or customer type filtered above, and an empty result makes every
                                // cell blank.
                                List<decimal> jingxiao = db.Queryable<CUS_Customer>().Where(f => f.Distributor == customerId).Select(f => f.Id).ToList();
                                // Keeps the monthly rows of all those downstream customers from
                                // the list loaded up front; several rows can share a month, so
                                // values are summed rather than taken from the first match.
                                var monthReality = FU_Month.Where(f => jingxiao.Contains(f.IdCustomer)).ToList();
                                decimal Total = 0;
                                decimal YTD = 0;
                                for (int i = 1; i < 13; i++)
                                {
                                    string yearMonthFor = Convert.ToDateTime(year + "-" + i.ToString()).ToString("yyyy-MM");
                                    string month1 = MonthContrast(yearMonthFor);
                                    // Sums MonthPD over all downstream rows for the month; with no
                                    // matching rows, Sum returns 0.
                                    string realityValue = monthReality == null ? "" : monthReality.Where(s => s.YearMonth == yearMonthFor).Sum(s => s.MonthPD).ToString();
                                    Total += Convert.ToDecimal(realityValue);
                                    if (i <= Convert.ToDecimal(month))
                                    {
                                        YTD += Convert.ToDecimal(realityValue);
                                    }
                                    // Blanking runs after the sums, so Total and YTD still include
                                    // every month. Only the displayed cell is blank when the
                                    // month's sum prints as exactly "0".
                                    realityValue = realityValue == "0" ? "" : realityValue;
                                    switch (i)
                                    {
                                        case 1:
                                            Jan = realityValue; break;
                                        case 2:
                                            Feb = realityValue; break;
                                        case 3:
                                            Mar = realityValue; break;
                                        case 4:
                                            Apr = realityValue; break;
                                        case 5:
                                            May = realityValue; break;
                                        case 6:
                                            Jun = realityValue; break;
                                        case 7:
                                            Jul = realityValue; break;
                                        case 8:
                                            Aug = realityValue; break;
                                        case 9:
                                            Sep = realityValue; break;
                                        case 10:
                                            Oct = realityValue; break;
                                        case 11:
                                            Nov = realityValue; break;
                                        case 12:
                                            Dec = realityValue; break;
                                        default:
                                            break;
                                    }
                                }
                                // YTD and Total are the numeric sums over the downstream customers
                                // written as text, with the same month cut-off as the customer's
                                // own rows.
                                item.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                                {
                                    SN = areaname,
                                    CustomerName = customerName,
                                    Type = type,
                                    YTD = YTD.ToString(),
                                    Total = Total.ToString(),
                                    Jan = Jan,
                                    Feb = Feb,
                                    Mar = Mar,
                                    Apr = Apr,
                                    May = May,
                                    Jun = Jun,
                                    Jul = Jul,
                                    Aug = Aug,
                                    Sep = Sep,
                                    Oct = Oct,
                                    Nov = Nov,
                                    Dec = Dec
                                });
                            }
                            // Actual (shipment) row: the summed MonthReality of every customer
                            // whose Distributor is this customer, per month of the requested year.
                            if (type == "实际（出货）")
                            {
                                List<decimal> jingxiao = db.Queryable<CUS_Customer>().Where(f => f.Distributor == customerId).Select(f => f.Id).ToList();
                                var monthReality = FU_Month.Where(f => jingxiao.Contains(f.IdCustomer)).ToList();
                                decimal Total = 0;
                                decimal YTD = 0;
                                for (int i = 1; i < 13; i++)
                                {
                                    string yearMonthFor = Convert.ToDateTime(year + "-" + i.ToString()).ToString("yyyy-MM");
                                    string month1 = MonthContrast(yearMonthFor);
                                    // Adds up MonthReality across all downstream rows for the
                                    // month, giving 0 when none exist.
                                    string realityValue = monthReality == null ? "" : monthReality.Where(s => s.YearMonth == yearMonthFor).Sum(s => s.MonthReality).ToString();
                                    Total += Convert.ToDecimal(realityValue);
                                    if (i <= Convert.ToDecimal(month))
                                    {
                                        YTD += Convert.ToDecimal(realityValue);
                                    }
                                    // Only the displayed cell is blanked for a "0" sum; the totals
                                    // above have already been updated.
                                    realityValue = realityValue == "0" ? "" : realityValue;
                                    switch (i)
                                    {
                                        case 1:
                                            Jan = realityValue; break;
                                        case 2:
                                            Feb = realityValue; break;
                                        case 3:
                                            Mar = realityValue; break;
                                        case 4:
                                            Apr = realityValue; break;
                                        case 5:
                                            May = realityValue; break;
                                        case 6:
                                            Jun = realityValue; break;
                                        case 7:
                                            Jul = realityValue; break;
                                        case 8:
                                            Aug = realityValue; break;
                                        case 9:
                                            Sep = realityValue; break;
                                        case 10:
                                            Oct = realityValue; break;
                                        case 11:
                                            Nov = realityValue; break;
                                        case 12:
                                            Dec = realityValue; break;
                                        default:
                                            break;
                                    }
                                }
                                item.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                                {
                                    SN = areaname,
                                    CustomerName = customerName,
                                    Type = type,
                                    YTD = YTD.ToString(),
                                    Total = Total.ToString(),
                                    Jan = Jan,
                                    Feb = Feb,
                                    Mar = Mar,
                                    Apr = Apr,
                                    May = May,
                                    Jun = Jun,
                                    Jul = Jul,
                                    Aug = Aug,
                                    Sep = Sep,
                                    Oct = Oct,
                                    Nov = Nov,
                                    Dec = Dec
                                });
                            }
                            // Prior-year (shipment) row: the downstream customers' summed
                            // MonthReality for each month of the previous year, cut off for
                            // year-to-date at the requested month.
                            if (type == $"去年同期（出货）")
                            {
                                List<decimal> jingxiao = db.Queryable<CUS_Customer>().Where(f => f.Distributor == customerId).Select(f => f.Id).ToList();
                                var monthReality = FU_Month.Where(f => jingxiao.Contains(f.IdCustomer)).ToList();
                                decimal Total = 0;
                                decimal YTD = 0;
                                for (int i = 1; i < 13; i++)
                                {
                                    // Same one-year shift as the customer's own prior-year row,
                                    // for example "2022-11" becomes the key "2022-11".
                                    string Lastyear = (Convert.ToDecimal(year) - 1) + "-" + i.ToString();
                                    string yearMonthFor = Convert.ToDateTime(Lastyear).ToString("yyyy-MM");
                                    string month1 = MonthContrast(yearMonthFor);
                                    // Sums MonthReality of the downstream customers for the
                                    // prior-year month; no rows give 0, and the cell is blanked
                                    // below.
                                    string realityValue = monthReality == null ? "" : monthReality.Where(s => s.YearMonth == yearMonthFor).Sum(s => s.MonthReality).ToString();
                                    Total += Convert.ToDecimal(realityValue);
                                    if (i <= Convert.ToDecimal(month))
                                    {
                                        YTD += Convert.ToDecimal(realityValue);
                                    }
                                    realityValue = realityValue == "0" ? "" : realityValue;
                                    switch (i)
                                    {
                                        case 1:
                                            Jan = realityValue; break;
                                        case 2:
                                            Feb = realityValue; break;
                                        case 3:
                                            Mar = realityValue; break;
                                        case 4:
                                            Apr = realityValue; break;
                                        case 5:
                                            May = realityValue; break;
                                        case 6:
                                            Jun = realityValue; break;
                                        case 7:
                                            Jul = realityValue; break;
                                        case 8:
                                            Aug = realityValue; break;
                                        case 9:
                                            Sep = realityValue; break;
                                        case 10:
                                            Oct = realityValue; break;
                                        case 11:
                                            Nov = realityValue; break;
                                        case 12:
                                            Dec = realityValue; break;
                                        default:
                                            break;
                                    }
                                }
                                item.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                                {
                                    SN = areaname,
                                    CustomerName = customerName,
                                    Type = type,
                                    YTD = YTD.ToString(),
                                    Total = Total.ToString(),
                                    Jan = Jan,
                                    Feb = Feb,
                                    Mar = Mar,
                                    Apr = Apr,
                                    May = May,
                                    Jun = Jun,
                                    Jul = Jul,
                                    Aug = Aug,
                                    Sep = Sep,
                                    Oct = Oct,
                                    Nov = Nov,
                                    Dec = Dec
                                });
                            }
                            // Completion-rate (shipment) row: for each month, the downstream
                            // customers' summed MonthReality as a percentage of their summed
                            // MonthPD.
                            if (type == "完成率（出货）")
                            {
                                List<decimal> jingxiao = db.Queryable<CUS_Customer>().Where(f => f.Distributor == customerId).Select(f => f.Id).ToList();
                                var monthReality = FU_Month.Where(f => jingxiao.Contains(f.IdCustomer)).ToList();
                                decimal TotalPD = 0;
                                decimal TotalReality = 0;
                                decimal YTDPD = 0;
                                decimal YTDReality = 0;
                                for (int i = 1; i < 13; i++)
                                {
                                    string yearMonthFor = Convert.ToDateTime(year + "-" + i.ToString()).ToString("yyyy-MM");
                                    string month1 = MonthContrast(yearMonthFor);
                                    // Summed MonthPD of the downstream customers for the month, 0
                                    // when none have a record.
                                    decimal PDValue = monthReality == null ? 0 : Convert.ToDecimal(monthReality.Where(s => s.YearMonth == yearMonthFor).Sum(s => s.MonthPD));
                                    TotalPD += PDValue;
                                    if (i <= Convert.ToDecimal(month))
                                    {
                                        YTDPD += PDValue;
                                    }
                                    // Summed MonthReality for the same month and the same
                                    // downstream customers, so numerator and denominator always
                                    // cover the same set of records.
                                    decimal realityValue = monthReality == null ? 0 : Convert.ToDecimal(monthReality.Where(s => s.YearMonth == yearMonthFor).Sum(s => s.MonthReality));
                                    TotalReality += realityValue;
                                    if (i <= Convert.ToDecimal(month))
                                    {
                                        YTDReality += realityValue;
                                    }
                                    string percentValue = "0";
                                    // As in the customer's own completion row, the monthly cell is
                                    // blank whenever either sum is 0, so no division by zero
                                    // occurs.
                                    if (realityValue == 0 || PDValue == 0)
                                    {
                                        percentValue = "";
                                    }
                                    else
                                    {
                                        percentValue = (Math.Round((realityValue / PDValue) * 100, 2)).ToString() + "%";
                                    }
                                    switch (i)
                                    {
                                        case 1:
                                            Jan = percentValue; break;
                                        case 2:
                                            Feb = percentValue; break;
                                        case 3:
                                            Mar = percentValue; break;
                                        case 4:
                                            Apr = percentValue; break;
                                        case 5:
                                            May = percentValue; break;
                                        case 6:
                                            Jun = percentValue; break;
                                        case 7:
                                            Jul = percentValue; break;
                                        case 8:
                                            Aug = percentValue; break;
                                        case 9:
                                            Sep = percentValue; break;
                                        case 10:
                                            Oct = percentValue; break;
                                        case 11:
                                            Nov = percentValue; break;
                                        case 12:
                                            Dec = percentValue; break;
                                        default:
                                            break;
                                    }
                                }
                                // Year-to-date and full-year rates divide the summed MonthReality
                                // by the summed MonthPD, showing "/" when the MonthPD side is 0.
                                string YTD = YTDPD == 0 ? "/" : (Math.Round((YTDReality / YTDPD) * 100, 2)).ToString() + "%";
                                string Total = TotalPD == 0 ? "/" : (Math.Round((TotalReality / TotalPD) * 100, 2)).ToString() + "%";
                                item.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                                {
                                    SN = areaname,
                                    CustomerName = customerName,
                                    Type = type,
                                    YTD = YTD,
                                    Total = Total,
                                    Jan = Jan,
                                    Feb = Feb,
                                    Mar = Mar,
                                    Apr = Apr,
                                    May = May,
                                    Jun = Jun,
                                    Jul = Jul,
                                    Aug = Aug,
                                    Sep = Sep,
                                    Oct = Oct,
                                    Nov = Nov,
                                    Dec = Dec
                                });
                            }
                            // Growth-rate (shipment) row: the downstream customers' summed
                            // MonthReality for each month compared with their sum for the same
                            // month one year earlier.
                            if (type == "增长率（出货）")
                            {
                                List<decimal> jingxiao = db.Queryable<CUS_Customer>().Where(f => f.Distributor == customerId).Select(f => f.Id).ToList();
                                var monthReality = FU_Month.Where(f => jingxiao.Contains(f.IdCustomer)).ToList();
                                decimal TotalReality = 0;
                                decimal TotalRealityLast = 0;
                                decimal YTDReality = 0;
                                decimal YTDRealityLast = 0;
                                for (int i = 1; i < 13; i++)
                                {
                                    string yearMonthFor = Convert.ToDateTime(year + "-" + i.ToString()).ToString("yyyy-MM");
                                    string month1 = MonthContrast(yearMonthFor);
                                    // Current-year downstream sum for the month, 0 when there are
                                    // no rows.
                                    decimal realityValue = monthReality == null ? 0 : Convert.ToDecimal(monthReality.Where(s => s.YearMonth == yearMonthFor).Sum(s => s.MonthReality));
                                    TotalReality += realityValue;
                                    if (i <= Convert.ToDecimal(month))
                                    {
                                        YTDReality += realityValue;
                                    }
                                    var LastYear = (Convert.ToDecimal(year) - 1) + "-" + i.ToString();
                                    string LastMonthFor = Convert.ToDateTime(LastYear).ToString("yyyy-MM");
                                    // Prior-year downstream sum for the same month, read from the
                                    // same filtered list, so both years are compared over the same
                                    // customers.
                                    decimal realityLastValue = monthReality == null ? 0 : Convert.ToDecimal(monthReality.Where(s => s.YearMonth == LastMonthFor).Sum(s => s.MonthReality));
                                    TotalRealityLast += realityLastValue;
                                    if (i <= Convert.ToDecimal(month))
                                    {
                                        YTDRealityLast += realityLastValue;
                                    }
                                    string percentValue = "0";
                                    // A 0 in either year leaves the monthly cell blank; otherwise
                                    // the change relative to the prior year is shown, for example
                                    // a rise from 3 to 5 shows 66.67%.
                                    if (realityValue == 0 || realityLastValue == 0)
                                    {
                                        percentValue = "";
                                    }
                                    else
                                    {
                                        percentValue = (Math.Round(((realityValue - realityLastValue) / realityLastValue) * 100, 2)).ToString() + "%";
                                    }
                                    switch (i)
                                    {
                                        case 1:
                                            Jan = percentValue; break;
                                        case 2:
                                            Feb = percentValue; break;
                                        case 3:
                                            Mar = percentValue; break;
                                        case 4:
                                            Apr = percentValue; break;
                                        case 5:
                                            May = percentValue; break;
                                        case 6:
                                            Jun = percentValue; break;
                                        case 7:
                                            Jul = percentValue; break;
                                        case 8:
                                            Aug = percentValue; break;
                                        case 9:
                                            Sep = percentValue; break;
                                        case 10:
                                            Oct = percentValue; break;
                                        case 11:
                                            Nov = percentValue; break;
                                        case 12:
                                            Dec = percentValue; break;
                                        default:
                                            break;
                                    }
                                }
                                // The year-to-date growth compares the downstream sums up to the
                                // requested month, with "/" when the prior-year sum is 0.
                                string YTD = YTDRealityLast == 0 ? "/" : (Math.Round(((YTDReality - YTDRealityLast) / YTDRealityLast) * 100, 2)).ToString() + "%";
                                // The full-year growth compares the twelve-month downstream sums,
                                // with "/" when the prior-year total is 0.
                                string Total = TotalRealityLast == 0 ? "/" : (Math.Round(((TotalReality - TotalRealityLast) / TotalRealityLast) * 100, 2)).ToString() + "%";
                                item.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                                {
                                    SN = areaname,
                                    CustomerName = customerName,
                                    Type = type,
                                    YTD = YTD,
                                    Total = Total,
                                    Jan = Jan,
                                    Feb = Feb,
                                    Mar = Mar,
                                    Apr = Apr,
                                    May = May,
                                    Jun = Jun,
                                    Jul = Jul,
                                    Aug = Aug,
                                    Sep = Sep,
                                    Oct = Oct,
                                    Nov = Nov,
                                    Dec = Dec
                                });
                            }
                            // Stock row: the customer's own Stock figure for each month of the
                            // requested year. Its YTD and Total are plain sums of those monthly
                            // figures.
                            if (type == "库存")
                            {
                                var stock = FU_Month.Where(s => s.IdCustomer == customerId).ToList();
                                decimal Total = 0;
                                decimal YTD = 0;
                                for (int i = 1; i < 13; i++)
                                {
                                    string yearMonthFor = Convert.ToDateTime(year + "-" + i.ToString()).ToString("yyyy-MM");
                                    string month1 = MonthContrast(yearMonthFor);
                                    // Takes the first record's Stock for the month as text, null
                                    // when the month has no record, which leaves the cell blank.
                                    var stockValue = stock != null ? stock.FirstOrDefault(s => s.YearMonth == yearMonthFor)?.Stock.ToString() : "";
                                    // A null value converts to 0, so a month without stock data
                                    // adds nothing to the sums.
                                    Total += Convert.ToDecimal(stockValue);
                                    if (i <= Convert.ToDecimal(month))
                                    {
                                        YTD += Convert.ToDecimal(stockValue);
                                    }
                                    switch (i)
                                    {
                                        case 1:
                                            Jan = stockValue; break;
                                        case 2:
                                            Feb = stockValue; break;
                                        case 3:
                                            Mar = stockValue; break;
                                        case 4:
                                            Apr = stockValue; break;
                                        case 5:
                                            May = stockValue; break;
                                        case 6:
                                            Jun = stockValue; break;
                                        case 7:
                                            Jul = stockValue; break;
                                        case 8:
                                            Aug = stockValue; break;
                                        case 9:
                                            Sep = stockValue; break;
                                        case 10:
                                            Oct = stockValue; break;
                                        case 11:
                                            Nov = stockValue; break;
                                        case 12:
                                            Dec = stockValue; break;
                                        default:
                                            break;
                                    }
                                }
                                // The Stock row is the last of the eleven rows per customer, so
                                // after it the next customer's rows start.
                                item.Add(new Template_FollowUpForm_Area.Sheet1.Item()
                                {
                                    SN = areaname,
                                    CustomerName = customerName,
                                    Type = type,
                                    YTD = YTD.ToString(),
                                    Total = Total.ToString(),
                                    Jan = Jan,
                                    Feb = Feb,
                                    Mar = Mar,
                                    Apr = Apr,
                                    May = May,
                                    Jun = Jun,
                                    Jul = Jul,
                                    Aug = Aug,
                                    Sep = Sep,
                                    Oct = Oct,
                                    Nov = Nov,
                                    Dec = Dec
                                });
                            }
                        }
                    }
                    // Wraps the area's rows in the template sheet model, together with the
                    // requested year, month and area name for the sheet's own fields.
                    Template_FollowUpForm_Area.Sheet1 sheet1 = new Template_FollowUpForm_Area.Sheet1();
                    sheet1.Year = year;
                    sheet1.Month = month;
                    sheet1.ListData = item;
                    sheet1.Area = areaname;
                    // The sheet takes the area name as its title. Only areas found in BA_SysEnType
                    // reach this point, so the workbook has at most four sheets.
                    exportExcel.AddSheet(sheet1, areaname, 0);
                }
                // The workbook is produced only after every area has been added, so an exception
                // in any area aborts the whole export and no partial file is returned.
                var rtnStream = exportExcel.ExportExcel();
                // Sends the workbook as a binary download. The name joins the normalised period
                // with the current time of day, for example 分销商跟进表2023-05 followed by the time and
                // .xlsx.
                return File(rtnStream, "application/octet-stream", "分销商跟进表" + date+System.DateTime.Now.ToString("HH:mm:ss") + ".xlsx");
            }
            catch (Exception ex)
            {
                // Any exception from parsing, querying or building the workbook returns a failure
                // result carrying only the exception message, instead of a file.
                return AppBase.Dtos.ResDtos.ResultData.Fail(ex.Message);
            }
        }
    }
}
