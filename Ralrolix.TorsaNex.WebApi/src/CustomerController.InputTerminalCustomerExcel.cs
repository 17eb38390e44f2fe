/*
 * Imports an uploaded Excel sheet of terminal customers and inserts them as CUS_Customer records
 * in one batch. The upload is saved under ImportData, read back into memory, and the first
 * worksheet's rows become InputTerminalCustomerModel objects. These are checked against lookup
 * tables loaded once through the SqlSugar context. Any invalid row, any company already stored for
 * its division, or any company name or code repeated in the sheet stops the import with a
 * ResultData.Fail message before anything is written. Otherwise each row's names are turned into
 * ids, addresses are geocoded, and all rows are inserted together; exceptions are logged and
 * returned as failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos.CustomerDto;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Syncfusion.XlsIO;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using SqlSugar;
using HH.Dingtalk.Core;
using HH.Project.Utils;
using HH.Project.Utils.Log;
using HH.Project.Data;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// 世达Crm客户相关接口
    /// </summary>
    public partial class CustomerController : ControllerBase
    {
        #region 终端客户导入

        /// <summary>
        /// 世达DMS 批量导入终端客户Excel
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("InputTerminalCustomerExcel")]
        public object InputTerminalCustomerExcel(IFormFile file)
        {
            // Every exception below reaches the catch at the end, so failed conversions, file
            // errors and database errors all come back as ResultData.Fail carrying the exception
            // message.
            try
            {
                // A zero-length upload skips the whole import and gets the "choose a file" failure
                // at the end. A null file makes this property access throw NullReferenceException,
                // which the catch reports.
                if (file.Length > 0)
                {
                    // Only the client's extension is kept; the stored name is a fresh GUID, so two
                    // uploads with the same file name do not overwrite each other's temporary
                    // copy.
                    var ext = Path.GetExtension(file.FileName);
                    var fileName = $"{Guid.NewGuid().ToString()}{ext}";
                    // The folder is built by plain string concatenation onto the application base
                    // directory, not with Path.Combine.
                    var fileimporturl = "/ImportData";
                    // The folder is created on first use if it does not already exist.
                    var savePath = $"{AppDomain.CurrentDomain.BaseDirectory}{fileimporturl}";
                    if (!Directory.Exists(savePath))
                        Directory.CreateDirectory(savePath);
                    // The upload is written to disk first and then read back in full.
                    var filePath = $"{savePath}/{fileName}";
                    // The using block closes the write stream before the file is reopened for
                    // reading below.
                    using (var stream = new FileStream(filePath, FileMode.Create))
                    {
                        file.CopyTo(stream);
                    }
                    // FileShare.Read lets other readers open the file while this handle is held.
                    // The handle is closed right after the read, before the file is deleted
                    // further down.
                    FileStream filestream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    // The buffer is sized to the file's full length, so the whole workbook is held
                    // in memory.
                    byte[] bytes = new byte[filestream.Length];
                    filestream.Read(bytes, 0, bytes.Length);
                    // Once the file handle is closed, only the MemoryStream built from the bytes
                    // is used. This lets the file be deleted before the workbook is processed.
                    filestream.Close();
                    // XlsIO opens the workbook from this in-memory copy.
                    Stream myStream = new MemoryStream(bytes);
                    //注册编码提供程序
                    Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                    //引用Syncfusion.XlsIO内的ExcelEngine方法
                    var excelEngine = new ExcelEngine();
                    // The ExcelEngine and workbook are not disposed here; they stay alive until
                    // the method returns.
                    IApplication application = excelEngine.Excel;
                    // Workbooks.Open reads the stream's content to decide the file format.
                    IWorkbook workbook = application.Workbooks.Open(myStream);
                    // Only the first worksheet is read; other sheets in the workbook are ignored.
                    IWorksheet worksheet = workbook.Worksheets[0];
                    // Holds one model per data row that has a non-blank serial number. This list
                    // is used both for validation and for building the inserted records.
                    List<InputTerminalCustomerModel> lstTerminalCustomer = new List<InputTerminalCustomerModel>();

                    //从第2行开始
                    for (int row = 2; row <= worksheet.Rows.Length; row++)
                    {
                        // Columns are read by fixed position 1 to 33, so the template's column
                        // order is the contract. Inserting or moving a column shifts every later
                        // field. DisplayText gives the cell as formatted in the sheet, and every
                        // value is trimmed, so a whitespace-only cell becomes an empty string.
                        var exmInput = new InputTerminalCustomerModel
                        {
                            SN = worksheet[row, 1].DisplayText.Trim(),//序号
                            custCode = worksheet[row, 2].DisplayText.Trim(),//公司编码
                            companyName = worksheet[row, 3].DisplayText.Trim(),//公司名称
                            sales = worksheet[row, 4].DisplayText.Trim(),//销售代表
                            salesUserId = worksheet[row, 5].DisplayText.Trim(),//销售代表UserID
                            BUName = worksheet[row, 6].DisplayText.Trim(),//事业部
                            area = worksheet[row, 7].DisplayText.Trim(),//地区/组织
                            companyPhone = worksheet[row, 8].DisplayText.Trim(),//公司电话
                            province = worksheet[row, 9].DisplayText.Trim(),//省/区
                            city = worksheet[row, 10].DisplayText.Trim(),//市
                            address = worksheet[row, 11].DisplayText.Trim(),//地址
                            zipCode = worksheet[row, 12].DisplayText.Trim(),//邮编
                            companyNature = worksheet[row, 13].DisplayText.Trim(),//公司性质
                            scale = worksheet[row, 14].DisplayText.Trim(),//规模亿元
                            industry = worksheet[row, 15].DisplayText.Trim(),//行业
                            yearProcurement = worksheet[row, 16].DisplayText.Trim(),//年采购量
                            cP_Terminal = worksheet[row, 17].DisplayText.Trim(),//竞品终端
                            goodsType = worksheet[row, 18].DisplayText.Trim(),//商品种类
                            goodsAmount = worksheet[row, 19].DisplayText.Trim(),//产品金额
                            terminalLevel = worksheet[row, 20].DisplayText.Trim(),//终端级别
                            productDemand = worksheet[row, 21].DisplayText.Trim(),//产品需求
                            operatingBrand = worksheet[row, 22].DisplayText.Trim(),//经营品牌
                            sourceInfo = worksheet[row, 23].DisplayText.Trim(),//信息来源
                            type = worksheet[row, 24].DisplayText.Trim(),//分类
                            memo = worksheet[row, 25].DisplayText.Trim(),//备注
                            custType = worksheet[row, 26].DisplayText.Trim(),//客户类型
                            funnelState = worksheet[row, 27].DisplayText.Trim(),//漏斗状态
                            visitStage = worksheet[row, 28].DisplayText.Trim(),//拜访阶段
                            CustomerSize = worksheet[row, 29].DisplayText.Trim(),//客户规模
                            BiddingMonth = worksheet[row, 30].DisplayText.Trim(),//招标月份
                            BiddingForm = worksheet[row, 31].DisplayText.Trim(),//招标形式
                            PlatForm = worksheet[row, 32].DisplayText.Trim(),//平台
                            Supplier = worksheet[row, 33].DisplayText.Trim()//供应商
                        };
                        // A blank serial number marks a row to skip, such as an empty line inside
                        // or at the end of the used range. No other column is checked on such
                        // rows.
                        if (exmInput.SN.Trim() == "")
                        {
                            continue;
                        }
                        // Every row added here has a non-blank SN. That makes the SN clauses in
                        // the checks below always true.
                        lstTerminalCustomer.Add(exmInput);
                    }
                    //删除文件
                    System.IO.File.Delete(filePath);

                    // The same shared context serves the lookup loads, the per-row queries and the
                    // final insert.
                    var sqlContext = AllCore.sqlContext;

                    // Whole lookup tables are loaded once so most per-row checks run in memory.
                    // BA_SysEnType holds several lookup kinds, told apart by Describe and
                    // ParentId.
                    var lstBA_SysType = sqlContext.Queryable<BA_SysEnType>().ToList();
                    var lstDV_VisitStage = sqlContext.Queryable<DV_VisitStage>().ToList();
                    var lstBA_SysArea = sqlContext.Queryable<BA_SysArea>().ToList();
                    var lstOR_Person = sqlContext.Queryable<OR_Person>().ToList();
                    var lstSFA_CompetingGoods = sqlContext.Queryable<SFA_CompetingGoods>().ToList();
                    var lstSFA_Industry = sqlContext.Queryable<SFA_Industry>().ToList();
                    var lstAC_SysRoles = sqlContext.Queryable<AC_SysRoles>().ToList();
                    var lstOR_Department = sqlContext.Queryable<OR_Department>().ToList();

                    // Yields 0 when no matching type exists, because FirstOrDefault over decimals
                    // defaults to 0.
                    var fenTypeId = lstBA_SysType.Where(w => w.Describe == "客户类型" && w.Name == "分销/直供").Select(s => s.Id).FirstOrDefault();
                    // These three lists collect problems across all rows instead of stopping at
                    // the first. They hold: companies already in the database, company names
                    // repeated in the sheet (kept as company/division pairs), and company codes
                    // repeated in the sheet.
                    var lstRepeatCustomer = new List<RepeatCustomerModel>();
                    var lstCustomer = new List<string>();
                    var lstRepeatBuCustomer = new List<string>();
                    //客户性质父级
                    decimal idParentNature = lstBA_SysType.Where(w => w.Describe == "公司性质" && w.Name == "公司性质").Select(s => s.Id).FirstOrDefault();
                    //终端级别父级
                    decimal idParentZhongLevel = lstBA_SysType.Where(w => w.Describe == "终端级别" && w.Name == "终端级别").Select(s => s.Id).FirstOrDefault();
                    //信息来源父级
                    decimal idParentSourceInfo = lstBA_SysType.Where(w => w.Describe == "信息来源" && w.Name == "信息来源").Select(s => s.Id).FirstOrDefault();
                    //分类
                    decimal typeIds = lstBA_SysType.Where(w => w.Describe == "客户类型" && w.Name == "终端").Select(s => s.Id).FirstOrDefault();
                    //地区/组织父级
                    decimal idParentAreaHT = lstBA_SysType.Where(w => w.Describe == "地区/组织HT" && w.Name == "地区/组织HT").Select(s => s.Id).FirstOrDefault();
                    // Each business division has its own area parent. The area check and the area
                    // id lookup below choose among these five by the row's BUName.
                    decimal idParentAreaPPE = lstBA_SysType.Where(w => w.Describe == "地区/组织PPE" && w.Name == "地区/组织PPE").Select(s => s.Id).FirstOrDefault();
                    decimal idParentAreaAE = lstBA_SysType.Where(w => w.Describe == "地区/组织AE" && w.Name == "地区/组织AE").Select(s => s.Id).FirstOrDefault();
                    decimal idParentAreaC = lstBA_SysType.Where(w => w.Describe == "地区/组织Cleco" && w.Name == "地区/组织Cleco").Select(s => s.Id).FirstOrDefault();
                    decimal idParentAreaW = lstBA_SysType.Where(w => w.Describe == "地区/组织Weller" && w.Name == "地区/组织Weller").Select(s => s.Id).FirstOrDefault();

                    //检查导入的终端客户列表是否有错误
                    foreach (var item in lstTerminalCustomer)
                    {
                        // Rows are checked in sheet order and each check returns at once. The
                        // first bad field of the first bad row is the only error reported, and
                        // nothing has been inserted at that point.
                        if (string.IsNullOrWhiteSpace(item.custCode) && !string.IsNullOrWhiteSpace(item.SN))
                        {
                            return ResultData.Fail("公司编号不可为空！");
                        }
                        if (string.IsNullOrWhiteSpace(item.companyName) && !string.IsNullOrWhiteSpace(item.SN))
                        {
                            return ResultData.Fail("公司名称不可为空！");
                        }
                        if (string.IsNullOrWhiteSpace(item.sales) && !string.IsNullOrWhiteSpace(item.SN))
                        {
                            return ResultData.Fail("销售代表不可为空！");
                        }
                        if (string.IsNullOrWhiteSpace(item.BUName) && !string.IsNullOrWhiteSpace(item.SN))
                        {
                            return ResultData.Fail("事业部不可为空！");
                        }
                        // The sales UserID is parsed to an integer inside the filter. A blank or
                        // non-numeric value makes Convert.ToInt64 throw FormatException when the
                        // person list is non-empty, and the catch reports it.
                        int countSalesRepresentativer = lstOR_Person.Where(w => w.Id == Convert.ToInt64(item.salesUserId)).Count();
                        if (countSalesRepresentativer == 0)
                        {
                            return ResultData.Fail($"销售代表UserID：{item.salesUserId}，系统无法识别！");
                        }
                        // BUName cannot be blank here because of the check above, so this branch
                        // always runs.
                        if (!string.IsNullOrWhiteSpace(item.BUName))
                        {
                            // The business division must equal some role's BuName.
                            int countBUName = lstAC_SysRoles.Where(w => w.BuName == item.BUName).Count();
                            if (countBUName == 0)
                            {
                                return ResultData.Fail($"事业部：{item.BUName}，系统不存在！");
                            }
                        }
                        // The area is checked only for the five listed divisions. For any other
                        // BUName a filled-in area passes unchecked.
                        if (!string.IsNullOrWhiteSpace(item.area))
                        {
                            // For example, BUName "HT" with area "华东" passes only if some type
                            // under the HT area parent is named "华东".
                            if (item.BUName == "HT")
                            {
                                int countAreaHT = lstBA_SysType.Where(w => w.ParentId == idParentAreaHT && w.Name == item.area).Count();
                                if (countAreaHT == 0)
                                {
                                    return ResultData.Fail($"事业部{item.BUName}，不存在地区/组织：{item.area}");
                                }
                            }
                            if (item.BUName == "PPE")
                            {
                                int countAreaPPE = lstBA_SysType.Where(w => w.ParentId == idParentAreaPPE && w.Name == item.area).Count();
                                if (countAreaPPE == 0)
                                {
                                    return ResultData.Fail($"事业部{item.BUName}，不存在地区/组织：{item.area}");
                                }
                            }
                            if (item.BUName == "AE")
                            {
                                int countAreaAE = lstBA_SysType.Where(w => w.ParentId == idParentAreaAE && w.Name == item.area).Count();
                                if (countAreaAE == 0)
                                {
                                    return ResultData.Fail($"事业部{item.BUName}，不存在地区/组织：{item.area}");
                                }
                            }
                            if (item.BUName == "Cleco")
                            {
                                int countAreaC = lstBA_SysType.Where(w => w.ParentId == idParentAreaC && w.Name == item.area).Count();
                                if (countAreaC == 0)
                                {
                                    return ResultData.Fail($"事业部{item.BUName}，不存在地区/组织：{item.area}");
                                }
                            }
                            if (item.BUName == "Weller")
                            {
                                int countAreaW = lstBA_SysType.Where(w => w.ParentId == idParentAreaW && w.Name == item.area).Count();
                                if (countAreaW == 0)
                                {
                                    return ResultData.Fail($"事业部{item.BUName}，不存在地区/组织：{item.area}");
                                }
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(item.companyNature))
                        {
                            // The nature must be a child of the company nature parent, matched by
                            // exact name.
                            int countNature = lstBA_SysType.Where(w => w.ParentId == idParentNature && w.Name == item.companyNature).Count();
                            if (countNature == 0)
                            {
                                return ResultData.Fail($"公司性质：{item.companyNature}，系统不存在！");
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(item.province))
                        {
                            // The province is matched by name against every BA_SysArea record, at
                            // any level.
                            var countProvince = lstBA_SysArea.Where(w => w.Name == item.province).Count();
                            if (countProvince == 0)
                            {
                                return ResultData.Fail($"省份：{item.province}，填写错误或填写不规范！");
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(item.city))
                        {
                            // The city is also matched by name alone, without checking that it
                            // lies in the given province.
                            var countCity = lstBA_SysArea.Where(w => w.Name == item.city).Count();
                            if (countCity == 0)
                            {
                                return ResultData.Fail($"城市：{item.city}，填写错误或填写不规范！");
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(item.scale))
                        {
                            // TryParse uses the current culture, and the parsed value is
                            // discarded. The record builder later converts the same text again
                            // with Convert.ToDecimal.
                            decimal tryData = 0;
                            if (!decimal.TryParse(item.scale, out tryData))
                            {
                                return ResultData.Fail($"规模值：{item.scale}，填写错误！");
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(item.industry))
                        {
                            // The industry is matched by name across all SFA_Industry rows. BUName
                            // appears only in the error message.
                            var countIndustry = lstSFA_Industry.Where(w => w.Name == item.industry).Count();
                            if (countIndustry == 0)
                            {
                                return ResultData.Fail($"事业部：{item.BUName}，不存在行业：{item.industry}");
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(item.yearProcurement))
                        {
                            decimal tryData = 0;
                            if (!decimal.TryParse(item.yearProcurement, out tryData))
                            {
                                return ResultData.Fail($"年采购量：{item.yearProcurement}，填写错误！");
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(item.cP_Terminal))
                        {
                            // ASCII commas are first turned into full-width ones, so both
                            // separators work. For example, "A,B，C" splits into "A", "B" and "C".
                            // The pieces are not trimmed, so a space after a comma stays part of
                            // the brand name.
                            string[] CP_Terminal = item.cP_Terminal.Replace(",", "，").Split('，');
                            foreach (var goods in CP_Terminal)
                            {
                                // Each brand must exist by exact BrandName. One unknown brand
                                // rejects the whole import.
                                int countBrand = lstSFA_CompetingGoods.Where(w => w.BrandName == goods).Count();
                                if (countBrand == 0)
                                {
                                    return ResultData.Fail($"竞品：{goods}，系统不存在！");
                                }
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(item.goodsType))
                        {
                            string[] goodsType = item.goodsType.Replace(",", "，").Split('，');
                            foreach (var goods in goodsType)
                            {
                                // Goods types are checked against the same Describe category that
                                // product demand uses below.
                                int countGoodsType = lstBA_SysType.Where(w => w.Name == goods && w.Describe == "竞品类型").Count();
                                if (countGoodsType == 0)
                                {
                                    return ResultData.Fail($"竞品类型：{goods}，系统不存在！");
                                }
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(item.productDemand))
                        {
                            string[] goodsType = item.productDemand.Replace(",", "，").Split('，');
                            foreach (var goods in goodsType)
                            {
                                // Product demand values are split the same way and must also be
                                // names of competing-goods types.
                                int countGoodsType = lstBA_SysType.Where(w => w.Name == goods && w.Describe == "竞品类型").Count();
                                if (countGoodsType == 0)
                                {
                                    return ResultData.Fail($"产品需求：{goods}，系统不存在！");
                                }
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(item.goodsAmount))
                        {
                            decimal tryData = 0;
                            // Validated the same way as scale and yearly purchase volume, and
                            // converted again when the record is built.
                            if (!decimal.TryParse(item.goodsAmount, out tryData))
                            {
                                return ResultData.Fail($"竞品金额：{item.goodsAmount}，填写错误！");
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(item.terminalLevel))
                        {
                            // The terminal level must be a child of the terminal level parent.
                            int countBA_SysType = lstBA_SysType.Where(w => w.ParentId == idParentZhongLevel && w.Name == item.terminalLevel).Count();
                            if (countBA_SysType == 0)
                            {
                                return ResultData.Fail($"终端级别：{item.terminalLevel}，系统不存在！");
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(item.sourceInfo))
                        {
                            // The information source must be a child of the information source
                            // parent.
                            int countBA_SysType = lstBA_SysType.Where(w => w.ParentId == idParentSourceInfo && w.Name == item.sourceInfo).Count();
                            if (countBA_SysType == 0)
                            {
                                return ResultData.Fail($"信息来源：{item.sourceInfo}，系统不存在！");
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(item.type))
                        {
                            // This is a database round trip per row that matches the role by
                            // BuName, as the business division check above does. The matched
                            // role's BuName prefixes the Describe filter, giving a value such as
                            // "HT--终端类型".
                            string yuanBU = sqlContext.Queryable<AC_SysRoles>().First(f => f.BuName == item.BUName).BuName;
                            // The category must satisfy three conditions at once: its name
                            // matches, it is a child of the terminal customer type, and its
                            // Describe is tied to the row's division.
                            int countBA_SysType = lstBA_SysType.Where(w => w.Name == item.type && w.ParentId == typeIds && w.Describe == yuanBU + "--终端类型").Count();
                            if (countBA_SysType == 0)
                            {
                                return ResultData.Fail($"分类：{item.type}，系统不存在！");
                            }
                        }
                        // Unlike most fields this one is required, because there is no blank
                        // guard. Only the exact texts 新 and 老 pass, and an empty cell fails.
                        if (item.custType != "新" && item.custType != "老")
                        {
                            return ResultData.Fail($"客户类型（新/老）只能为“新”或“老”！");
                        }
                        if (!string.IsNullOrWhiteSpace(item.funnelState))
                        {
                            // Funnel state and visit stage are both looked up in DV_VisitStage by
                            // name.
                            var countFunnelStatus = lstDV_VisitStage.Where(w => w.Name == item.funnelState).Count();
                            if (countFunnelStatus == 0)
                            {
                                return ResultData.Fail($"漏斗状态：{item.funnelState}，系统不存在！");
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(item.visitStage))
                        {
                            var countVisitStage = lstDV_VisitStage.Where(w => w.Name == item.visitStage).Count();
                            if (countVisitStage == 0)
                            {
                                return ResultData.Fail($"拜访阶段：{item.visitStage}，系统不存在！");
                            }
                        }
                        // This looks up the division by the role's OrgId, whereas the checks above
                        // and the record's BusinessDivision match roles by BuName. With no OrgId
                        // match, buId is 0.
                        decimal buId = lstAC_SysRoles.Where(s => s.OrgId == item.BUName).Select(s => s.Id).FirstOrDefault();
                        // This runs one count query per row against stored customers with the same
                        // division id and exact company name.
                        int countCompany = sqlContext.Queryable<CUS_Customer>().Where(w => w.BusinessDivision == buId && w.CompanyName == item.companyName).Count();
                        if (countCompany > 0)
                        {
                            // Each existing company name is recorded once, even if several rows
                            // name it.
                            if (lstCustomer.Count(w => w == item.companyName) == 0)
                            {
                                lstCustomer.Add(item.companyName);
                            }

                        }
                        // Repeats are counted by company name over the whole sheet, regardless of
                        // division, but are recorded as company/division pairs. For example, two
                        // rows for company X under HT and PPE each count 2, so both (X, HT) and
                        // (X, PPE) are recorded.
                        var repeatCompany = lstTerminalCustomer.Where(w => w.companyName == item.companyName).Count();
                        if (repeatCompany > 1)
                        {
                            if (lstRepeatCustomer.Where(w => w.company == item.companyName &&w.buName==item.BUName).Count() == 0)
                            {
                                lstRepeatCustomer.Add(new RepeatCustomerModel() {
                                    company=item.companyName,
                                    buName=item.BUName
                                });
                            }
                        }
                        // Any company code that appears on more than one row is recorded once.
                        var repeatBucustCode = lstTerminalCustomer.Where(w => w.custCode == item.custCode).Count();
                        if (repeatBucustCode > 1)
                        {
                            if (lstRepeatBuCustomer.Contains(item.custCode) == false)
                            {
                                lstRepeatBuCustomer.Add(item.custCode);
                            }
                        }
                    }
                    // After all rows pass the field checks, the collected problems are reported in
                    // a fixed order: existing customers first, then repeated company names, then
                    // repeated codes. Only the first non-empty group is returned.
                    if (lstCustomer.Count() != 0)
                    {
                        // Names are joined with the Chinese enumeration comma, so a message may
                        // read "X、Y".
                        string custmerstr = string.Join("、", lstCustomer);
                        return ResultData.Fail($"客户：“{custmerstr}”，已存在，请勿重复添加！");
                    }
                    List<string> lstRepeatCompanyStr = new List<string>();
                    foreach (var item in lstRepeatCustomer)
                    {
                        // Each recorded pair becomes one phrase naming the division and the
                        // company. The phrases are joined with full-width commas into a single
                        // message.
                        lstRepeatCompanyStr.Add($"{item.buName}事业部的客户{item.company}存在多个");
                    }
                    if (lstRepeatCompanyStr.Count() != 0)
                    {
                        string repeatstr = string.Join("，", lstRepeatCompanyStr);
                        return ResultData.Fail($"检测到：“{repeatstr}”，请检查后重新导入");
                    }
                    if (lstRepeatBuCustomer.Count() != 0)
                    {
                        string isRepeatBustr = string.Join("，", lstRepeatBuCustomer);
                        return ResultData.Fail($"检测到公司编号：“{isRepeatBustr}”重复存在，请检查后重新导入");
                    }
                    // The id from GetIdPerson is stamped as the creator on every record. Its name
                    // comes from the preloaded person list, so an id missing from that list leaves
                    // Creater null.
                    decimal idPerson = GetIdPerson();
                    var person = lstOR_Person.Where(w => w.Id == idPerson).Select(s => s.Name).FirstOrDefault();
                    var lstCusData = new List<CUS_Customer>();
                    // From here every row has passed validation, so the lookups below mostly find
                    // what they look for. Blank optional fields resolve to 0 or an empty string
                    // instead.
                    foreach (var item in lstTerminalCustomer)
                    {
                        //销售代表BU
                        string yuanBUName = lstAC_SysRoles.FirstOrDefault(w => w.Id == Convert.ToDecimal(item.salesUserId))?.BuName;
                        //销售代表
                        decimal salesRepresentativer = lstOR_Person.Where(w => w.Id == Convert.ToDecimal(item.salesUserId)).Select(s => s.Id).FirstOrDefault();
                        //事业部
                        decimal yuanBU = lstAC_SysRoles.Where(w => w.BuName == item.BUName).Select(s => s.Id).FirstOrDefault();
                        //客户性质
                        decimal nature = lstBA_SysType.Where(w => w.ParentId == idParentNature && w.Name == item.companyNature).Select(s => s.Id).FirstOrDefault();
                        // Addresses are geocoded one at a time for each row that has an address.
                        // Rows without an address get null, which turns into empty longitude and
                        // latitude below.
                        Distance.GetLongLatByAddressDataModel longLatByAddressDataModel = string.IsNullOrWhiteSpace(item.address) ? null : Distance.GetLongLatByAddress(item.address);
                        //分类
                        decimal typeId = lstBA_SysType.Where(w => w.Describe == "客户类型" && w.Name == "终端").Select(s => s.Id).FirstOrDefault();
                        //行业
                        decimal Industry = lstSFA_Industry.Where(w => w.Name == item.industry).Select(s => s.Id).FirstOrDefault();
                        //地区/组织
                        decimal areaId = lstBA_SysType.Where(w => w.Name == item.area && w.ParentId == (item.BUName == "HT" ? idParentAreaHT : item.BUName == "PPE" ? idParentAreaPPE : item.BUName == "AE" ? idParentAreaAE : item.BUName == "Cleco" ? idParentAreaC : idParentAreaW)).Select(s => s.Id).FirstOrDefault();
                        //省
                        decimal? province = lstBA_SysArea.Where(w => w.Name == item.province).Select(s => s.Id).FirstOrDefault();
                        //市
                        decimal? city = lstBA_SysArea.Where(w => w.Name == item.city).Select(s => s.Id).FirstOrDefault();
                        //漏斗状态
                        decimal funnelStatus = lstDV_VisitStage.Where(w => w.Name == item.funnelState)?.Select(s => s.Id).FirstOrDefault() ?? 0;
                        //拜访阶段
                        decimal visitStage = lstDV_VisitStage.Where(w => w.Name == item.visitStage)?.Select(s => s.Id).FirstOrDefault() ?? 0;
                        //终端级别
                        decimal teminalLevel = lstBA_SysType.Where(w => w.ParentId == idParentZhongLevel && w.Name == item.terminalLevel).Select(s => s.Id).FirstOrDefault();
                        //分类
                        decimal type = lstBA_SysType.Where(w => w.ParentId == typeIds && w.Name == item.type).Select(s => s.Id).FirstOrDefault();
                        //信息来源
                        decimal infomationSource = lstBA_SysType.Where(w => w.ParentId == idParentSourceInfo && w.Name == item.sourceInfo).Select(s => s.Id).FirstOrDefault();
                        // Brand names become a comma-separated id list. For example, "A，B" with
                        // ids 12 and 15 gives "12,15". Names that resolve to 0 are left out, and a
                        // blank cell leaves an empty string.
                        string competingGoodsIds = "";
                        if (!string.IsNullOrWhiteSpace(item.cP_Terminal))
                        {
                            string[] CP_Terminal = item.cP_Terminal.Replace(",", "，").Split('，');
                            List<decimal> lst = new List<decimal>();
                            foreach (var item2 in CP_Terminal)
                            {
                                decimal goodsId = lstSFA_CompetingGoods.Where(w => w.BrandName == item2).Select(s => s.Id).FirstOrDefault();
                                if (goodsId > 0)
                                {
                                    lst.Add(goodsId);
                                }
                            }
                            if (lst.Count() > 0)
                            {
                                competingGoodsIds = string.Join(",", lst);
                            }
                        }
                        // Goods types and product demand are turned into id lists the same way,
                        // both looked up among the competing-goods type records.
                        string goodsTypeIds = "";
                        if (!string.IsNullOrWhiteSpace(item.goodsType))
                        {
                            string[] goodsType = item.goodsType.Replace(",", "，").Split('，');
                            List<decimal> lst = new List<decimal>();
                            foreach (var item2 in goodsType)
                            {
                                decimal goodsTypeid = lstBA_SysType.Where(w => w.Name == item2 && w.Describe == "竞品类型")?.FirstOrDefault()?.Id ?? 0;
                                if (goodsTypeid > 0)
                                {
                                    lst.Add(goodsTypeid);
                                }
                            }
                            if (lst.Count() > 0)
                            {
                                goodsTypeIds = string.Join(",", lst);
                            }
                        }
                        string productDemand = "";
                        if (!string.IsNullOrWhiteSpace(item.productDemand))
                        {
                            string[] productDemandStr = item.productDemand.Replace(",", "，").Split('，');
                            List<decimal> lst = new List<decimal>();
                            foreach (var item2 in productDemandStr)
                            {
                                decimal goodsTypeid = lstBA_SysType.Where(w => w.Name == item2 && w.Describe == "竞品类型")?.FirstOrDefault()?.Id ?? 0;
                                if (goodsTypeid > 0)
                                {
                                    lst.Add(goodsTypeid);
                                }
                            }
                            if (lst.Count() > 0)
                            {
                                productDemand = string.Join(",", lst);
                            }
                        }
                        // Blank numeric cells are empty strings after trimming and become 0. Other
                        // numeric cells were already checked with TryParse. Terminal level and
                        // information source are stored as id text, or null when the id is 0.
                        // CustomerSize is not checked above, so a non-integer value makes
                        // Convert.ToInt64 throw and the catch reports it.
                        lstCusData.Add(new CUS_Customer()
                        {
                            IdCreater = idPerson,
                            Creater = person,
                            CreateTime = DateTime.Now,
                            Ps = false,//未删除
                            CusCode = item.custCode,
                            SalesRepresentativer = salesRepresentativer,
                            BusinessDivision = yuanBU,
                            AreaId = areaId,
                            CompanyName = item.companyName,
                            Province = province,
                            City = city,
                            Address = item.address,
                            Longtiude = longLatByAddressDataModel?.longitude ?? "",
                            Latitude = longLatByAddressDataModel?.latitude ?? "",
                            Tel = item.companyPhone,
                            PostCode = item.zipCode,
                            Nature = nature,
                            CustomerTypeId = typeId,
                            Scale = item.scale == "" ? 0 : Convert.ToDecimal(item.scale),
                            Industry = Industry,
                            AnnualPurchasingVolum = item.yearProcurement == "" ? 0 : Convert.ToDecimal(item.yearProcurement),
                            TeminalCompetingGoods = competingGoodsIds,
                            GoodsTypeId = goodsTypeIds,
                            GoodsAmount = item.goodsAmount == "" ? 0 : Convert.ToDecimal(item.goodsAmount),
                            TeminalLevel = teminalLevel == 0 ? null : teminalLevel + "",
                            ProductDemand = productDemand,
                            Brand = item.operatingBrand,
                            InfomationSource = infomationSource == 0 ? null : infomationSource + "",
                            Type = type,
                            Memo = item.memo,
                            CustomerType = item.custType == "新" ? true : false,
                            Status = true,
                            FunnelStatus = funnelStatus,
                            visitStage = visitStage,
                            ApprovalStatus = 1,
                            CustomerSize = string.IsNullOrWhiteSpace(item.CustomerSize) ? null : (long?)Convert.ToInt64(item.CustomerSize),
                            BiddingMonth = item.BiddingMonth,
                            BiddingForm = item.BiddingForm,
                            PlatForm = item.PlatForm,
                            Supplier = item.Supplier
                        });
                    }
                    // All records go in with one batch insert after every check has passed. The
                    // returned value is the affected row count.
                    int result = sqlContext.Insertable(lstCusData).ExecuteCommand();
                    // A positive count means the batch was written.
                    if (result > 0)
                    {
                        return ResultData.Success("导入成功！");
                    }
                    return ResultData.Success("导入失败！");
                }
                // Returned only when the uploaded file is empty.
                return ResultData.Fail("请选择要导入的Excel文件");
            }
            catch (Exception ex)
            {
                // The full exception, including the stack trace, goes to the log. The caller gets
                // only the message.
                LogHelper.WriteLog($"{ex.ToString()}", $"导入终端客户档案 报错");
                return ResultData.Fail($"{ex.Message}");
            }

        }

        #endregion
    }

}
