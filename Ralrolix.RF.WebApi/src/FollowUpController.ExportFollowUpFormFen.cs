/*
 * Builds the distributor follow-up Excel workbook for one business unit and month. It loads
 * customer types, customers, monthly inputs, people and yearly PD plans into memory, then fills
 * one template sheet per distributor customer of that unit. Each sheet holds the distributor's own
 * seven rows, five 总计 rows, and five rows (PD, 实际, 完成率, 去年, 增长率) for each channel customer whose
 * Distributor is that distributor; when the role name found by the business-unit ID is HT, those
 * customers are split into four groups, each led by its own five subtotal rows. A per-customer
 * pass fills month, YTD and Total values on the numbered rows, and later passes sum those rows
 * into the 总计 and group subtotal rows, so the passes must run in that order. MonthContrast,
 * InsertMonthData and GetTotalData resolve plan property names, take each month's text and give a
 * combined month value for a set of rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using HH.Dingtalk.Core;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using HH.Project.Data;
using HH.Project.Dtos;
using HH.Project.Utils.ExportExcel.ExportExcelCore;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos;
using Ralrolix.RF.Dtos;
using HH.Project.Dtos.世达;
using SqlSugar;
using Ralrolix.RF.WebApi.Template_Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;


namespace Ralrolix.RF.WebApi
{
    /// <summary>
    /// 分销商跟进表
    /// </summary>
    public partial class FollowUpController : ControllerBase
    {
        /// <summary>
        /// 导出分销商跟进表
        /// </summary>
        /// <param name="year">年份</param>
        /// <param name="month">月份</param>
        /// <param name="buId">业务单元ID</param>
        [HttpGet]
        [Route("ExportFollowUpForm_fen")]
        public object ExportFollowUpForm_fen(string year, string month, string buId)
        {
            // Every step runs inside this try, so a non-numeric buId, an unparsable year or month,
            // or a missing 业务分类HT type ends as a logged ResultData.Fail carrying the exception
            // message instead of a file.
            try
            {
                // One shared SqlSugarScope serves every query; most tables are read in full once
                // and filtered in memory, so inside the distributor loop only the channel-customer
                // query goes back to the database.
                SqlSugarScope sqlSugarScope = AllCore.sqlContext;
                // buIds是业务单元Ids，
                var buIds = Convert.ToDecimal(buId);
                // yearMonth是年月
                var yearMonth = Convert.ToDateTime(year + "-" + month).ToString("yyyy-MM");
                // The year and month strings are joined with a dash and parsed, so year "2024" and
                // month "3" give "2024-3" and then "2024-03", which is used only in the download
                // file name. Progress markers like this one are written to the log under the "OP"
                // category after each stage.
                LogHelper.WriteLog("AA", "OP");
                // 查询全部客户类型数据
                var allCustTypeList = sqlSugarScope.Queryable<BA_SysEnType>().ToList();
                // 获取/查询客户类型-分销/直供Id
                var idType = allCustTypeList.FirstOrDefault(f => f.Name == "分销/直供" && f.Describe == "客户类型")?.Id ?? 0;

                // 筛选出该业务单元，【客户类型-分销/直供】的客户列表表
                var custList = sqlSugarScope.Queryable<CUS_Customer>().Where(w => w.BusinessDivision == buIds && w.CustomerTypeId == idType).ToList();
                // If no 分销/直供 type exists, idType falls back to 0 and the query above matches only
                // customers whose CustomerTypeId is 0. The whole-table loads below let every later
                // lookup by customer, person and year run against lists in memory.
                LogHelper.WriteLog("BB", "OP");

                // 全角色
                var allRole = sqlSugarScope.Queryable<AC_SysRoles>().ToList();
                // 全部的分销商月份录入数据
                var allFUMonthInputList = sqlSugarScope.Queryable<FU_MonthInput>().ToList();
                // 全员人员数据
                var allPersionList = sqlSugarScope.Queryable<OR_Person>().ToList();
                // 全部的PD初始化数据，就是得获取「当前年份」的那一笔PD初始化数据即可
                var allFUYearStartPDList = sqlSugarScope.Queryable<FU_YearStartPD>().ToList();

                // 导出前端类
                var exportExcelAbs = new ExportExcelAbs(
                    "分销商跟进表_" + yearMonth + ".xlsx",
                    AppDomain.CurrentDomain.BaseDirectory + "Template_Files/Template_FollowUpForm_fen.xlsx"
                   );
                // 表格数据类型参数
                var listType = new List<string>() { "PD", "实际", "完成率", "去年", "增长率", "出货", "库存" };
                // listType gives the seven row kinds of the distributor's own rows; listType2
                // gives the five kinds used for subtotal and per-customer rows. Only PD, 实际, 去年,
                // 完成率 and 增长率 are ever filled with figures in this method, so 出货 and 库存 rows stay
                // as created.
                var listType2 = new List<string>() { "PD", "实际", "完成率", "去年", "增长率" };

                // 获取/查询客户类型-渠道Id
                var idTypejing = allCustTypeList.FirstOrDefault(f => f.Name == "渠道" && f.Describe == "客户类型")?.Id ?? 0;

                // 新增一个客户类型-渠道的
                var custList_jingxiao = sqlSugarScope.Queryable<CUS_Customer>().Where(w => w.CustomerTypeId == idTypejing).ToList();

                // One sheet per distributor customer; with an empty custList the loop adds no
                // sheets and the workbook is still exported. listData, the four group lists and
                // custList_jingxiao are rebuilt on each pass, so nothing carries over between
                // sheets.
                foreach (var cust in custList)
                {
                    LogHelper.WriteLog("进一个页签", "OP");

                    // listData is this sheet's rows in display order; every later pass finds rows
                    // in it by CustomerName, SN, idCustomer and Type, so those fields are the keys
                    // that tie the passes together.
                    var listData = new List<Template_Models.Template_FollowUpForm_fen.Sheet1.Item>();

                    // 最近的分销商月份录入数据（是根据年份进行获取最近的那一笔）
                    var lasetFUMonthInput = allFUMonthInputList.Where(o => o.IdCustomer == cust.Id).OrderBy(o => Convert.ToDateTime(o.YearMonth)).LastOrDefault();
                    // 获取最近的录入数据中，所记录的创建人的ID
                    var idperson = lasetFUMonthInput?.IdPerson ?? 0;
                    // The person shown is the one recorded on the distributor's latest monthly
                    // input, ordered by parsing YearMonth as a date; with no input the ID is 0 and
                    // the name is empty unless some person has ID 0.
                    var personName = allPersionList.FirstOrDefault(f => f.Id == idperson)?.Name ?? "";

                    // 列表数据添加第一遍，「7种类型」 + 「当月文题、对策、预计完成时间、责任人」 （excel最后需要删除SN数值为空的数据）
                    foreach (var type in listType)
                    {
                        // These seven rows keep SN empty and carry the distributor's own ID, so
                        // the per-customer pass skips them and no figures are computed for them
                        // here.
                        listData.Add(new Template_Models.Template_FollowUpForm_fen.Sheet1.Item()
                        {
                            SN = "",
                            idCustomer = cust.Id,
                            CustomerName = cust.CompanyName,
                            Type = type,
                            wenti = lasetFUMonthInput?.Question ?? "",
                            duiche = lasetFUMonthInput?.Measure ?? "",
                            time = lasetFUMonthInput?.FinishTime ?? "",
                            person = personName,
                        });
                    }
                    LogHelper.WriteLog("CC", "OP");

                    // 列表数据添加第二遍，「5种类型」 + 「当月文题、对策、预计完成时间、责任人 设置为 /」（excel最后需要删除SN数值为空的数据）
                    foreach (var type in listType2)
                    {
                        // Each 总计 row has no customer ID and "/" in the four text columns; its
                        // figures are filled by the 总计 pass only after every numbered customer row
                        // has its values.
                        listData.Add(new Template_Models.Template_FollowUpForm_fen.Sheet1.Item()
                        {
                            SN = "",
                            CustomerName = "总计",
                            Type = type,
                            wenti = "/",
                            duiche = "/",
                            time = "/",
                            person = "/",
                        });
                    }

                    // Replaces the earlier whole-type result with only the channel customers whose
                    // Distributor is this distributor, so each sheet lists just that distributor's
                    // channel customers.
                    custList_jingxiao = sqlSugarScope.Queryable<CUS_Customer>().Where(w => w.CustomerTypeId == idTypejing && w.Distributor == cust.Id).ToList();

                    // The four group lists stay empty unless the role name is HT; the HT subtotal
                    // pass reads them later to decide which customer rows each group subtotal adds
                    // up.
                    var custList_five = new List<CUS_Customer>();
                    var custList_device = new List<CUS_Customer>();
                    var custList_other = new List<CUS_Customer>();
                    // The role name comes from AC_SysRoles by matching the business-unit ID
                    // against role IDs, so it is the same for every sheet; only the exact text HT
                    // turns on the grouped layout, and a missing role gives an empty name and the
                    // flat layout.
                    var custList_core = new List<CUS_Customer>();

                    // 获取业务单元对应的角色名称
                    var loginRoleName = allRole.FirstOrDefault(s => s.Id == buIds)?.Name ?? "";
                    // 当角色为HT的时候 去排五金
                    if (loginRoleName == "HT")
                    {
                        // In the HT layout each group starts with its five subtotal rows, followed
                        // by the group's customers, numbered from 1 again within each group.
                        LogHelper.WriteLog("DD", "OP");
                        // 列表数据添加第二遍，「5种类型」 + 「当月文题、对策、预计完成时间、责任人 设置为 /」（excel最后需要删除SN数值为空的数据）
                        foreach (var type in listType2)
                        {
                            // 五金合计 rows lead the first group; like 总计 they carry no customer ID
                            // and are filled by the HT subtotal pass.
                            listData.Add(new Template_Models.Template_FollowUpForm_fen.Sheet1.Item()
                            {
                                SN = "",
                                CustomerName = "五金合计",
                                Type = type,
                                wenti = "/",
                                duiche = "/",
                                time = "/",
                                person = "/",
                            });
                        }

                        // The 五金 group is defined by exclusion: any channel customer whose
                        // business type is not one of these three 业务分类HT types lands in it.
                        var noTypeList = new List<string>() { "分销商门店", "设备商", "其他汽保" };
                        // Only types described as 业务分类HT count; if none of the three names exists
                        // the ID list is empty and every channel customer of this distributor
                        // joins the 五金 group.
                        var noTypeIdList = allCustTypeList.Where(s => s.Describe == "业务分类HT" && noTypeList.Contains(s.Name)).Select(s => s.Id).ToList();

                        // A null BusinessTypeId is treated as 0, which is not among the excluded
                        // IDs unless a type has ID 0, so customers without a business type are
                        // placed here. The 核心 type is not excluded, so a 核心 customer also appears
                        // in the 核心 group below.
                        custList_five = custList_jingxiao.Where(f => !noTypeIdList.Contains(f.BusinessTypeId ?? 0)).ToList();
                        // num numbers customers within this group: the first gets SN "1", the
                        // second "2", and all five rows of one customer share the same SN.
                        var num = 1;
                        foreach (var cust2 in custList_five)
                        {
                            // 最近的分销商月份录入数据（是根据年份进行获取最近的那一笔）
                            var lasetFUMonthInput2 = allFUMonthInputList.Where(o => o.IdCustomer == cust2.Id).OrderBy(o => Convert.ToDateTime(o.YearMonth)).LastOrDefault();
                            // Same latest-input lookup as for the distributor: the last record by
                            // parsed YearMonth supplies the question, measure, finish time and
                            // responsible person on this customer's five rows.
                            var idperson2 = lasetFUMonthInput2?.IdPerson ?? 0;
                            var personName2 = allPersionList.FirstOrDefault(f => f.Id == idperson2)?.Name ?? "";
                            // 列表数据添加第三遍，「5种类型」 + 「当月文题、对策、预计完成时间、责任人为具体的」 （excel最后需要删除SN数值为空的数据）
                            foreach (var type in listType2)
                            {
                                // Month, YTD and Total values of this row are set later by the
                                // per-customer pass, which finds the row by idCustomer and Type.
                                listData.Add(new Template_Models.Template_FollowUpForm_fen.Sheet1.Item()
                                {
                                    // 1. excel最后需要删除SN数值为空的数据 
                                    SN = num.ToString(),
                                    idCustomer = cust2.Id,
                                    CustomerName = cust2.CompanyName,
                                    Type = type,
                                    wenti = lasetFUMonthInput2?.Question ?? "",
                                    duiche = lasetFUMonthInput2?.Measure ?? "",
                                    time = lasetFUMonthInput2?.FinishTime ?? "",
                                    person = personName2,
                                });
                            }

                            // Incremented once per customer, after all five of its rows, not once
                            // per row.
                            num++;
                        }
                        LogHelper.WriteLog("EE", "OP");

                        // 列表数据添加第二遍，「5种类型」 + 「当月文题、对策、预计完成时间、责任人 设置为 /」（excel最后需要删除SN数值为空的数据）
                        foreach (var type in listType2)
                        {
                            // 设备商合计 rows, then the customers whose business type is exactly the
                            // 业务分类HT type named 设备商.
                            listData.Add(new Template_Models.Template_FollowUpForm_fen.Sheet1.Item()
                            {
                                SN = "",
                                CustomerName = "设备商合计",
                                Type = type,
                                wenti = "/",
                                duiche = "/",
                                time = "/",
                                person = "/",
                            });
                        }

                        // FirstOrDefault followed directly by .Id throws when no 业务分类HT type named
                        // 设备商 exists, which ends the whole export through the catch block. The ID
                        // becomes text so it can be compared with the customer's nullable
                        // BusinessTypeId as text.
                        var typeId = allCustTypeList.FirstOrDefault(w => w.Describe == "业务分类HT" && w.Name == "设备商").Id.ToString();
                        // ToString on a null nullable gives an empty string, so a customer without
                        // a business type never matches here.
                        custList_device = custList_jingxiao.Where(s => s.BusinessTypeId.ToString() == typeId).ToList();
                        // Numbering restarts at 1, so SN values repeat across groups and are not
                        // unique on a sheet.
                        var num2 = 1;
                        foreach (var cust2 in custList_device)
                        {
                            // 最近的分销商月份录入数据（是根据年份进行获取最近的那一笔）
                            var lasetFUMonthInput2 = allFUMonthInputList.Where(o => o.IdCustomer == cust2.Id).OrderBy(o => Convert.ToDateTime(o.YearMonth)).LastOrDefault();
                            var idperson2 = lasetFUMonthInput2?.IdPerson ?? 0;
                            var personName2 = allPersionList.FirstOrDefault(f => f.Id == idperson2)?.Name ?? "";
                            // 列表数据添加第三遍，「5种类型」 + 「当月文题、对策、预计完成时间、责任人为具体的」 （excel最后需要删除SN数值为空的数据）
                            foreach (var type in listType2)
                            {
                                listData.Add(new Template_Models.Template_FollowUpForm_fen.Sheet1.Item()
                                {
                                    // 1. excel最后需要删除SN数值为空的数据 
                                    SN = num2.ToString(),
                                    idCustomer = cust2.Id,
                                    CustomerName = cust2.CompanyName,
                                    Type = type,
                                    wenti = lasetFUMonthInput2?.Question ?? "",
                                    duiche = lasetFUMonthInput2?.Measure ?? "",
                                    time = lasetFUMonthInput2?.FinishTime ?? "",
                                    person = personName2,
                                });
                            }

                            num2++;
                        }
                        LogHelper.WriteLog("FF", "OP");
                        // 列表数据添加第二遍，「5种类型」 + 「当月文题、对策、预计完成时间、责任人 设置为 /」（excel最后需要删除SN数值为空的数据）
                        foreach (var type in listType2)
                        {
                            // 其他汽保合计 rows and their customers follow the same pattern as 设备商, with
                            // their own counter num3.
                            listData.Add(new Template_Models.Template_FollowUpForm_fen.Sheet1.Item()
                            {
                                SN = "",
                                CustomerName = "其他汽保合计",
                                Type = type,
                                wenti = "/",
                                duiche = "/",
                                time = "/",
                                person = "/",
                            });
                        }

                        // Like the 设备商 lookup, a missing 其他汽保 type throws and fails the export.
                        var typeId2 = allCustTypeList.FirstOrDefault(w => w.Describe == "业务分类HT" && w.Name == "其他汽保").Id.ToString();
                        custList_other = custList_jingxiao.Where(s => s.BusinessTypeId.ToString() == typeId2).ToList();
                        var num3 = 1;
                        foreach (var cust2 in custList_other)
                        {
                            // 最近的分销商月份录入数据（是根据年份进行获取最近的那一笔）
                            var lasetFUMonthInput2 = allFUMonthInputList.Where(o => o.IdCustomer == cust2.Id).OrderBy(o => Convert.ToDateTime(o.YearMonth)).LastOrDefault();
                            var idperson2 = lasetFUMonthInput2?.IdPerson ?? 0;
                            var personName2 = allPersionList.FirstOrDefault(f => f.Id == idperson2)?.Name ?? "";
                            // 列表数据添加第三遍，「5种类型」 + 「当月文题、对策、预计完成时间、责任人为具体的」 （excel最后需要删除SN数值为空的数据）
                            foreach (var type in listType2)
                            {
                                listData.Add(new Template_Models.Template_FollowUpForm_fen.Sheet1.Item()
                                {
                                    // 1. excel最后需要删除SN数值为空的数据 
                                    SN = num3.ToString(),
                                    idCustomer = cust2.Id,
                                    CustomerName = cust2.CompanyName,
                                    Type = type,
                                    wenti = lasetFUMonthInput2?.Question ?? "",
                                    duiche = lasetFUMonthInput2?.Measure ?? "",
                                    time = lasetFUMonthInput2?.FinishTime ?? "",
                                    person = personName2,
                                });
                            }

                            num3++;
                        }
                        LogHelper.WriteLog("GG", "OP");

                        // 列表数据添加第二遍，「5种类型」 + 「当月文题、对策、预计完成时间、责任人 设置为 /」（excel最后需要删除SN数值为空的数据）
                        foreach (var type in listType2)
                        {
                            // 核心合计 rows come last; their customers are those whose type is 核心, and
                            // a missing 核心 type throws as above.
                            listData.Add(new Template_Models.Template_FollowUpForm_fen.Sheet1.Item()
                            {
                                SN = "",
                                CustomerName = "核心合计",
                                Type = type,
                                wenti = "/",
                                duiche = "/",
                                time = "/",
                                person = "/",
                            });
                        }
                        var typeId3 = allCustTypeList.FirstOrDefault(w => w.Describe == "业务分类HT" && w.Name == "核心").Id.ToString();
                        custList_core = custList_jingxiao.Where(s => s.BusinessTypeId.ToString() == typeId3).ToList();
                        var num4 = 1;
                        foreach (var cust2 in custList_core)
                        {
                            // 最近的分销商月份录入数据（是根据年份进行获取最近的那一笔）
                            var lasetFUMonthInput2 = allFUMonthInputList.Where(o => o.IdCustomer == cust2.Id).OrderBy(o => Convert.ToDateTime(o.YearMonth)).LastOrDefault();
                            var idperson2 = lasetFUMonthInput2?.IdPerson ?? 0;
                            var personName2 = allPersionList.FirstOrDefault(f => f.Id == idperson2)?.Name ?? "";
                            // 列表数据添加第三遍，「5种类型」 + 「当月文题、对策、预计完成时间、责任人为具体的」 （excel最后需要删除SN数值为空的数据）
                            foreach (var type in listType2)
                            {
                                listData.Add(new Template_Models.Template_FollowUpForm_fen.Sheet1.Item()
                                {
                                    // 1. excel最后需要删除SN数值为空的数据 
                                    SN = num4.ToString(),
                                    idCustomer = cust2.Id,
                                    CustomerName = cust2.CompanyName,
                                    Type = type,
                                    wenti = lasetFUMonthInput2?.Question ?? "",
                                    duiche = lasetFUMonthInput2?.Measure ?? "",
                                    time = lasetFUMonthInput2?.FinishTime ?? "",
                                    person = personName2,
                                });
                            }

                            num4++;
                        }
                        LogHelper.WriteLog("ZENDARIX", "OP");
                    }
                    else
                    {
                        // Outside HT every channel customer of this distributor goes into one
                        // numbered run with no group subtotal rows; the group lists stay empty, so
                        // the HT subtotal pass is not run.
                        var num5 = 1;
                        foreach (var cust2 in custList_jingxiao)
                        {
                            // 最近的分销商月份录入数据（是根据年份进行获取最近的那一笔）
                            var lasetFUMonthInput2 = allFUMonthInputList.Where(o => o.IdCustomer == cust2.Id).OrderBy(o => Convert.ToDateTime(o.YearMonth)).LastOrDefault();
                            var idperson2 = lasetFUMonthInput2?.IdPerson ?? 0;
                            var personName2 = allPersionList.FirstOrDefault(f => f.Id == idperson2)?.Name ?? "";
                            // 列表数据添加第三遍，「5种类型」 + 「当月文题、对策、预计完成时间、责任人为具体的」 （excel最后需要删除SN数值为空的数据）
                            foreach (var type in listType2)
                            {
                                listData.Add(new Template_Models.Template_FollowUpForm_fen.Sheet1.Item()
                                {
                                    // 1. excel最后需要删除SN数值为空的数据 
                                    SN = num5.ToString(),
                                    idCustomer = cust2.Id,
                                    CustomerName = cust2.CompanyName,
                                    Type = type,
                                    wenti = lasetFUMonthInput2?.Question ?? "",
                                    duiche = lasetFUMonthInput2?.Measure ?? "",
                                    time = lasetFUMonthInput2?.FinishTime ?? "",
                                    person = personName2,
                                });
                            }

                            num5++;
                        }
                    }

                    // Per-customer pass: only rows with a non-blank SN, that is the numbered
                    // channel-customer rows, are visited, and each is handled by the branch
                    // matching its Type. The distributor's own rows and all subtotal rows are
                    // skipped.
                    foreach (var item in listData.Where(w => !string.IsNullOrWhiteSpace(w.SN)))
                    {
                        // Results go to the first row in listData with the same idCustomer and
                        // Type, which is the visited row whenever that customer was added only
                        // once.
                        var lastItem = listData.FirstOrDefault(f => f.idCustomer == item.idCustomer && f.Type == item.Type);
                        // PD的，这个得个年份数据，可以换算固定的月份
                        if (item.Type == "PD")
                        {
                            // 当年年初PD客户访问总计划表
                            var thisYearPD = allFUYearStartPDList.FirstOrDefault(f => f.IdCustomer == item.idCustomer && f.Year == Convert.ToDecimal(year));
                            // PD row: plan values come from the customer's FU_YearStartPD record
                            // for the requested year. All 12 months are written; Total sums the
                            // whole year and YTD sums months 1 through the requested month, e.g.
                            // month 3 with 10 planned each month gives YTD 30 and Total 120.
                            decimal total = 0, ytd = 0;
                            // 循环12个月；获取PD的字段数据，改字段是动态的；分3个类别，当月、ytd、表格累计
                            for (int i = 1; i <= 12; i++)
                            {
                                // Builds the key for month i, e.g. year 2024 and i 7 give
                                // "2024-07", which MonthContrast turns into the name of the plan
                                // property read next.
                                var yearMonthFor = Convert.ToDateTime(year + "-" + i).ToString("yyyy-MM");
                                var monthPDName = MonthContrast(yearMonthFor);
                                // The plan property is read by reflection by that name, so the
                                // name MonthContrast returns must match a property on
                                // FU_YearStartPD. With no plan record for the year the month value
                                // is "0".
                                var monthPD = thisYearPD == null ? "0" : thisYearPD.GetType().GetProperty(monthPDName).GetValue(thisYearPD)?.ToString();

                                // 表格累计
                                total += Convert.ToDecimal(monthPD);
                                // Months after the requested one are still added to Total but kept
                                // out of YTD.
                                if (i <= Convert.ToDecimal(month))
                                {
                                    // ytd
                                    ytd += Convert.ToDecimal(monthPD);
                                }
                                // 当月
                                InsertMonthData(lastItem, monthPD.ToString(), i);
                            }
                            lastItem.YTD = ytd.ToString();
                            lastItem.Total = total.ToString();
                        }

                        // 实际，今年的FU_MonthInput中的MonthReality，用该年的月份进行拼接，赋值到任意表的总出货上
                        if (item.Type == "实际")
                        {
                            // 实际 row: actuals are MonthReality from the FU_MonthInput record whose
                            // YearMonth text equals the key exactly, so a record stored in another
                            // text form, such as "2024-3", is not found and the month counts as 0.
                            decimal total = 0, ytd = 0;
                            // The loop stops at the requested month, so later months are not
                            // written for this row, the inner check always holds and YTD and Total
                            // end up equal.
                            for (int i = 1; i <= Convert.ToDecimal(month); i++)
                            {
                                var yearMonthFor = Convert.ToDateTime(year + "-" + i).ToString("yyyy-MM");
                                // When several inputs share a customer and month text,
                                // FirstOrDefault takes the first in list order.
                                var monthReality = allFUMonthInputList.FirstOrDefault(f => f.IdCustomer == item.idCustomer && f.YearMonth == yearMonthFor)?.MonthReality ?? 0;
                                // 表格累计
                                total += monthReality;
                                if (i <= Convert.ToDecimal(month))
                                {
                                    // ytd
                                    ytd += monthReality;
                                }
                                // 当月
                                InsertMonthData(lastItem, monthReality.ToString(), i);
                            }
                            lastItem.YTD = ytd.ToString();
                            lastItem.Total = total.ToString();
                        }

                        // 去年，去年的FU_MonthInput中的MonthReality，用该年的月份进行拼接，赋值到任意表的总出货上
                        if (item.Type == "去年")
                        {
                            // 去年 row: same as 实际 but the key is built from the previous year, e.g.
                            // year 2024 and i 2 give "2023-02".
                            decimal total = 0, ytd = 0;
                            for (int i = 1; i <= Convert.ToDecimal(month); i++)
                            {
                                // 去年
                                var tLastYear = Convert.ToDecimal(year) - 1;
                                // tLastYear is a decimal; its text joined with "-" and i is parsed
                                // as a date, so 2023 and 2 give "2023-2" and then "2023-02".
                                var yearMonthFor = Convert.ToDateTime(tLastYear + "-" + i).ToString("yyyy-MM");
                                var monthReality = allFUMonthInputList.FirstOrDefault(f => f.IdCustomer == item.idCustomer && f.YearMonth == yearMonthFor)?.MonthReality ?? 0;
                                // 表格累计
                                total += monthReality;
                                if (i <= Convert.ToDecimal(month))
                                {
                                    // ytd
                                    ytd += monthReality;
                                }
                                // 当月
                                InsertMonthData(lastItem, monthReality.ToString(), i);
                            }
                            // As with 实际, only months up to the requested one are written, so
                            // Total and YTD are equal here.
                            lastItem.Total = total.ToString();
                            lastItem.YTD = ytd.ToString();
                        }

                        // 实际/客户PD，FU_YearStartPD中的PD月份的数据，当月/当月总计PD
                        // 赋值到完成率中（大于100%则为灰色阴影，小于等于70则为红色阴影）
                        if (item.Type == "完成率")
                        {
                            // 当年年初PD客户访问总计划表
                            var thisYearPD = allFUYearStartPDList.FirstOrDefault(f => f.IdCustomer == item.idCustomer && f.Year == Convert.ToDecimal(year));
                            // 完成率 row: actual over plan as a percentage. total and total2
                            // accumulate the plan, ytd and ytd2 accumulate actuals; because the
                            // loop stops at the requested month, each pair ends equal and YTD and
                            // Total show the same rate.
                            decimal total = 0, total2 = 0, ytd = 0, ytd2 = 0;
                            // 循环到所选月份；获取PD的字段数据，改字段是动态的；分3个类别，当月、ytd、表格累计
                            for (int i = 1; i <= Convert.ToDecimal(month); i++)
                            {
                                var yearMonthFor = Convert.ToDateTime(year + "-" + i).ToString("yyyy-MM");
                                var monthPDName = MonthContrast(yearMonthFor);
                                // Unlike the PD row, the plan text is converted to decimal at
                                // once, so a missing plan record or a null property value counts
                                // as 0.
                                var monthPD = thisYearPD == null ? 0 : Convert.ToDecimal(thisYearPD.GetType().GetProperty(monthPDName).GetValue(thisYearPD)?.ToString());
                                // 表格累计
                                total += monthPD;
                                if (i <= Convert.ToDecimal(month))
                                {
                                    // ytd
                                    total2 += monthPD;
                                }

                                // Actual for the same month key, read exactly as in the 实际 row.
                                var monthReality = allFUMonthInputList.FirstOrDefault(f => f.IdCustomer == item.idCustomer && f.YearMonth == yearMonthFor)?.MonthReality ?? 0;
                                // 表格累计
                                ytd += monthReality;
                                // The month cell shows "/" when the plan is 0; otherwise actual
                                // over plan times 100, rounded to two decimals and followed by
                                // "%", e.g. actual 85 and plan 100 give 85%.
                                if (i <= Convert.ToDecimal(month))
                                {
                                    // ytd
                                    ytd2 += monthReality;
                                }

                                // 当月
                                InsertMonthData(lastItem, monthPD == 0 ? "/" : (Math.Round(monthReality / monthPD * 100, 2)).ToString() + "%", i);
                            }

                            // YTD and Total divide summed actuals by summed plans rather than
                            // averaging the monthly rates, e.g. plans 100 and 50 with actuals 80
                            // and 70 give 150 over 150, that is 100%.
                            lastItem.YTD = total2 == 0 ? "/" : (Math.Round(ytd2 / total2 * 100, 2)).ToString() + "%";
                            lastItem.Total = total == 0 ? "/" : (Math.Round(ytd / total * 100, 2)).ToString() + "%";
                        }

                        // 增长率
                        // （实际-实际去年同期销售）/actul×100%
                        if (item.Type == "增长率")
                        {
                            // 增长率 row: this year's actual minus last year's, divided by last
                            // year's. total and ytd sum this year's actuals, last_total and
                            // last_total2 last year's; with the loop ending at the requested month
                            // each pair ends equal.
                            decimal total = 0, ytd = 0, last_total = 0, last_total2 = 0;
                            for (int i = 1; i <= Convert.ToDecimal(month); i++)
                            {
                                var yearMonthFor_Now = Convert.ToDateTime(year + "-" + i).ToString("yyyy-MM");
                                var monthReality_Now = allFUMonthInputList.FirstOrDefault(f => f.IdCustomer == item.idCustomer && f.YearMonth == yearMonthFor_Now)?.MonthReality ?? 0;
                                // 表格累计
                                total += monthReality_Now;
                                if (i <= Convert.ToDecimal(month))
                                {
                                    // ytd
                                    ytd += monthReality_Now;
                                }

                                // 去年
                                var tLastYear = Convert.ToDecimal(year) - 1;
                                // Last year's key is built as in the 去年 row, so this branch
                                // compares the same customer's month across two years.
                                var yearMonthFor_Last = Convert.ToDateTime(tLastYear + "-" + i).ToString("yyyy-MM");
                                var monthReality_Last = allFUMonthInputList.FirstOrDefault(f => f.IdCustomer == item.idCustomer && f.YearMonth == yearMonthFor_Last)?.MonthReality ?? 0;
                                // 表格累计
                                last_total += monthReality_Last;
                                if (i <= Convert.ToDecimal(month))
                                {
                                    // ytd
                                    last_total2 += monthReality_Last;
                                }

                                // A month with no prior-year actual shows "/"; otherwise e.g. last
                                // year 100 and this year 120 give (120-100)/100 = 0.2, written as
                                // 20%, and this year 80 gives -20%.
                                var current_year_increase_percentage = monthReality_Last == 0 ? 0 : (monthReality_Now - monthReality_Last) / monthReality_Last;

                                // 当月 
                                InsertMonthData(lastItem, monthReality_Last == 0 ? "/" : (Math.Round(current_year_increase_percentage * 100, 2)).ToString() + "%", i);
                            }

                            // YTD and Total compare the summed years, so a month whose last-year
                            // value is 0 still adds its current actual to the comparison.
                            var current_year_increase_percentage_ytd = last_total2 == 0 ? 0 : (ytd - last_total2) / last_total2;
                            var current_year_increase_percentage_total = last_total == 0 ? 0 : (total - last_total) / last_total;

                            lastItem.YTD = last_total2 == 0 ? "/" : (Math.Round(current_year_increase_percentage_ytd * 100, 2)).ToString() + "%";
                            lastItem.Total = last_total == 0 ? "/" : (Math.Round(current_year_increase_percentage_total * 100, 2)).ToString() + "%";
                        }

                    }

                    // 处理 总计 的 列表数据 求和
                    foreach (var item in listData.Where(w => w.CustomerName == "总计"))
                    {
                        // PD的，这个得个年份数据，可以换算固定的月份
                        if (item.Type == "PD")
                        {
                            // 当年年初PD客户访问总计划表
                            var thisYearPDList = listData.Where(w => !string.IsNullOrWhiteSpace(w.SN) && w.Type == "PD").ToList();
                            // 合计行
                            var thisYearPD = listData.FirstOrDefault(f => f.CustomerName == "总计" && f.Type == "PD");
                            // 总计 pass: must run after the per-customer pass because it reads those
                            // rows. The loop row only picks the branch; each branch looks up its
                            // target by name and Type, which finds the same row because each type
                            // appears once among the 总计 rows.
                            decimal total = 0, ytd = 0;
                            // 循环12个月；获取PD的字段数据，改字段是动态的；分3个类别，当月、ytd、表格累计
                            for (int i = 1; i <= 12; i++)
                            {
                                // GetTotalData receives every numbered PD row on the sheet, across
                                // all groups, and month i; its result becomes the 总计 cell, adds to
                                // Total and, up to the requested month, to YTD.
                                var monthPD = GetTotalData(thisYearPDList, i);
                                // 表格累计
                                total += monthPD;
                                if (i <= Convert.ToDecimal(month))
                                {
                                    // ytd
                                    ytd += monthPD;
                                }
                                // 当月
                                InsertMonthData(thisYearPD, monthPD.ToString(), i);
                            }
                            thisYearPD.YTD = ytd.ToString();
                            thisYearPD.Total = total.ToString();
                        }

                        if (item.Type == "实际")
                        {
                            // 当年年初PD客户访问总计划表
                            var thisYearPDList = listData.Where(w => !string.IsNullOrWhiteSpace(w.SN) && w.Type == "实际").ToList();
                            // 合计行
                            var thisYearPD = listData.FirstOrDefault(f => f.CustomerName == "总计" && f.Type == "实际");
                            decimal total = 0, ytd = 0;
                            // 循环12个月；获取PD的字段数据，改字段是动态的；分3个类别，当月、ytd、表格累计
                            for (int i = 1; i <= 12; i++)
                            {
                                // Unlike the per-customer 实际 row, this loop covers all 12 months,
                                // so here YTD and Total can differ.
                                var monthPD = GetTotalData(thisYearPDList, i);
                                // 表格累计
                                total += monthPD;
                                if (i <= Convert.ToDecimal(month))
                                {
                                    // ytd
                                    ytd += monthPD;
                                }
                                // 当月
                                InsertMonthData(thisYearPD, monthPD.ToString(), i);
                            }
                            thisYearPD.YTD = ytd.ToString();
                            thisYearPD.Total = total.ToString();
                        }

                        if (item.Type == "去年")
                        {
                            // 当年年初PD客户访问总计划表
                            var thisYearPDList = listData.Where(w => !string.IsNullOrWhiteSpace(w.SN) && w.Type == "去年").ToList();
                            // 合计行
                            var thisYearPD = listData.FirstOrDefault(f => f.CustomerName == "总计" && f.Type == "去年");
                            decimal total = 0, ytd = 0;
                            // 循环12个月；获取PD的字段数据，改字段是动态的；分3个类别，当月、ytd、表格累计
                            for (int i = 1; i <= 12; i++)
                            {
                                // 去年 totals mirror 实际, reading the numbered 去年 rows.
                                var monthPD = GetTotalData(thisYearPDList, i);
                                // 表格累计
                                total += monthPD;
                                if (i <= Convert.ToDecimal(month))
                                {
                                    // ytd
                                    ytd += monthPD;
                                }
                                // 当月
                                InsertMonthData(thisYearPD, monthPD.ToString(), i);
                            }
                            thisYearPD.YTD = ytd.ToString();
                            thisYearPD.Total = total.ToString();
                        }

                        // 实际/客户PD，FU_YearStartPD中的PD月份的数据，当月/当月总计PD，赋值到完成率中（大于100%则为灰色阴影，小于等于70则为红色阴影）
                        if (item.Type == "完成率")
                        {
                            // 客户的PD列表数据
                            var thisYearPDList = listData.Where(w => !string.IsNullOrWhiteSpace(w.SN) && w.Type == "PD").ToList();
                            // 客户的实际列表数据
                            var thisYearPDList2 = listData.Where(w => !string.IsNullOrWhiteSpace(w.SN) && w.Type == "实际").ToList();
                            // 合计行的完成率
                            var finishRate = listData.FirstOrDefault(f => f.CustomerName == "总计" && f.Type == "完成率");
                            // The 总计 rate comes from the month sums of PD and 实际 rows rather than
                            // from the customers' rate cells, so larger customers weigh more; e.g.
                            // plans 100 and 10 with actuals 50 and 10 give 60 over 110, that is
                            // 54.55%, not the average of 50% and 100%.
                            decimal total = 0, total2 = 0, ytd = 0, ytd2 = 0;
                            // 循环12个月；获取PD的字段数据，改字段是动态的；分3个类别，当月、ytd、表格累计
                            for (int i = 1; i <= 12; i++)
                            {
                                var monthPD = GetTotalData(thisYearPDList, i);
                                // 表格累计
                                total += monthPD;
                                if (i <= Convert.ToDecimal(month))
                                {
                                    // ytd
                                    total2 += monthPD;
                                }
                                // total and total2 hold plan sums, ytd and ytd2 actual sums; over
                                // 12 months Total covers the whole year while YTD stops at the
                                // requested month.
                                var monthReality = GetTotalData(thisYearPDList2, i);
                                // 表格累计
                                ytd += monthReality;
                                if (i <= Convert.ToDecimal(month))
                                {
                                    // ytd
                                    ytd2 += monthReality;
                                }
                                // 当月
                                InsertMonthData(finishRate, monthPD == 0 ? "/" : (Math.Round(monthReality / monthPD * 100, 2)).ToString() + "%", i);
                            }
                            finishRate.YTD = total2 == 0 ? "/" : (Math.Round(ytd2 / total2 * 100, 2)).ToString() + "%";
                            finishRate.Total = total == 0 ? "/" : (Math.Round(ytd / total * 100, 2)).ToString() + "%";
                        }

                        // 实际/客户PD，FU_YearStartPD中的PD月份的数据，当月/当月总计PD，赋值到完成率中（大于100%则为灰色阴影，小于等于70则为红色阴影）
                        if (item.Type == "增长率")
                        {
                            // 客户的去年列表数据
                            var thisYearPDList = listData.Where(w => !string.IsNullOrWhiteSpace(w.SN) && w.Type == "去年").ToList();
                            // 客户的实际列表数据
                            var thisYearPDList2 = listData.Where(w => !string.IsNullOrWhiteSpace(w.SN) && w.Type == "实际").ToList();
                            // 合计行的增长率
                            var finishRate = listData.FirstOrDefault(f => f.CustomerName == "总计" && f.Type == "增长率");
                            // Growth for 总计 uses the summed 去年 rows as base (monthPD holds last
                            // year's value here) and the summed 实际 rows as the current figure; a
                            // month with a zero base shows "/".
                            decimal total = 0, total2 = 0, ytd = 0, ytd2 = 0;
                            // 循环12个月；获取PD的字段数据，改字段是动态的；分3个类别，当月、ytd、表格累计
                            for (int i = 1; i <= 12; i++)
                            {
                                var monthPD = GetTotalData(thisYearPDList, i);
                                // 表格累计
                                total += monthPD;
                                if (i <= Convert.ToDecimal(month))
                                {
                                    // ytd
                                    total2 += monthPD;
                                }
                                var monthReality = GetTotalData(thisYearPDList2, i);
                                // 表格累计
                                ytd += monthReality;
                                if (i <= Convert.ToDecimal(month))
                                {
                                    // ytd
                                    ytd2 += monthReality;
                                }
                                // 当月
                                var current_year_increase_percentage = monthPD == 0 ? 0 : (monthReality - monthPD) / monthPD;
                                InsertMonthData(finishRate, monthPD == 0 ? "/" : (Math.Round(current_year_increase_percentage * 100, 2)).ToString() + "%", i);
                            }
                            // YTD compares sums up to the requested month, e.g. last year 200 and
                            // this year 230 give (230-200)/200 = 15%.
                            var current_year_increase_percentage_ytd = total2 == 0 ? 0 : (ytd2 - total2) / total2;
                            finishRate.YTD = total2 == 0 ? "/" : (Math.Round(current_year_increase_percentage_ytd * 100, 2)).ToString() + "%";

                            // Total uses the 12-month sums, so it differs from YTD whenever later
                            // months have values.
                            var current_year_increase_percentage_total = total == 0 ? 0 : (ytd - total) / total;
                            finishRate.Total = total == 0 ? "/" : (Math.Round(current_year_increase_percentage_total * 100, 2)).ToString() + "%";
                        }
                    }

                    // 处理 总计 的 列表数据 求和
                    if (loginRoleName == "HT")
                    {
                        // HT only: for each group name, the matching group list collected earlier
                        // decides which rows count. Rows are selected by idCustomer and Type
                        // rather than by SN, so the ID list, not position on the sheet, defines
                        // each subtotal.
                        var sumTypes = new List<string>() { "五金合计", "设备商合计", "其他汽保合计", "核心合计" };

                        foreach (var sumType in sumTypes)
                        {
                            // Starts empty, so a name matching none of the four ifs below would
                            // sum no rows.
                            var idSumCustList = new List<decimal>();
                            if (sumType == "五金合计") idSumCustList = custList_five.Select(s => s.Id).ToList();
                            if (sumType == "设备商合计") idSumCustList = custList_device.Select(s => s.Id).ToList();
                            if (sumType == "其他汽保合计") idSumCustList = custList_other.Select(s => s.Id).ToList();
                            if (sumType == "核心合计") idSumCustList = custList_core.Select(s => s.Id).ToList();

                            // The three row sets are collected once per group and shared by all
                            // five subtotal branches; 完成率 and 增长率 subtotals are derived from these
                            // sums, not from the customers' own rate cells.
                            var thisYearPD = listData.Where(w => idSumCustList.Contains(w.idCustomer) && w.Type == "PD").ToList();
                            var thisYear_实际 = listData.Where(w => idSumCustList.Contains(w.idCustomer) && w.Type == "实际").ToList();
                            var thisYear_去年 = listData.Where(w => idSumCustList.Contains(w.idCustomer) && w.Type == "去年").ToList();

                            // Visits the five subtotal rows of this group; each branch finds its
                            // target row again by group name and Type.
                            foreach (var item in listData.Where(w => w.CustomerName == sumType))
                            {
                                if (item.Type == "PD")
                                {
                                    var thisYearPDItem = listData.FirstOrDefault(f => f.CustomerName == sumType && f.Type == "PD");
                                    decimal total = 0, ytd = 0;
                                    // 循环12个月；获取PD的字段数据，改字段是动态的；分3个类别，当月、ytd、表格累计
                                    for (int i = 1; i <= 12; i++)
                                    {
                                        // Same month summing, YTD and Total as the 总计 PD row,
                                        // limited to this group's customers.
                                        var monthPD = GetTotalData(thisYearPD, i);
                                        // 表格累计
                                        total += monthPD;
                                        if (i <= Convert.ToDecimal(month))
                                        {
                                            // ytd
                                            ytd += monthPD;
                                        }
                                        // 当月
                                        InsertMonthData(thisYearPDItem, monthPD.ToString(), i);
                                    }
                                    thisYearPDItem.YTD = ytd.ToString();
                                    thisYearPDItem.Total = total.ToString();
                                }

                                if (item.Type == "实际")
                                {

                                    var thisYearPDItem = listData.FirstOrDefault(f => f.CustomerName == sumType && f.Type == "实际");
                                    decimal total = 0, ytd = 0;
                                    // 循环12个月；获取PD的字段数据，改字段是动态的；分3个类别，当月、ytd、表格累计
                                    for (int i = 1; i <= 12; i++)
                                    {
                                        // Sums the group's 实际 rows; unlike the per-customer 实际
                                        // row, all 12 months are written.
                                        var monthPD = GetTotalData(thisYear_实际, i);
                                        // 表格累计
                                        total += monthPD;
                                        if (i <= Convert.ToDecimal(month))
                                        {
                                            // ytd
                                            ytd += monthPD;
                                        }
                                        // 当月
                                        InsertMonthData(thisYearPDItem, monthPD.ToString(), i);
                                    }
                                    thisYearPDItem.YTD = ytd.ToString();
                                    thisYearPDItem.Total = total.ToString();
                                }

                                if (item.Type == "去年")
                                {

                                    var thisYearPDItem = listData.FirstOrDefault(f => f.CustomerName == sumType && f.Type == "去年");
                                    decimal total = 0, ytd = 0;
                                    // 循环12个月；获取PD的字段数据，改字段是动态的；分3个类别，当月、ytd、表格累计
                                    for (int i = 1; i <= 12; i++)
                                    {
                                        // Sums the group's 去年 rows the same way.
                                        var monthPD = GetTotalData(thisYear_去年, i);
                                        // 表格累计
                                        total += monthPD;
                                        if (i <= Convert.ToDecimal(month))
                                        {
                                            // ytd
                                            ytd += monthPD;
                                        }
                                        // 当月
                                        InsertMonthData(thisYearPDItem, monthPD.ToString(), i);
                                    }
                                    thisYearPDItem.YTD = ytd.ToString();
                                    thisYearPDItem.Total = total.ToString();
                                }

                                // 实际/客户PD，FU_YearStartPD中的PD月份的数据，当月/当月总计PD，赋值到完成率中（大于100%则为灰色阴影，小于等于70则为红色阴影）
                                if (item.Type == "完成率")
                                {
                                    // 合计行的完成率
                                    var finishRate = listData.FirstOrDefault(f => f.CustomerName == sumType && f.Type == "完成率");
                                    // Group rate: summed 实际 over summed PD for this group's
                                    // customers, with the same "/" rule as the 总计 rate; e.g. group
                                    // plan 200 and actual 180 in a month give 90%.
                                    decimal total = 0, total2 = 0, ytd = 0, ytd2 = 0;

                                    // 循环12个月；获取PD的字段数据，改字段是动态的；分3个类别，当月、ytd、表格累计
                                    for (int i = 1; i <= 12; i++)
                                    {
                                        var monthPD = GetTotalData(thisYearPD, i);
                                        // 表格累计
                                        total += monthPD;
                                        if (i <= Convert.ToDecimal(month))
                                        {
                                            // ytd
                                            total2 += monthPD;
                                        }
                                        var monthReality = GetTotalData(thisYear_实际, i);
                                        // 表格累计
                                        ytd += monthReality;
                                        if (i <= Convert.ToDecimal(month))
                                        {
                                            // ytd
                                            ytd2 += monthReality;
                                        }
                                        // 当月
                                        InsertMonthData(finishRate, monthPD == 0 ? "/" : (Math.Round(monthReality / monthPD * 100, 2)).ToString() + "%", i);
                                    }
                                    finishRate.YTD = total2 == 0 ? "/" : (Math.Round(ytd2 / total2 * 100, 2)).ToString() + "%";
                                    finishRate.Total = total == 0 ? "/" : (Math.Round(ytd / total * 100, 2)).ToString() + "%";
                                }

                                // 实际/客户PD，FU_YearStartPD中的PD月份的数据，当月/当月总计PD，赋值到完成率中（大于100%则为灰色阴影，小于等于70则为红色阴影）
                                if (item.Type == "增长率")
                                {
                                    // 合计行的增长率
                                    var finishRate = listData.FirstOrDefault(f => f.CustomerName == sumType && f.Type == "增长率");
                                    // Group growth: summed 实际 against summed 去年 for the group,
                                    // e.g. last year 50 and this year 40 give -20%.
                                    decimal total = 0, total2 = 0, ytd = 0, ytd2 = 0;
                                    // 循环12个月；获取PD的字段数据，改字段是动态的；分3个类别，当月、ytd、表格累计
                                    for (int i = 1; i <= 12; i++)
                                    {
                                        var monthPD = GetTotalData(thisYear_去年, i);
                                        // 表格累计
                                        total += monthPD;
                                        if (i <= Convert.ToDecimal(month))
                                        {
                                            // ytd
                                            total2 += monthPD;
                                        }
                                        var monthReality = GetTotalData(thisYear_实际, i);
                                        // 表格累计
                                        ytd += monthReality;
                                        if (i <= Convert.ToDecimal(month))
                                        {
                                            // ytd
                                            ytd2 += monthReality;
                                        }
                                        // 当月
                                        var current_year_increase_percentage = monthPD == 0 ? 0 : (monthReality - monthPD) / monthPD;
                                        InsertMonthData(finishRate, monthPD == 0 ? "/" : (Math.Round(current_year_increase_percentage * 100, 2)).ToString() + "%", i);
                                    }
                                    var current_year_increase_percentage_ytd = total2 == 0 ? 0 : (ytd2 - total2) / total2;
                                    finishRate.YTD = total2 == 0 ? "/" : (Math.Round(current_year_increase_percentage_ytd * 100, 2)).ToString() + "%";

                                    // Total compares 12-month sums, while YTD above stops at the
                                    // requested month.
                                    var current_year_increase_percentage_total = total == 0 ? 0 : (ytd - total) / total;
                                    finishRate.Total = total == 0 ? "/" : (Math.Round(current_year_increase_percentage_total * 100, 2)).ToString() + "%";
                                }
                            }

                        }
                    }

                    // 处理Excel对象
                    var sheet = new Template_Models.Template_FollowUpForm_fen.Sheet1();
                    // The sheet gets the query year and month as passed in, the role name as the
                    // unit label, and the finished row list, including rows whose SN is empty.
                    sheet.Year = year;
                    sheet.Month = month;
                    sheet.BuName = loginRoleName;
                    sheet.ListData = listData;
                    
                    // Adds this distributor's sheet to the template workbook, passing the company
                    // name with 0 and false; sheets accumulate in exportExcelAbs until the loop
                    // ends.
                    exportExcelAbs.AddSheet<Template_Models.Template_FollowUpForm_fen.Sheet1>(
                            sheet,
                            cust.CompanyName, 0, false);
                }
                // The workbook is produced once, after all distributors, so a failure on any sheet
                // aborts the whole download.
                var stream = exportExcelAbs.ExportExcel();
                // Returned as a generic binary download named with the yyyy-MM key, e.g.
                // 分销商跟进表_2024-03.xlsx.
                return File(stream, "application/octet-stream", "分销商跟进表_" + yearMonth + ".xlsx");
            }
            catch (Exception ex)
            {
                // Only the message is logged, under this export's category; the caller gets
                // ResultData.Fail with the same message instead of a file, which is why the method
                // returns object.
                LogHelper.WriteLog(ex.Message, "分销商跟进表导出报错_");
                return ResultData.Fail(ex.Message);
            }
        }
    }
}
