/*
 * Updates existing terminal customer records from an uploaded Excel sheet. The upload is copied to
 * a temporary file, read back into memory, and parsed row by row into import models. Reference
 * tables are then loaded once so every cell can be checked against them in memory. All rows are
 * validated before anything is written, and the first invalid value ends the request with a
 * message naming it. Only after every row passes are the records rebuilt, with blank cells keeping
 * the stored value, and saved in one update; any contact reassignment runs row by row before that
 * update.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrolix.AppBase.Filters;
using Microsoft.AspNetCore.Authorization;
using HH.Dingtalk.Core;
using Syncfusion.XlsIO;
using HH.Project.Data;
using Ralrolix.TorsaNex.Dtos.CustomerDto;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using Ralrolix.AppBase.Dtos.ResDtos;
using HH.Project.Utils;
using HH.Project.Utils.Log;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// API接口_CustomerController
    /// </summary>
    public partial class CustomerController : ControllerBase
    {
        /// <summary>
        /// Backing store for idCustType. It stays null until the property is first read and then
        /// holds the four-entry division list.
        /// </summary>
        private List<CustTypeDataModel> custTypes;
        /// <summary>
        /// 各事业部（BuName）终端分类的父级Id，每个请求只查一次
        /// </summary>
        private List<CustTypeDataModel> idCustType
        {
            get
            {
                // Once filled, later reads return the stored list. The validation pass and the
                // write pass therefore resolve classification parents from the same Ids.
                if (custTypes != null)
                    return custTypes;
                // Only the two classification roots are loaded. If either root name is missing
                // from the table, FirstOrDefault below yields 0 for its Id.
                var enTypes = AllCore.sqlContext.Queryable<BA_SysEnType>().Where(w => w.Name == "分类HT/PPE/CWA" || w.Name == "分类AUTO").ToList();
                decimal idTypeHT = enTypes.Where(w => w.Name == "分类HT/PPE/CWA").Select(s => s.Id).FirstOrDefault();
                decimal idTypeAUTO = enTypes.Where(w => w.Name == "分类AUTO").Select(s => s.Id).FirstOrDefault();
                // HT, PPE and CWA share one parent Id, and AUTO has its own. If a division's
                // BuName is not one of these four, FirstOrDefault finds no entry and the callers'
                // ChildTypeId access throws. The endpoint's catch then returns that exception's
                // message as a failure.
                return custTypes = new List<CustTypeDataModel>
                {
                    new CustTypeDataModel { BUName = "HT", ChildTypeId = idTypeHT },
                    new CustTypeDataModel { BUName = "PPE", ChildTypeId = idTypeHT },
                    new CustTypeDataModel { BUName = "CWA", ChildTypeId = idTypeHT },
                    new CustTypeDataModel { BUName = "AUTO", ChildTypeId = idTypeAUTO }
                };
            }
        }

        /// <summary>
        /// 更新终端导入
        /// </summary>
        /// <returns></returns>
        [HttpPost("UpdateTerminalExcel")]
        public object UpdateTerminalExcel(IFormFile file)
        {
            // Any exception below is logged and turned into a failure result carrying only its
            // message. This covers an unreadable workbook, a lookup that finds no row, or a parse
            // error.
            try
            {
                LogHelper.WriteLog("进入终端客户 更新导入", "OP");
                //调用方法，读取excel文件
                // An empty upload is rejected before anything is written to disk.
                if (file.Length > 0)
                {
                    // Only the extension comes from the client's file name. The stored name is a
                    // fresh GUID, so report.xlsx becomes <guid>.xlsx and two concurrent uploads
                    // never share a file.
                    string fileType = System.IO.Path.GetExtension(file.FileName);
                    string NewName = Guid.NewGuid().ToString() + fileType;
                    //构建导入路径
                    var url = "/ImportData";
                    // The import folder sits under the application's base directory and is created
                    // on first use if it is absent.
                    var path = AppDomain.CurrentDomain.BaseDirectory + url;

                    if (!System.IO.Directory.Exists(path))
                    {
                        System.IO.Directory.CreateDirectory(path);
                    }
                    var StringPath = path + "/" + NewName;

                    // The upload is written out in full, and the stream is disposed before the
                    // file is reopened, so the read below sees the complete, unlocked file.
                    using (System.IO.FileStream fs = new System.IO.FileStream(StringPath, System.IO.FileMode.Create))
                    {
                        file.CopyTo(fs);
                    }
                    // The file is read into a byte array and closed at once. The workbook is
                    // opened from a MemoryStream over those bytes, so nothing keeps the file open
                    // and the delete after parsing can succeed.
                    System.IO.FileStream stream = new System.IO.FileStream(StringPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                    byte[] bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, bytes.Length);
                    stream.Close();
                    System.IO.Stream stream1 = new System.IO.MemoryStream(bytes);
                    // Registers the code-page encodings that .NET Core does not include by
                    // default, which the Excel engine may need for older workbook formats.
                    System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                    ExcelEngine excelEngine = new ExcelEngine();
                    IWorkbook workbook = excelEngine.Excel.Workbooks.Open(stream1);
                    // Only the first worksheet is read; any other sheets in the workbook are
                    // ignored.
                    IWorksheet workSheet = workbook.Worksheets[0];

                    List<InputTerminalCustomerModel> list = new List<InputTerminalCustomerModel>();
                    // Row 1 is the header, and data starts at row 2. Columns are fixed by
                    // position, 1 to 34, so inserting or moving a column in the template shifts
                    // every later field.
                    for (int i = 2; i <= workSheet.Rows.Length; i++)
                    {
                        // DisplayText gives each cell as it is shown, so numbers and dates arrive
                        // as formatted text and are trimmed. Every check below works on this text
                        // form.
                        InputTerminalCustomerModel model = new InputTerminalCustomerModel
                        {
                            SN = workSheet[i, 1].DisplayText.Trim(),
                            custCode = workSheet[i, 2].DisplayText.Trim(),
                            companyName = workSheet[i, 3].DisplayText.Trim(),
                            sales = workSheet[i, 4].DisplayText.Trim(),
                            salesUserId = workSheet[i, 5].DisplayText.Trim(),
                            BUName = workSheet[i, 6].DisplayText.Trim(),
                            area = workSheet[i, 7].DisplayText.Trim(),
                            companyPhone = workSheet[i, 8].DisplayText.Trim(),
                            province = workSheet[i, 9].DisplayText.Trim(),
                            city = workSheet[i, 10].DisplayText.Trim(),
                            address = workSheet[i, 11].DisplayText.Trim(),
                            zipCode = workSheet[i, 12].DisplayText.Trim(),
                            companyNature = workSheet[i, 13].DisplayText.Trim(),
                            scale = workSheet[i, 14].DisplayText.Trim(),
                            industry = workSheet[i, 15].DisplayText.Trim(),
                            yearProcurement = workSheet[i, 16].DisplayText.Trim(),
                            cP_Terminal = workSheet[i, 17].DisplayText.Trim(),
                            goodsType = workSheet[i, 18].DisplayText.Trim(),
                            goodsAmount = workSheet[i, 19].DisplayText.Trim(),
                            terminalLevel = workSheet[i, 20].DisplayText.Trim(),
                            productDemand = workSheet[i, 21].DisplayText.Trim(),
                            operatingBrand = workSheet[i, 22].DisplayText.Trim(),
                            sourceInfo = workSheet[i, 23].DisplayText.Trim(),
                            type = workSheet[i, 24].DisplayText.Trim(),
                            memo = workSheet[i, 25].DisplayText.Trim(),
                            custType = workSheet[i, 26].DisplayText.Trim(),
                            funnelState = workSheet[i, 27].DisplayText.Trim(),
                            visitStage = workSheet[i, 28].DisplayText.Trim(),
                            CustomerSize = workSheet[i, 29].DisplayText.Trim(),
                            BiddingMonth = workSheet[i, 30].DisplayText.Trim(),
                            BiddingForm = workSheet[i, 31].DisplayText.Trim(),
                            PlatForm = workSheet[i, 32].DisplayText.Trim(),
                            Supplier = workSheet[i, 33].DisplayText.Trim(),
                            states = workSheet[i, 34].DisplayText.Trim()
                        };

                        // A row with a blank first column is dropped entirely, even if its other
                        // cells are filled. Empty rows at the end of the sheet's range are
                        // discarded this way.
                        if (model.SN.Trim() != "")
                        {
                            list.Add(model);
                        }
                    }
                    // The temporary file is removed once all rows are in memory. The workbook only
                    // holds the byte copy, so deleting the file does not affect it.
                    System.IO.File.Delete(StringPath);
                    #region 查询
                    var sqlClient = AllCore.sqlContext;

                    // Whole reference tables are loaded once, so the per-row checks and the write
                    // pass filter in memory rather than querying per cell. enTypes serves many
                    // different lookups, told apart by Describe, Name and ParentId.
                    var enTypes = sqlClient.Queryable<BA_SysEnType>().ToList();
                    var VisitStageList = sqlClient.Queryable<DV_VisitStage>().ToList();
                    var baSysAreaLists = sqlClient.Queryable<BA_SysArea>().ToList();
                    var oRPersonDatas = sqlClient.Queryable<OR_Person>().ToList();
                    var sFACompetingGoodsDatas = sqlClient.Queryable<SFA_CompetingGoods>().ToList();
                    var sFAIndustryDatas = sqlClient.Queryable<SFA_Industry>().ToList();
                    var roleDatas = sqlClient.Queryable<AC_SysRoles>().ToList();

                    var listCode = list.Select(x => x.custCode).ToList();
                    // One query fetches the stored customers for all codes in the sheet. A code
                    // with no stored customer has no entry here, and its row fails validation.
                    var customerList = sqlClient.Queryable<CUS_Customer>().Where(x => listCode.Contains(x.CusCode)).ToList();

                    // Parent Ids of the enumerations whose child entries are the accepted values
                    // for nature, terminal level and information source. Each is 0 when its parent
                    // entry is absent.
                    var idParentNature = enTypes.Where(w=>w.Describe == "公司性质" && w.Name == "公司性质").Select(s => s.Id).FirstOrDefault();
                    var idParentZhongLevel = enTypes.Where(w => w.Describe == "终端级别" && w.Name=="终端级别").Select(s => s.Id).FirstOrDefault();
                    var idParentSourceInfo = enTypes.Where(w => w.Describe == "信息来源" && w.Name == "信息来源").Select(s => s.Id).FirstOrDefault();
                    var typeIds = enTypes.Where(w => w.Describe == "客户类型" && w.Name == "终端").Select(s => s.Id).FirstOrDefault();
                    var idParentAreaHT = enTypes.Where(w => w.Describe == "地区/组织HT" && w.Name == "地区/组织HT").Select(s => s.Id).FirstOrDefault();
                    var idParentAreaPPE = enTypes.Where(w => w.Describe == "地区/组织PPE" && w.Name == "地区/组织PPE").Select(s => s.Id).FirstOrDefault();
                    var idParentAreaAE = enTypes.Where(w => w.Describe == "地区/组织AE" && w.Name == "地区/组织AE").Select(s => s.Id).FirstOrDefault();
                    var idParentAreaC = enTypes.Where(w => w.Describe == "地区/组织Cleco" && w.Name == "地区/组织Cleco").Select(s => s.Id).FirstOrDefault();
                    var idParentAreaW = enTypes.Where(w => w.Describe == "地区/组织Weller" && w.Name == "地区/组织Weller").Select(s => s.Id).FirstOrDefault();
                    #endregion
                    // Marks in the log that the reference data has loaded and validation is
                    // starting.
                    LogHelper.WriteLog("导入报错1", "OP");
                    #region 数据校验
                    // Validation pass: every row is checked before any write. The first failing
                    // value returns at once, so one bad cell rejects the whole sheet and nothing
                    // is saved. Blank cells are not checked, because a blank means the stored
                    // value is kept.
                    foreach (var item in list)
                    {
                        // If a code appears in two rows, both match the same stored customer, and
                        // both are checked against it.
                        var custData = customerList.FirstOrDefault(x => x.CusCode == item.custCode);
                        if (custData != null)
                        {
                            var getBuId = custData.BusinessDivision;
                            // The division name is the sheet's value, or, when that cell is blank,
                            // the name of the role in the customer's BusinessDivision. For
                            // example, a blank cell and a customer in role HT resolve to HT. The
                            // area, company-name and classification checks use this resolved name.
                            string BUName = string.IsNullOrWhiteSpace(item.BUName) ? roleDatas.FirstOrDefault(f => f.Id == getBuId).Name : item.BUName;
                            if (!string.IsNullOrWhiteSpace(item.states))
                            {
                                // Only the two literal words are accepted; the write pass maps
                                // them to true and false.
                                if (item.states != "启用" && item.states != "禁用")
                                {
                                    return ResultData.Fail("客户状态：" + item.states + "，不是【启用/禁用】中的任何一种！");
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(item.salesUserId))
                            {
                                // The sales rep must match a UserId in OR_Person; the write pass
                                // later takes that person's Id.
                                var dataCount = oRPersonDatas.Where(w => w.UserId == item.salesUserId).Count();
                                if (dataCount == 0)
                                {
                                    return ResultData.Fail("销售代表UserID：" + item.salesUserId + "，系统无法识别！");
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(item.BUName))
                            {
                                // A filled division must match a role Name exactly, so the
                                // resolved BUName used below names an existing role.
                                var dataCount = roleDatas.Where(w => w.Name == item.BUName).Count();
                                if (dataCount == 0)
                                {
                                    return ResultData.Fail("事业部：" + item.BUName + "，系统不存在！");
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.companyName))
                            {
                                // One database query per row counts customers in the same division
                                // with this company name. A match is an error only when the name
                                // differs from this customer's current name. Re-entering the
                                // current name passes, while taking a name another customer
                                // already uses in that division fails.
                                var buId = roleDatas.Where(s => s.Name == BUName).Select(s => s.Id).FirstOrDefault();
                                int dataCount = sqlClient.Queryable<CUS_Customer>().Where(w => w.BusinessDivision == buId && w.CompanyName == item.companyName).Count();

                                if (dataCount > 0)
                                {
                                    if (custData.CompanyName != item.companyName) {
                                        return ResultData.Fail("事业部：" + BUName + "，已存在分销/直供客户："+ item.companyName);
                                    }                                 
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.area))
                            {
                                // Areas are checked only for HT, PPE, AE, Cleco and Weller. Each
                                // is checked against the entries whose Describe is 地区/组织 followed
                                // by the division name. For any other division the area text is
                                // accepted without a check.
                                if (BUName == "HT")
                                {
                                    var dataCount = enTypes.Where(w => w.Describe == "地区/组织HT" && w.Name == item.area).Count();
                                    if (dataCount == 0)
                                    {
                                        return ResultData.Fail("事业部：" + BUName + "，不存在地区/组织：" + item.area);
                                    }
                                }
                                if (BUName == "PPE")
                                {
                                    var dataCount = enTypes.Where(w => w.Describe == "地区/组织PPE" && w.Name == item.area).Count();
                                    if (dataCount == 0)
                                    {
                                        return ResultData.Fail("事业部：" + BUName + "，不存在地区/组织：" + item.area);
                                    }
                                }
                                if (BUName == "AE")
                                {
                                    var dataCount = enTypes.Where(w => w.Describe == "地区/组织AE" && w.Name == item.area).Count();
                                    if (dataCount == 0)
                                    {
                                        return ResultData.Fail("事业部：" + BUName + "，不存在地区/组织：" + item.area);
                                    }
                                }
                                if (BUName == "Cleco")
                                {
                                    var dataCount = enTypes.Where(w => w.Describe == "地区/组织Cleco" && w.Name == item.area).Count();
                                    if (dataCount == 0)
                                    {
                                        return ResultData.Fail("事业部：" + BUName + "，不存在地区/组织：" + item.area);
                                    }
                                }
                                if (BUName == "Weller")
                                {
                                    var dataCount = enTypes.Where(w => w.Describe == "地区/组织Weller" && w.Name == item.area).Count();
                                    if (dataCount == 0)
                                    {
                                        return ResultData.Fail("事业部：" + BUName + "，不存在地区/组织：" + item.area);
                                    }
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.companyNature))
                            {
                                // The nature must be a child entry of the company-nature parent; a
                                // same-named entry under another parent does not count.
                                var dataCount = enTypes.Where(w => w.Name == item.companyNature && w.ParentId == idParentNature).Count();
                                if (dataCount == 0)
                                {
                                    return ResultData.Fail("公司性质：" + item.companyNature + "，系统不存在！");
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.province))
                            {
                                // The province must match, by name, an area at province level.
                                int nameCount = baSysAreaLists.Where(w => w.Name == item.province && w.AreaLevel == (int)BaseEnum.Area_AreaLevel.PROVINCE).Count();
                                if (nameCount == 0) {
                                    return ResultData.Fail("省份：" + item.province + "，填写错误或填写不规范！");
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.city))
                            {
                                // The city matches, by name alone, any area that is not at
                                // province level. It is not checked against the given province,
                                // and the write pass takes the first area with that name.
                                int nameCount = baSysAreaLists.Where(w =>  w.Name==item.city && w.AreaLevel != (int)BaseEnum.Area_AreaLevel.PROVINCE).Count();
                                if (nameCount == 0)
                                {
                                    return ResultData.Fail("城市：" + item.city + "，填写错误或填写不规范！");
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.scale))
                            {
                                decimal scale = 0;
                                // Only parseability is checked here. The write pass relies on this
                                // and calls decimal.Parse; both use the current culture, so they
                                // accept the same text.
                                if (!decimal.TryParse(item.scale, out scale))
                                {
                                    return ResultData.Fail("规模：" + item.scale + "，填写错误！");
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.industry))
                            {
                                // The industry is matched by name across all industries; the
                                // division name appears only in the error message.
                                var dataCount = sFAIndustryDatas.Where(w => w.IndustryName == item.industry).Count();
                                if (dataCount == 0) {
                                    return ResultData.Fail("事业部：" + BUName + "，不存在行业：" + item.industry);
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.yearProcurement))
                            {
                                decimal yearProcurement = 0;
                                if (!decimal.TryParse(item.yearProcurement, out yearProcurement))
                                {
                                    return ResultData.Fail("年采购量：" + item.yearProcurement + "，填写错误！");
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.cP_Terminal))
                            {
                                // ASCII commas are turned into full-width ones so either separator
                                // works: "A,B，C" splits into A, B and C. Pieces are not trimmed,
                                // and empty pieces are kept. So "A, B" or a trailing comma yields
                                // a piece (" B" or "") that must itself exist as a brand name.
                                string[] arrChannels = item.cP_Terminal.Replace(",", "，").Split('，');
                                foreach (var goods in arrChannels)
                                {
                                    var dataCount = sFACompetingGoodsDatas.Where(w => w.BrandName == goods).Count();
                                    if (dataCount == 0)
                                    {
                                        return ResultData.Fail("竞品：" + goods + "，系统不存在！");
                                    }
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(item.goodsType))
                            {
                                string[] arrgoodsType = item.goodsType.Replace(",", "，").Split('，');

                                foreach (var goods in arrgoodsType)
                                {
                                    // Goods types are split the same way, and each piece must be
                                    // an enum entry described as 竞品类型.
                                    var dataCount = enTypes.Where(w => w.Name == goods && w.Describe == "竞品类型").Count();
                                    if (dataCount == 0) {
                                        return ResultData.Fail("竞品类型：" + goods + "，系统不存在！");
                                    }
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(item.productDemand))
                            {
                                string[] arrgoodsType = item.productDemand.Replace(",", "，").Split('，');
                                foreach (var goods in arrgoodsType)
                                {
                                    // Product demand is checked against the same 竞品类型 entries as
                                    // goods type, only with its own error message.
                                    var dataCount = enTypes.Where(w => w.Name == goods && w.Describe == "竞品类型").Count();
                                    if (dataCount == 0)
                                    {
                                        return ResultData.Fail("产品需求：" + goods + "，系统不存在！");
                                    }
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(item.goodsAmount))
                            {
                                decimal goodsAmount = 0;
                                if (!decimal.TryParse(item.goodsAmount, out goodsAmount))
                                {
                                    return ResultData.Fail("竞品金额：" + item.goodsAmount + "，填写错误！");
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(item.terminalLevel))
                            {
                                // The terminal level must be a child of the terminal-level parent;
                                // the write pass stores its Id as text.
                                var dataCount = enTypes.Where(w => w.Name == item.terminalLevel && w.ParentId == idParentZhongLevel).Count();
                                if (dataCount == 0) {
                                    return ResultData.Fail("终端级别：" + item.terminalLevel + "，系统不存在！");
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(item.sourceInfo))
                            {
                                // The information source must be a child of the information-source
                                // parent; the write pass also stores its Id as text.
                                var dataCount = enTypes.Where(w => w.Name == item.sourceInfo && w.ParentId == idParentSourceInfo).Count();
                                if (dataCount == 0) {
                                    return ResultData.Fail("信息来源：" + item.sourceInfo + "，系统不存在！");
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.type))
                            {
                                // A direct query finds the resolved division role and reads its
                                // BuName, which selects the parent Id from idCustType. For
                                // example, a role whose BuName is CWA uses the HT/PPE/CWA parent,
                                // and the classification must be a child of that parent.
                                var yuanBU = sqlClient.Queryable<AC_SysRoles>().First(f => f.Name == BUName).BuName;
                                var dataCount = enTypes.Where(w => w.Name == item.type && w.ParentId == idCustType.FirstOrDefault(f => f.BUName == yuanBU).ChildTypeId).Count();
                                if (dataCount == 0) {
                                    return ResultData.Fail("分类：" + item.type + "，系统不存在！");
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(item.custType))
                            {
                                // Only these two words are accepted; the write pass stores 新 as
                                // true and 老 as false.
                                if (item.custType != "新" && item.custType != "老")
                                {
                                    return ResultData.Fail("客户类型（新/老）只能为“新”或“老”！");
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.funnelState))
                            {
                                // The funnel state and the visit stage are both validated against
                                // the same DV_VisitStage table, by StageName.
                                var dataCount = VisitStageList.Where(w =>  w.StageName == item.funnelState).Count();
                                if (dataCount == 0){
                                    return ResultData.Fail("漏斗状态：" + item.funnelState + "，系统不存在！");
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.visitStage))
                            {

                                var dataCount = VisitStageList.Where(w => w.StageName == item.visitStage).Count();
                                if (dataCount == 0)
                                {
                                    return ResultData.Fail("拜访阶段：" + item.visitStage + "，系统不存在！");
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.CustomerSize))
                            {
                                long customerSize = 0;
                                // The customer size must be a whole number that fits in a long;
                                // text such as "12.5" or a value with separators fails here.
                                if (!long.TryParse(item.CustomerSize, out customerSize))
                                {
                                    return ResultData.Fail("客户规模：" + item.CustomerSize + "，填写错误！");
                                }
                            }
                        }
                        else
                        {
                            // A row whose code has no stored customer rejects the whole sheet.
                            // This pass is also what guarantees that custData is non-null in the
                            // write pass.
                            return ResultData.Fail("编号：" + item.custCode + "，客户档案不存在！");
                        }
                    }
                    #endregion
                    var idPerson = GetIdPerson();
                    List<CUS_Customer> execlList = new List<CUS_Customer>();
                    #region 教研插入
                    // Write pass: each customer is rebuilt from its stored record. A filled cell
                    // supplies the new value, and a blank cell keeps the stored one.
                    foreach (var item in list)
                    {
                        var custData = customerList.FirstOrDefault(x => x.CusCode == item.custCode);

                        var getBuId = custData.BusinessDivision;
                        // The division is resolved exactly as in the validation pass, so the roles
                        // already checked there are found again.
                        string BUName = string.IsNullOrWhiteSpace(item.BUName) ? roleDatas.FirstOrDefault(f => f.Id == getBuId).Name : item.BUName;
                        // The role's BuName selects the classification parent used for Type below.
                        string yuanBUName = roleDatas.FirstOrDefault(f => f.Name == BUName).BuName;

                        // A blank cell keeps the current rep. Otherwise the rep becomes the
                        // OR_Person Id matched by UserId.
                        var salesId = string.IsNullOrWhiteSpace(item.salesUserId) ? custData.SalesRepresentativer : oRPersonDatas.Where(w => w.UserId == item.salesUserId).Select(s => s.Id).FirstOrDefault();

                        // When the rep changes, this customer's contacts held by the old rep move
                        // to the new one. This update runs immediately for each row, before the
                        // single customer update at the end.
                        if (custData.SalesRepresentativer != salesId)
                        {
                            // The matching contact Ids are collected first, and one update then
                            // sets the new rep on exactly those rows.
                            var oldIdList = sqlClient.Queryable<CUS_Contacts>().Where(w => w.IdCustomer == custData.Id && w.SalesPersonId == custData.SalesRepresentativer).Select(s =>s.Id).ToList();
                            sqlClient.Updateable<CUS_Contacts>().SetColumns(x => x.SalesPersonId == salesId).Where(x => oldIdList.Contains(x.Id)).ExecuteCommand();
                        }

                        // The division Id is written on every record, even when the division is
                        // unchanged.
                        var BusinessDivision = roleDatas.Where(w => w.Name == BUName).Select(s => s.Id).FirstOrDefault();

                        var Nature = string.IsNullOrWhiteSpace(item.companyNature) ? custData.Nature : enTypes.Where(w => w.Name == item.companyNature && w.ParentId == idParentNature).Select(s => s.Id).FirstOrDefault();

                        // Every updated record gets, as its CustomerTypeId, the Id of the 终端 entry
                        // under 客户类型, whatever value it held before.
                        var typeId = enTypes.Where(w => w.Describe == "客户类型" && w.Name == "终端").Select(s =>s.Id).FirstOrDefault();

                        var Industry = string.IsNullOrWhiteSpace(item.industry) ? custData.Industry : sFAIndustryDatas.Where(w => w.IndustryName == item.industry).Select(s => s.Id).FirstOrDefault();

                        // TeminalLevel and InfomationSource are stored as text, so the matched Id
                        // is converted with ToString.
                        var TeminalLevel = string.IsNullOrWhiteSpace(item.terminalLevel) ? custData.TeminalLevel : enTypes.Where(w => w.Name == item.terminalLevel && w.ParentId == idParentZhongLevel).Select(s => s.Id).FirstOrDefault().ToString();

                        var InfomationSource =string.IsNullOrWhiteSpace(item.sourceInfo)? custData.InfomationSource : enTypes.Where(w => w.Name == item.sourceInfo && w.ParentId == idParentSourceInfo).Select(s => s.Id).FirstOrDefault().ToString();
                        // The classification Id is looked up under the parent that matches the
                        // role's BuName, as in the validation pass.
                        var Type = string.IsNullOrWhiteSpace(item.type)? custData.Type:enTypes.Where(w => w.Name == item.type && w.ParentId ==idCustType.FirstOrDefault(f => f.BUName == yuanBUName).ChildTypeId).Select(s => s.Id).FirstOrDefault();

                        // Competing goods become a comma-joined list of brand Ids. If brands A and
                        // B have Ids 12 and 15, the cell "A，B" is stored as 12 and 15 joined by a
                        // comma.
                        var TeminalCo = "";
                        if (!string.IsNullOrWhiteSpace(item.cP_Terminal))
                        {
                            string[] arrChannels = item.cP_Terminal.Replace(",", "，").Split('，');
                            List<decimal> SFA_CompGoodsIds = new List<decimal>();

                            foreach (var Channel in arrChannels)
                            {
                                decimal channelId = sFACompetingGoodsDatas.Where(w => w.BrandName == Channel).Select(s => s.Id).FirstOrDefault();
                                // An Id of 0 means no brand matched; such pieces are left out of
                                // the list.
                                if (channelId > 0)
                                {
                                    SFA_CompGoodsIds.Add(channelId);
                                }
                            }

                            if (SFA_CompGoodsIds.Count() > 0)
                            {
                                TeminalCo = string.Join(",", SFA_CompGoodsIds);
                            }
                        }

                        // Goods types become a comma-joined list of 竞品类型 entry Ids, built the same
                        // way as the competing goods.
                        var GoodsTypeId = "";
                        if (!string.IsNullOrWhiteSpace(item.goodsType))
                        {
                            string[] arrgoodsType = item.goodsType.Replace(",", "，").Split('，');
                            List<decimal> idNames = new List<decimal>();

                            foreach (var name in arrgoodsType)
                            {
                                // The null-conditional yields 0 for a name with no entry, and the
                                // check below then skips it.
                                decimal idName = enTypes.FirstOrDefault(w => w.Name == name && w.Describe == "竞品类型")?.Id ?? 0;
                                if (idName > 0)
                                {
                                    idNames.Add(idName);
                                }
                            }

                            if (idNames.Count() > 0)
                            {
                                GoodsTypeId = string.Join(",", idNames);
                            }
                        }

                        // Product demand is joined into Ids from the same 竞品类型 entries as goods
                        // type.
                        var ProductDemand = "";
                        if (!string.IsNullOrWhiteSpace(item.productDemand))
                        {
                            string[] ProductDe = item.productDemand.Replace(",", "，").Split('，');
                            List<decimal> productDemanIds = new List<decimal>();

                            foreach (var name in ProductDe)
                            {
                                decimal idName = enTypes.FirstOrDefault(w => w.Name == name && w.Describe == "竞品类型")?.Id ?? 0;
                                if (idName > 0)
                                {
                                    productDemanIds.Add(idName);
                                }
                            }

                            if (productDemanIds.Count() > 0)
                            {
                                ProductDemand = string.Join(",", productDemanIds);
                            }
                        }

                        // Province and city take the first area matching by name, using the same
                        // level rules as the validation pass.
                        var Province = string.IsNullOrWhiteSpace(item.province) ? custData.Province : baSysAreaLists.Where(w => w.Name == item.province && w.AreaLevel == (int)BaseEnum.Area_AreaLevel.PROVINCE).Select(s => s.Id).FirstOrDefault();
                        var City = string.IsNullOrWhiteSpace(item.city) ? custData.City : baSysAreaLists.Where(w => w.Name == item.city && w.AreaLevel !=(int)BaseEnum.Area_AreaLevel.PROVINCE).Select(s => s.Id).FirstOrDefault();

                        // The stage Id falls back to 0 if no stage matches; validation has already
                        // rejected unknown names.
                        var funnelStatus = string.IsNullOrWhiteSpace(item.funnelState) ? custData.FunnelStatus : VisitStageList.FirstOrDefault(f => f.StageName == item.funnelState)?.Id ?? 0;
                        var visitStage = string.IsNullOrWhiteSpace(item.visitStage) ? custData.visitStage : VisitStageList.FirstOrDefault(f => f.StageName == item.visitStage)?.Id ?? 0;

                        // The area Id is looked up in the division's area list, as the check above
                        // does.
                        var AreaId = string.IsNullOrWhiteSpace(item.area) ? custData.AreaId : enTypes.Where(w => w.Name == item.area && w.Describe == "地区/组织" + BUName).Select(s => s.Id).FirstOrDefault();

                        // A blank cell keeps the stored size; a filled cell replaces it.
                        long? CustomerSize = null;
                        if (!string.IsNullOrWhiteSpace(item.CustomerSize))
                        {

                            // The check above has already rejected a non-integer value.
                            CustomerSize = Convert.ToInt64(item.CustomerSize);

                        }
                        else {
                            CustomerSize = custData.CustomerSize;
                        }

                        // A blank status keeps the stored one. 启用 gives true, and any other filled
                        // value, which validation limits to 禁用, gives false.
                        bool? states = string.IsNullOrWhiteSpace(item.states) ? custData.Status : item.states == "启用" ? true : false;
                        // The rebuilt entity keeps the stored Id and copies creator, creation
                        // time, Ps, code, coordinates and approval status from custData. The
                        // update writes these entities as whole records, so any column meant to
                        // stay unchanged must be copied here.
                        execlList.Add(new CUS_Customer()
                        {
                            Id = custData.Id,
                            IdCreater = custData.IdCreater,
                            Creater = custData.Creater,
                            CreateTime = custData.CreateTime,
                            Ps = custData.Ps,
                            CusCode = custData.CusCode,

                            SalesRepresentativer = salesId,
                            BusinessDivision = BusinessDivision,
                            AreaId = AreaId,
                            CompanyName = string.IsNullOrWhiteSpace(item.companyName) ? custData.CompanyName : item.companyName,
                            Province = Province,
                            City = City,
                            Address = string.IsNullOrWhiteSpace(item.address) ? custData.Address : item.address,
                            Longtiude = custData.Longtiude,
                            Latitude = custData.Latitude,
                            Tel = string.IsNullOrWhiteSpace(item.companyPhone) ? custData.Tel : item.companyPhone,
                            PostCode = string.IsNullOrWhiteSpace(item.zipCode) ? custData.PostCode : item.zipCode,
                            Nature = Nature,
                            CustomerTypeId = typeId,
                            Scale = string.IsNullOrWhiteSpace(item.scale) ? custData.Scale : decimal.Parse(item.scale),
                            Industry = Industry,
                            AnnualPurchasingVolum = string.IsNullOrWhiteSpace(item.yearProcurement) ? custData.AnnualPurchasingVolum : decimal.Parse(item.yearProcurement),
                            TeminalCompetingGoods = string.IsNullOrWhiteSpace(item.cP_Terminal) ? custData.TeminalCompetingGoods : TeminalCo,
                            GoodsTypeId = string.IsNullOrWhiteSpace(item.goodsType) ? custData.GoodsTypeId : GoodsTypeId,
                            GoodsAmount = string.IsNullOrWhiteSpace(item.goodsAmount) ? custData.GoodsAmount : decimal.Parse(item.goodsAmount),
                            TeminalLevel = TeminalLevel,
                            ProductDemand = string.IsNullOrWhiteSpace(item.productDemand) ? custData.ProductDemand : ProductDemand,
                            Brand = string.IsNullOrWhiteSpace(item.operatingBrand) ? custData.Brand : item.operatingBrand,
                            InfomationSource = InfomationSource,
                            Type = Type,
                            Memo = string.IsNullOrWhiteSpace(item.memo) ? custData.Memo : item.memo,
                            CustomerType = string.IsNullOrWhiteSpace(item.custType) ? custData.CustomerType : item.custType == "新"?true:false,
                            Status = states,
                            FunnelStatus = string.IsNullOrWhiteSpace(item.funnelState) ? custData.FunnelStatus : funnelStatus,
                            visitStage = string.IsNullOrWhiteSpace(item.visitStage) ? custData.visitStage : visitStage,
                            ApprovalStatus = custData.ApprovalStatus,
                            CustomerSize = CustomerSize,
                            BiddingMonth = string.IsNullOrWhiteSpace(item.BiddingMonth) ? custData.BiddingMonth : item.BiddingMonth,
                            BiddingForm = string.IsNullOrWhiteSpace(item.BiddingForm) ? custData.BiddingForm : item.BiddingForm,
                            PlatForm = string.IsNullOrWhiteSpace(item.PlatForm) ? custData.PlatForm : item.PlatForm,
                            Supplier = string.IsNullOrWhiteSpace(item.Supplier) ? custData.Supplier : item.Supplier
                        });

                    }
                    #endregion

                    // All rebuilt records are saved in one update call, and result holds the
                    // number of affected rows.
                    var result = sqlClient.Updateable<CUS_Customer>(execlList).ExecuteCommand();
                    LogHelper.WriteLog("yes","OP");
                    // Both branches return a success result. Only the message tells a positive
                    // affected-row count apart from zero.
                    if (result > 0)
                    {

                        return ResultData.Success("导入成功！");
                    }
                    else
                    {
                        return ResultData.Success("导入失败！");
                    }

                }
                else
                {
                    return ResultData.Fail("请选择要导入的Excel文件");
                }
            }
            catch (Exception ex)
            {
                // The full exception text, including its stack trace, goes to the log; the client
                // receives only the message.
                LogHelper.WriteLog(ex.ToString(), "导入终端更新 报错");
                 return ResultData.Fail(ex.Message);
            }
        }
    }
}
