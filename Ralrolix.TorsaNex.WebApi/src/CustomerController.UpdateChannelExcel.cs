/*
 * Takes an uploaded Excel sheet of channel customers and updates existing CUS_Customer records
 * that match by customer code. The upload is saved to a temporary file, read back into memory and
 * parsed into InputChannelCustomerModel rows, and the file is then deleted. Lookup tables are
 * loaded once so that most checks run in memory. Every row is validated before anything is
 * written, and the first bad row ends the request with a failure message. A second pass merges
 * each row over the stored customer, where a blank cell keeps the stored value, and one bulk
 * update writes all of them.
 */
using HH.Dingtalk.Core;
using HH.Project.Data;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ralrolix.TorsaNex.Dtos.CustomerDto;
using System.IO;
using SqlSugar;
using HH.Project.Utils;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// 客户相关
    /// </summary>
    public partial class CustomerController : ControllerBase
    {
        #region 修改渠道导出保存客户

        /// <summary>
        /// 修改渠道导出保存客户
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("UpdateChannelExcel")]
        public object UpdateChannelExcel(IFormFile file)
        {
            // Every exception raised in the method is caught at the bottom, logged and returned as
            // a failure, including null dereferences from lookups that find nothing.
            try
            {
                // A zero-length upload skips all work and falls through to the final "select a
                // file" failure. A null file throws here and is reported by the catch block.
                if (file.Length > 0)
                {
                    // The original extension is kept so the workbook engine still sees an Excel
                    // file, and the GUID name keeps concurrent uploads from overwriting each
                    // other.
                    var fileExt = Path.GetExtension(file.FileName);
                    var filename = Guid.NewGuid().ToString() + fileExt;

                    // The folder sits under the application's base directory and is created on
                    // first use.
                    var directorypath = "/ImportData";
                    var directory = AppDomain.CurrentDomain.BaseDirectory + directorypath;
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    // Forward slashes are used as separators, and Windows file APIs also accept
                    // them.
                    var filePath = directory + "/" + filename;

                    // The upload is copied to disk first, and the using block closes the file so
                    // that it can be reopened for reading below.
                    using (FileStream fs = new FileStream(filePath, FileMode.Create))
                    {
                        file.CopyTo(fs);
                    }

                    // The saved file is read back whole into a byte array, so the workbook is
                    // opened from a MemoryStream and the file on disk is no longer needed.
                    FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    //建立内存流
                    byte[] bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, bytes.Length);
                    stream.Close();
                    //文件内存流初始化
                    Stream fileStream = new System.IO.MemoryStream(bytes);

                    // 注册代码页编码提供程序 - 支持GB2312
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                    // Only the first worksheet is read, and any other sheets in the workbook are
                    // ignored.
                    ExcelEngine excelEngine = new ExcelEngine();
                    IWorkbook workbook = excelEngine.Excel.Workbooks.Open(fileStream);
                    IWorksheet currentSheet = workbook.Worksheets[0];
                    // Holds the parsed rows for both passes below. It is the only data taken from
                    // the sheet, because the file is deleted once it has been filled.
                    List<InputChannelCustomerModel> listInputChannelCustomerModel = new List<InputChannelCustomerModel>();
                    // Row 1 is treated as the header, and data is read from row 2 up to
                    // Rows.Length. The 32 columns are read by fixed position, so the sheet must
                    // keep exactly this column order. DisplayText returns the cell's text as
                    // formatted on the sheet, not its raw value.
                    for (int i = 2; i <= currentSheet.Rows.Length; i++)
                    {
                        var m = new InputChannelCustomerModel()
                        {
                            SN = currentSheet[i, 1].DisplayText.Trim(),//SN
                            custCode = currentSheet[i, 2].DisplayText.Trim(),//编号
                            companyName = currentSheet[i, 3].DisplayText.Trim(),//企业名称
                            sales = currentSheet[i, 4].DisplayText.Trim(),//销售代表
                            salesUserId = currentSheet[i, 5].DisplayText.Trim(),//销售代表UserID
                            BUName = currentSheet[i, 6].DisplayText.Trim(),//事业部
                            area = currentSheet[i, 7].DisplayText.Trim(),//地区/组织（业务办事处）
                            companyPhone = currentSheet[i, 8].DisplayText.Trim(),//公司电话
                            province = currentSheet[i, 9].DisplayText.Trim(),//省份
                            city = currentSheet[i, 10].DisplayText.Trim(),//城市
                            address = currentSheet[i, 11].DisplayText.Trim(),//公司地址
                            zipCode = currentSheet[i, 12].DisplayText.Trim(),//邮编
                            companyNature = currentSheet[i, 13].DisplayText.Trim(),//公司性质（外资/国企/民企/合资）
                            distributor = currentSheet[i, 14].DisplayText.Trim(),//上级分销客户
                            fundAmount = currentSheet[i, 15].DisplayText.Trim(),//注册资金（万）
                            dealerType = currentSheet[i, 16].DisplayText.Trim(),//经销商类型（HT/PPE/AUTO/SAT/CWA）
                            legalPerson = currentSheet[i, 17].DisplayText.Trim(),//法人代表
                            businessLeader = currentSheet[i, 18].DisplayText.Trim(),//业务负责人
                            cP_Channel = currentSheet[i, 19].DisplayText.Trim(),//现在经营产品线（品牌）
                            priceDiscount = currentSheet[i, 20].DisplayText.Trim(),//价格折扣（%）
                            purchaseAmount = currentSheet[i, 21].DisplayText.Trim(),//首批进货额（万）
                            mixPurchaseAmount = currentSheet[i, 22].DisplayText.Trim(),//承诺年最低进货额（万）
                            signContractTime = currentSheet[i, 23].DisplayText.Trim(),//经销合同起止时间
                            custPower = currentSheet[i, 24].DisplayText.Trim(),//客户能力
                            level = currentSheet[i, 25].DisplayText.Trim(),//客户级别
                            businessType = currentSheet[i, 26].DisplayText.Trim(),//业务分类（HT）
                            businessDescribe = currentSheet[i, 27].DisplayText.Trim(),//业务注解
                            custType = currentSheet[i, 28].DisplayText.Trim(),//客户类型（新/老）
                            funnelState = currentSheet[i, 29].DisplayText.Trim(),//漏斗状态
                            visitStage = currentSheet[i, 30].DisplayText.Trim(),//拜访阶段
                            MicrofilmId = currentSheet[i, 31].DisplayText.Trim(),//微膜ID（HT）
                            states = currentSheet[i, 32].DisplayText.Trim(),//状态
                        };
                        // Rows with a blank SN column are skipped entirely. Such a row is neither
                        // validated nor updated, even if its other cells are filled.
                        if (m.SN.Trim() != "")
                        {
                            listInputChannelCustomerModel.Add(m);
                        } 
                    }
                    // The temporary copy is removed at this point, and from here on only the
                    // in-memory list is used.
                    System.IO.File.Delete(filePath);

                    // These whole tables are loaded once so that the per-row checks and lookups
                    // below run as LINQ over lists. The exceptions are the company-name check, the
                    // distributor lookup and the contact reassignment, which query the database
                    // per row.
                    SqlSugarScope sqlContext = AllCore.sqlContext;
                    //字典
                    List<BA_SysEnType> listBA_SysEnType = sqlContext.Queryable<BA_SysEnType>().ToList();
                    //地区
                    List<BA_SysArea> listBA_SysArea = sqlContext.Queryable<BA_SysArea>().ToList();
                    //拜访阶段
                    List<DV_VisitStage> listDV_VisitStage = sqlContext.Queryable<DV_VisitStage>().ToList();
                    //角色
                    List<AC_SysRoles> listups = sqlContext.Queryable<AC_SysRoles>().ToList();
                    //销售代表
                    List<OR_Person> listPerson = sqlContext.Queryable<OR_Person>().ToList();
                    //竞品
                    List<SFA_CompetingGoods> listSFA_CompetingGoods = sqlContext.Queryable<SFA_CompetingGoods>().ToList();
                    //部门
                    var listDepartment = sqlContext.Queryable<OR_Department>().ToList();

                    // Customer codes from all rows go into one query, which SqlSugar turns into a
                    // Contains/IN filter. Rows whose code matches no record are caught in the
                    // validation pass.
                    var listCode = listInputChannelCustomerModel.Select(x => x.custCode).ToList();//编号
                    var listCUS_Customer = sqlContext.Queryable<CUS_Customer>().Where(x => listCode.Contains(x.CusCode)).ToList();
                    //系统配置表的经销商分类分销/直供ID
                    var fenTypeId = listBA_SysEnType.Where(w => w.Describe == "客户类型" && w.Name == "分销/直供").Select(s => s.Id).FirstOrDefault();

                    #region 本系统配置表的相关配置
                    // Each of these finds the parent row of one dictionary group, matched on both
                    // Describe and Name. Allowed values are then the child rows whose ParentId
                    // equals that Id. If a parent row is absent, FirstOrDefault gives the default
                    // Id and no child will match.
                    var idParentNature = listBA_SysEnType.Where(w => w.Describe == "公司性质" && w.Name == "公司性质").Select(s => s.Id).FirstOrDefault();

                    var idParentHTPPE = listBA_SysEnType.Where(w => w.Describe == "经销商类型HT/PPE" && w.Name == "经销商类型HT/PPE").Select(s => s.Id).FirstOrDefault();
                    var idParentAUTO = listBA_SysEnType.Where(w => w.Describe == "经销商类型AUTO" && w.Name == "经销商类型AUTO").Select(s => s.Id).FirstOrDefault();
                    var idParentCWA = listBA_SysEnType.Where(w => w.Describe == "经销商类型CWA" && w.Name == "经销商类型CWA").Select(s => s.Id).FirstOrDefault();

                    var idParentCustPowers = listBA_SysEnType.Where(w => w.Describe == "客户能力AUTO" && w.Name == "客户能力AUTO").Select(s => s.Id).FirstOrDefault();

                    var idParentLevelPPECWA = listBA_SysEnType.Where(w => w.Describe == "级别PPE/CWA" && w.Name == "级别PPE/CWA").Select(s => s.Id).FirstOrDefault();
                    var idParentLevelHT = listBA_SysEnType.Where(w => w.Describe == "级别HT" && w.Name == "级别HT").Select(s => s.Id).FirstOrDefault();
                    var idParentLevelAUTO = listBA_SysEnType.Where(w => w.Describe == "级别AUTO" && w.Name == "级别AUTO").Select(s => s.Id).FirstOrDefault();

                    var idParentTypeHT = listBA_SysEnType.Where(w => w.Describe == "业务分类HT" && w.Name == "业务分类HT").Select(s => s.Id).FirstOrDefault();

                    var typeIds = listBA_SysEnType.Where(w => w.Describe == "客户类型" && w.Name == "渠道").Select(s => s.Id).FirstOrDefault();
                    var idParentAreaHT = listBA_SysEnType.Where(w => w.Describe == "地区/组织HT" && w.Name == "地区/组织HT").Select(s => s.Id).FirstOrDefault();
                    var idParentAreaPPE = listBA_SysEnType.Where(w => w.Describe == "地区/组织PPE" && w.Name == "地区/组织PPE").Select(s => s.Id).FirstOrDefault();
                    var idParentAreaAE = listBA_SysEnType.Where(w => w.Describe == "地区/组织AE" && w.Name == "地区/组织AE").Select(s => s.Id).FirstOrDefault();
                    var idParentAreaC = listBA_SysEnType.Where(w => w.Describe == "地区/组织Cleco" && w.Name == "地区/组织Cleco").Select(s => s.Id).FirstOrDefault();
                    var idParentAreaW = listBA_SysEnType.Where(w => w.Describe == "地区/组织Weller" && w.Name == "地区/组织Weller").Select(s => s.Id).FirstOrDefault();
                    #endregion

                    #region 检查Excel数据
                    // Validation pass. It only reads, and returns on the first failing row, so a
                    // sheet with any invalid row changes nothing in the database.
                    foreach (var item in listInputChannelCustomerModel)
                    {

                        // Rows are matched to stored customers by customer code. A code with no
                        // record fails the whole import at the else branch below.
                        var InputCUS_Customer = listCUS_Customer.Where(x => x.CusCode == item.custCode).FirstOrDefault();
                        if (InputCUS_Customer != null)
                        {
                            var BusinessDivision = InputCUS_Customer.BusinessDivision;
                            // The effective business unit is the BU cell if filled, otherwise the
                            // name of the role whose Id equals the customer's stored
                            // BusinessDivision. If no such role exists, .Name throws and the catch
                            // returns the exception message. All later per-BU checks compare
                            // against this name.
                            var BUName = string.IsNullOrWhiteSpace(item.BUName) ? listups.Where(s => s.Id == InputCUS_Customer.BusinessDivision).FirstOrDefault().Name : item.BUName;

                            // Status is optional, but when filled it must be exactly 启用 or 禁用,
                            // with no other spelling accepted.
                            if (!string.IsNullOrWhiteSpace(item.states))
                            {
                                if (item.states != "启用" && item.states != "禁用")
                                {
                                    return ResultData.Fail("客户状态：" + item.states + "，不是【启用/禁用】中的任何一种！");
                                }
                            }
                            #region 增加的数据
                            // A filled sales-rep UserID must equal the IdentityID of some person,
                            // and the same key is used to resolve the rep's Id in the write pass.
                            if (!string.IsNullOrWhiteSpace(item.salesUserId))
                            {
                                var salesCount = listPerson.Where(w => w.IdentityID == item.salesUserId).Count();
                                if (salesCount == 0)
                                {
                                    return ResultData.Fail("销售代表UserID：" + item.salesUserId + "，系统无法识别！");
                                }
                            }

                            // A filled BU name must match an AC_SysRoles Name exactly, because
                            // business units are looked up through that role table.
                            if (!string.IsNullOrWhiteSpace(item.BUName))
                            {
                                var listbuNames = listups.Where(w => w.Name == item.BUName).Count();
                                if (listbuNames == 0)
                                {
                                    return ResultData.Fail("事业部：" + item.BUName + "，系统不存在！");
                                }
                            }
                            #endregion

                            #region 修改的数据

                            // This check queries the database for customers in the target BU that
                            // already use this company name. It fails only when such a customer
                            // exists and the name differs from this customer's current name, so a
                            // row that repeats its own name passes. For example, if customer "X"
                            // is in HT and the row renames it to "Y" while another HT customer is
                            // named "Y", the row fails.
                            if (!string.IsNullOrWhiteSpace(item.companyName))
                            {
                                var buId = listups.Where(s => s.Name == BUName).Select(s => s.Id).FirstOrDefault();//业务线ID
                                var listCompanyName = sqlContext.Queryable<CUS_Customer>().Where(w => w.BusinessDivision == buId && w.CompanyName == item.companyName).Count();
                                if (listCompanyName > 0 && InputCUS_Customer.CompanyName != item.companyName)
                                {
                                    return ResultData.Fail("事业部：" + BUName + "，已存在分销/直供客户：" + item.companyName);
                                }
                            }

                            // The area must be a child of the area group for the effective BU (HT,
                            // PPE, AE, Cleco or Weller). For any other BU name, no area check
                            // runs.
                            if (!string.IsNullOrWhiteSpace(item.area))
                            {
                                if (BUName == "HT")
                                {
                                    var listareas = listBA_SysEnType.Where(w => w.ParentId == idParentAreaHT && w.Name == item.area).Count();
                                    if (listareas == 0)
                                    {
                                        return ResultData.Fail("事业部" + BUName + "，不存在地区/组织：" + item.area);
                                    }
                                }

                                if (BUName == "PPE")
                                {
                                    var listareas = listBA_SysEnType.Where(w => w.ParentId == idParentAreaPPE && w.Name == item.area).Count();
                                    if (listareas == 0)
                                    {
                                        return ResultData.Fail("事业部" + BUName + "，不存在地区/组织：" + item.area);
                                    }
                                }

                                if (BUName == "AE")
                                {
                                    var listareas = listBA_SysEnType.Where(w => w.ParentId == idParentAreaAE && w.Name == item.area).Count();
                                    if (listareas == 0)
                                    {
                                        return ResultData.Fail("事业部" + BUName + "，不存在地区/组织：" + item.area);
                                    }
                                }

                                if (BUName == "Cleco")
                                {
                                    var listareas = listBA_SysEnType.Where(w => w.ParentId == idParentAreaC && w.Name == item.area).Count();
                                    if (listareas == 0)
                                    {
                                        return ResultData.Fail("事业部" + BUName + "，不存在地区/组织：" + item.area);
                                    }
                                }

                                if (BUName == "Weller")
                                {
                                    var listareas = listBA_SysEnType.Where(w => w.ParentId == idParentAreaW && w.Name == item.area).Count();
                                    if (listareas == 0)
                                    {
                                        return ResultData.Fail("事业部" + BUName + "，不存在地区/组织：" + item.area);
                                    }
                                }
                            }

                            // Company nature must be one of the children of the 公司性质 parent.
                            if (!string.IsNullOrWhiteSpace(item.companyNature))
                            {
                                var listcompanyNatures = listBA_SysEnType.Where(w => w.ParentId == idParentNature && w.Name == item.companyNature).Count();
                                if (listcompanyNatures == 0)
                                {
                                    return ResultData.Fail("公司性质：" + item.companyNature + "，系统不存在！");
                                }
                            }

                            // Province and city are each matched by name alone against the whole
                            // area table. A city is therefore not checked against the province
                            // given in the same row.
                            if (!string.IsNullOrWhiteSpace(item.province))
                            {
                                var provinceList = listBA_SysArea.Where(w => w.Name == item.province).Count();
                                if (provinceList == 0)
                                {
                                    return ResultData.Fail("省份：" + item.province + "，填写错误或填写不规范！");
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.city))
                            {
                                var citiesList = listBA_SysArea.Where(w => w.Name == item.city).Count();
                                if (citiesList == 0)
                                {
                                    return ResultData.Fail("城市：" + item.city + "，填写错误或填写不规范！");
                                }
                            }
                            // decimalValue only receives TryParse output and is never read. The
                            // stored values are converted again later with Convert.ToDecimal,
                            // which parses with the same current-culture number rules, so a value
                            // that passes here also converts there.
                            decimal decimalValue = default;
                            if (!string.IsNullOrWhiteSpace(item.fundAmount))
                            {
                                if (!decimal.TryParse(item.fundAmount, out decimalValue))
                                {
                                    return ResultData.Fail("注册资金：" + item.fundAmount + "，填写错误！");
                                }
                            }

                            // Dealer type is checked against the group for the BU. HT and PPE use
                            // the HT/PPE group, AE uses AUTO, and Cleco, Weller and Apex all use
                            // the CWA group. Other BU names are not checked.
                            if (!string.IsNullOrWhiteSpace(item.dealerType))
                            {
                                if (BUName == "HT" || BUName == "PPE")
                                {
                                    var listdealerTypes = listBA_SysEnType.Where(w => w.ParentId == idParentHTPPE && w.Name == item.dealerType).Count();
                                    if (listdealerTypes == 0)
                                    {
                                        return ResultData.Fail("事业部" + BUName + "，不存在经销商类型：" + item.dealerType);
                                    }
                                }
                                if (BUName == "AE")
                                {
                                    var listdealerTypes = listBA_SysEnType.Where(w => w.ParentId == idParentAUTO && w.Name == item.dealerType).Count();
                                    if (listdealerTypes == 0)
                                    {
                                        return ResultData.Fail("事业部" + BUName + "不存在经销商类型：" + item.dealerType);
                                    }
                                }
                                if (BUName == "Cleco")
                                {
                                    var listdealerTypes = listBA_SysEnType.Where(w => w.ParentId == idParentCWA && w.Name == item.dealerType).Count();
                                    if (listdealerTypes == 0)
                                    {
                                        return ResultData.Fail("事业部：Cleco，不存在经销商类型：" + item.dealerType);
                                    }
                                }
                                if (BUName == "Weller")
                                {
                                    var listdealerTypes = listBA_SysEnType.Where(w => w.ParentId == idParentCWA && w.Name == item.dealerType).Count();
                                    if (listdealerTypes == 0)
                                    {
                                        return ResultData.Fail("事业部：Weller，不存在经销商类型：" + item.dealerType);
                                    }
                                }
                                if (BUName == "Apex")
                                {
                                    var listdealerTypes = listBA_SysEnType.Where(w => w.ParentId == idParentCWA && w.Name == item.dealerType).Count();
                                    if (listdealerTypes == 0)
                                    {
                                        return ResultData.Fail("事业部：Apex，不存在经销商类型：" + item.dealerType);
                                    }
                                }
                            }

                            // ASCII commas are first turned into full-width commas, so either
                            // separator splits the list. Pieces are not trimmed, so "A, B" yields
                            // "A" and " B", and " B" must match a BrandName exactly. A trailing
                            // comma produces an empty piece, which also has to match.
                            if (!string.IsNullOrWhiteSpace(item.cP_Channel))
                            {
                                var listcP_Channels = item.cP_Channel.Replace(",", "，").Split("，");//现在经营产品线（品牌）
                                foreach (var Channel in listcP_Channels)
                                {
                                    var listSFA_CompetingGood = listSFA_CompetingGoods.Where(w => w.BrandName == Channel).Count();
                                    if (listSFA_CompetingGood == 0)
                                    {
                                        return ResultData.Fail("竞品：" + Channel + "，系统不存在！");
                                    }
                                }
                            }

                            // The three amount fields must parse as plain decimals. Because
                            // DisplayText carries the cell format, a cell shown as "15%" or with a
                            // currency sign fails here.
                            if (!string.IsNullOrWhiteSpace(item.priceDiscount))
                            {
                                if (!decimal.TryParse(item.priceDiscount, out decimalValue))
                                {
                                    return ResultData.Fail("价格折扣（%）：" + item.priceDiscount + "，填写错误！");
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(item.purchaseAmount))
                            {
                                if (!decimal.TryParse(item.purchaseAmount, out decimalValue))
                                {
                                    return ResultData.Fail("首批进货额：" + item.purchaseAmount + "，填写错误！");
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(item.mixPurchaseAmount))
                            {
                                if (!decimal.TryParse(item.mixPurchaseAmount, out decimalValue))
                                {
                                    return ResultData.Fail("承诺年最低进货额：" + item.mixPurchaseAmount + "，填写错误！");
                                }
                            }

                            // Contract time must parse as one DateTime under the current culture,
                            // and Convert.ToDateTime stores that same parse later.
                            if (!string.IsNullOrWhiteSpace(item.signContractTime))
                            {
                                DateTime dateValue = default;
                                if (!DateTime.TryParse(item.signContractTime, out dateValue))
                                {
                                    return ResultData.Fail("签约时间：" + item.signContractTime + "，格式填写错误！");
                                }
                            }

                            // Customer ability is validated only for AE, where each
                            // comma-separated piece must be a child of the 客户能力AUTO parent. For
                            // other BUs the cell is not checked here.
                            if (!string.IsNullOrWhiteSpace(item.custPower) && BUName == "AE")
                            {
                                var listcustPowers = item.custPower.Replace(",", "，").Split("，");//客户能力
                                foreach (var custPower in listcustPowers)
                                {
                                    var listcustPowersCount = listBA_SysEnType.Where(w => w.ParentId == idParentCustPowers && w.Name == custPower).Count();
                                    if (listcustPowersCount == 0)
                                    {
                                        return ResultData.Fail("客户能力：" + custPower + "，系统不存在！");
                                    }
                                }
                            }

                            // Level groups by BU: PPE, Cleco, Weller and Apex share one group,
                            // while AE and HT each have their own. Other BU names are not checked.
                            if (!string.IsNullOrWhiteSpace(item.level))
                            {
                                if (BUName == "PPE" || BUName == "Cleco" || BUName == "Weller" || BUName == "Apex")
                                {
                                    var listlevels = listBA_SysEnType.Where(w => w.ParentId == idParentLevelPPECWA && w.Name == item.level).Count();
                                    if (listlevels == 0)
                                    {
                                        return ResultData.Fail("事业部：" + BUName + "，不存在客户级别：" + item.level);
                                    }
                                }
                                if (BUName == "AE")
                                {
                                    var listlevels = listBA_SysEnType.Where(w => w.ParentId == idParentLevelAUTO && w.Name == item.level).Count();
                                    if (listlevels == 0)
                                    {
                                        return ResultData.Fail("事业部：" + BUName + "，不存在客户级别：" + item.level);
                                    }
                                }
                                if (BUName == "HT")
                                {
                                    var listlevels = listBA_SysEnType.Where(w => w.ParentId == idParentLevelHT && w.Name == item.level).Count();
                                    if (listlevels == 0)
                                    {
                                        return ResultData.Fail("事业部：" + BUName + "，不存在客户级别：" + item.level);
                                    }
                                }
                            }
                            // Business type is validated only when the effective BU is HT.
                            if (!string.IsNullOrWhiteSpace(item.businessType) && BUName == "HT")
                            {
                                var listbusinessTypes = listBA_SysEnType.Where(w => w.ParentId == idParentTypeHT && w.Name == item.businessType).Count();
                                if (listbusinessTypes == 0)
                                {
                                    return ResultData.Fail("事业部：" + BUName + "，不存在业务分类：" + item.businessType);
                                }
                            }

                            // Customer type accepts only 新 or 老, which are later stored as true
                            // and false.
                            if (!string.IsNullOrWhiteSpace(item.custType))
                            {
                                if (item.custType != "新" && item.custType != "老")
                                {
                                    return ResultData.Fail("客户类型（新/老）只能为“新”或“老”！");
                                }
                            }

                            // Funnel state and visit stage are both validated against the same
                            // DV_VisitStage names.
                            if (!string.IsNullOrWhiteSpace(item.funnelState))
                            {
                                var listfunnelStates = listDV_VisitStage.Where(w => w.Name == item.funnelState).Count();
                                if (listfunnelStates == 0)
                                {
                                    return ResultData.Fail("漏斗状态：" + item.funnelState + "，系统不存在！");
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(item.visitStage))
                            {
                                var listvisitStages = listDV_VisitStage.Where(w => w.Name == item.visitStage).Count();
                                if (listvisitStages == 0)
                                {
                                    return ResultData.Fail("拜访阶段：" + item.visitStage + "，系统不存在！");
                                }
                            }

                            #endregion
                        }
                        else
                        {
                            return ResultData.Fail("编号：" + item.custCode + "，客户档案不存在！");
                        }
                    }
                    #endregion

                    var idPerson = GetIdPerson();

                    var personName = listPerson.Where(e => e.IdUserActive == idPerson).Select(s => s.Name).FirstOrDefault();

                    // Write pass. At this point every row has a stored customer and every filled,
                    // checked cell has a valid value. Any lookup whose check was skipped for the
                    // BU falls back to a default Id.
                    List<CUS_Customer> listCUS_Customers = new List<CUS_Customer>();
                    foreach (var item in listInputChannelCustomerModel)
                    {

                        // This cannot be null here, because the validation pass returned for any
                        // code with no stored customer.
                        var custData = listCUS_Customer.Where(x => x.CusCode == item.custCode).FirstOrDefault();
                        var getBuId = custData.BusinessDivision;

                        // The BU name is derived the same way as in validation, so the lookups
                        // below use the same group choice as the checks did.
                        var BUName = string.IsNullOrWhiteSpace(item.BUName) ? listups.Where(s => s.Id == getBuId).FirstOrDefault().Name : item.BUName;
                        var yuanBUName = listups.Where(s => s.Id == getBuId).FirstOrDefault().BuName;

                        // A blank UserID keeps the stored rep, and a filled one resolves to that
                        // person's Id.
                        var salesId = string.IsNullOrWhiteSpace(item.salesUserId) ? custData.SalesRepresentativer : listPerson.Where(w => w.IdentityID == item.salesUserId).Select(s => s.Id).FirstOrDefault();
                        // When the rep changes, this customer's contacts that pointed at the old
                        // rep are moved to the new one. The update runs immediately for each row,
                        // ahead of the single customer update at the end.
                        if (custData.SalesRepresentativer != salesId)
                        {
                            var oldIdList = sqlContext.Queryable<CUS_Contacts>().Where(w => w.IdCustomer == custData.Id && w.SalesPersonId == custData.SalesRepresentativer).Select(s => s.Id).ToList();
                            sqlContext.Updateable<CUS_Contacts>().SetColumns(x => x.SalesPersonId == salesId).Where(x => oldIdList.Contains(x.Id)).ExecuteCommand();
                        }
                        // The BU Id comes from the role name. When the cell was blank, this
                        // resolves the stored division's name back to an Id.
                        var buId = listups.Where(s => s.Name == BUName).Select(s => s.Id).FirstOrDefault();
                        //公司性质
                        decimal? idNature = string.IsNullOrWhiteSpace(item.companyNature) ? custData.Nature : listBA_SysEnType.Where(w => w.ParentId == idParentNature && w.Name == item.companyNature).Select(s => s.Id).FirstOrDefault();
                        //系统配置表的经销商分类ID
                        var typeId = listBA_SysEnType.Where(w => w.Describe == "客户类型" && w.Name == "渠道").Select(s => s.Id).FirstOrDefault();

                        //上级分销客户
                        CUS_Customer distributorCust = null;
                        if (!string.IsNullOrWhiteSpace(item.distributor))
                        {
                            // The parent distributor is looked up by company name, only among
                            // customers of the distribution/direct-supply type.
                            distributorCust = sqlContext.Queryable<CUS_Customer>().Where(w => w.CustomerTypeId == fenTypeId && w.CompanyName == item.distributor).First();
                        }
                        // null here means no parent distributor was named or found. The SAP code,
                        // invoice date and parent Id are then kept from the stored customer.
                        //经销商HT/PPE ID，AUTO ID，CWA ID//经销商类型
                        string distributorType = string.IsNullOrWhiteSpace(item.dealerType) ? custData.DistributorType : listBA_SysEnType.Where(w => w.ParentId == (BUName == "AE" ? idParentAUTO : BUName == "HT" || BUName == "PPE" ? idParentHTPPE : idParentCWA) && w.Name == item.dealerType).Select(s => s.Id).FirstOrDefault().ToString();

                        // Level uses the same BU mapping: AE uses AUTO, HT uses HT, and anything
                        // else uses the PPE/CWA group.
                        string level = string.IsNullOrWhiteSpace(item.level) ? custData.Level : listBA_SysEnType.Where(w => w.ParentId == (BUName == "AE" ? idParentLevelAUTO : BUName == "HT" ? idParentLevelHT : idParentLevelPPECWA) && w.Name == item.level).Select(s => s.Id).FirstOrDefault().ToString();//客户级别
                        // Business type always looks under the HT group. For a non-HT BU with a
                        // filled cell there was no validation, so an unmatched name stores the
                        // string of the default Id.
                        string businessType = string.IsNullOrWhiteSpace(item.businessType) ? custData.BusinessType : listBA_SysEnType.Where(w => w.ParentId == idParentTypeHT && w.Name == item.businessType).Select(s => s.Id).FirstOrDefault().ToString();//业务类型HT
                        string competingGoods = "";
                        // The result is the matching brand Ids joined with ASCII commas. For
                        // example, brands "A，B" with Ids 3 and 7 give "3,7". Pieces with no match
                        // are dropped.
                        if (!string.IsNullOrWhiteSpace(item.cP_Channel))
                        {
                            var listcps = item.cP_Channel.Replace(",", "，").Split("，");//现在经营产品线（品牌）
                            List<decimal> listchannel = new List<decimal>();
                            foreach (var Channel in listcps)
                            {
                                var listSFA_CompetingGood = listSFA_CompetingGoods.Where(w => w.BrandName == Channel).Select(s => s.Id).FirstOrDefault();
                                if (listSFA_CompetingGood > 0)
                                {
                                    listchannel.Add(listSFA_CompetingGood);
                                }
                            }
                            if (listchannel.Count() > 0)
                            {
                                competingGoods = String.Join(",", listchannel);
                            }
                        }
                        string customerAbility = "";
                        // Each ability name is matched against all dictionary rows regardless of
                        // parent, and the first match wins. Names with no match are dropped. If
                        // none match, the stored ability becomes an empty string because the cell
                        // was not blank.
                        if (!string.IsNullOrWhiteSpace(item.custPower))
                        {
                            var listcpwrs = item.custPower.Replace(",", "，").Split("，");//客户能力
                            List<decimal> listcustPower = new List<decimal>();
                            foreach (var custPower in listcpwrs)
                            {
                                var listcs = listBA_SysEnType.Where(w => w.Name == custPower).Select(s => s.Id).FirstOrDefault();
                                if (listcs > 0)
                                {
                                    listcustPower.Add(listcs);
                                }
                            }
                            if (listcustPower.Count() > 0)
                            {
                                customerAbility = String.Join(",", listcustPower);
                            }
                        }

                        // Province and city resolve to area Ids by name, and a blank cell keeps
                        // the stored Id.
                        var province = string.IsNullOrWhiteSpace(item.province) ? custData.Province : listBA_SysArea.Where(w => w.Name == item.province).Select(s => s.Id).FirstOrDefault();//地区/省份
                        var city = string.IsNullOrWhiteSpace(item.city) ? custData.City : listBA_SysArea.Where(w => w.Name == item.city).Select(s => s.Id).FirstOrDefault();//城市
                        // If no stage name matches, 0 is used. Validation ensures a match whenever
                        // the cell is filled.
                        var FunnelStatus = string.IsNullOrWhiteSpace(item.funnelState) ? custData.FunnelStatus : listDV_VisitStage.Where(w => w.Name == item.funnelState).FirstOrDefault()?.Id ?? 0;
                        var visitStage = string.IsNullOrWhiteSpace(item.visitStage) ? custData.visitStage : listDV_VisitStage.Where(w => w.Name == item.visitStage).FirstOrDefault()?.Id ?? 0;

                        // The area group follows the BU: HT, PPE, AE and Cleco each have their own
                        // group, and every other name falls to the Weller group. Apex therefore
                        // resolves areas under Weller, even though the validation pass did not
                        // check its area.
                        var areaId = string.IsNullOrWhiteSpace(item.area) ? custData.AreaId : listBA_SysEnType.Where(w => w.Name == item.area && w.ParentId == (BUName == "HT" ? idParentAreaHT : BUName == "PPE" ? idParentAreaPPE : BUName == "AE" ? idParentAreaAE : BUName == "Cleco" ? idParentAreaC : idParentAreaW)).Select(s => s.Id).FirstOrDefault();//地区/组织

                        // Status is true for 启用 and false otherwise. Validation has already
                        // limited filled values to 启用 and 禁用.
                        var status = string.IsNullOrWhiteSpace(item.states) ? custData.Status : item.states == "启用" ? true : false;//状态 true 启用 false 禁用
                        // The entity is rebuilt in full because the bulk update below writes the
                        // assigned columns. Fields not present on the sheet, such as creator,
                        // coordinates, remarks and approval status, are copied from the stored
                        // record so they keep their values. MicrofilmId is taken straight from the
                        // cell, so a blank cell gives an empty string rather than the stored
                        // value.
                        listCUS_Customers.Add(new CUS_Customer
                        {
                            Id = custData.Id,
                            IdCreater = custData.IdCreater,//创建人管理员ID
                            Creater = custData.Creater,//创建人姓名
                            CreateTime = custData.CreateTime,//创建时间
                            Ps = custData.Ps,//备注
                            CusCode = custData.CusCode,//编号
                            CompanyName = string.IsNullOrWhiteSpace(item.companyName) ? custData.CompanyName : item.companyName,//企业名称
                            SalesRepresentativer = salesId,//销售代表的人员ID
                            BusinessDivision = buId,//事业部ID
                            AreaId = areaId,//地区/组织
                            Province = province,//省份
                            City = city,//城市
                            Address = string.IsNullOrWhiteSpace(item.address) ? custData.Address : item.address,//公司地址
                            Longtiude = custData.Longtiude,//经度
                            Latitude = custData.Latitude,//纬度
                            Tel = string.IsNullOrWhiteSpace(item.companyPhone) ? custData.Tel : item.companyPhone,//电话
                            PostCode = string.IsNullOrWhiteSpace(item.zipCode) ? custData.PostCode : item.zipCode,//邮编
                            Nature = idNature,//公司性质
                            CustomerTypeId = typeId,//经销商类型ID
                            SAPCode = distributorCust is null ? custData.SAPCode : distributorCust.SAPCode ?? "",//经销商ERP端客户号
                            OpenAccountData = distributorCust is null ? custData.OpenAccountData : distributorCust.OpenAccountData,//开发票日期
                            Distributor = distributorCust is null ? custData.Distributor : distributorCust?.Id ?? 0,//上级客户ID
                            RegisteredCapital = string.IsNullOrWhiteSpace(item.fundAmount) ? custData.RegisteredCapital : Convert.ToDecimal(item.fundAmount),//注册资金（万）
                            DistributorType = distributorType,//经销商类型HT/PPE ID，AUTO ID，CWA ID
                            LegalPerson = string.IsNullOrWhiteSpace(item.legalPerson) ? custData.LegalPerson : item.legalPerson,//法人代表
                            BusinessOwner = string.IsNullOrWhiteSpace(item.businessLeader) ? custData.BusinessOwner : item.businessLeader,//业务负责人
                            CompetingGoods = string.IsNullOrWhiteSpace(item.cP_Channel) ? custData.CompetingGoods : competingGoods,//竞品品牌线
                            PriceDiscount = string.IsNullOrWhiteSpace(item.priceDiscount) ? custData.PriceDiscount : Convert.ToDecimal(item.priceDiscount),//价格折扣（%）
                            FirstPurchaseAmount = string.IsNullOrWhiteSpace(item.purchaseAmount) ? custData.FirstPurchaseAmount : Convert.ToDecimal(item.purchaseAmount),//首批进货额（万）
                            EndYearPurchaseAmount = string.IsNullOrWhiteSpace(item.mixPurchaseAmount) ? custData.EndYearPurchaseAmount : Convert.ToDecimal(item.mixPurchaseAmount),//承诺年最低进货额（万）
                            SigningDate = string.IsNullOrWhiteSpace(item.signContractTime) ? custData.SigningDate : Convert.ToDateTime(item.signContractTime),//经销合同起止时间
                            CustomerAbility = string.IsNullOrWhiteSpace(item.custPower) ? custData.CustomerAbility : customerAbility,//客户能力
                            Level = level,//客户级别
                            BusinessType = businessType,//业务分类HT
                            BusinessMemo = string.IsNullOrWhiteSpace(item.businessDescribe) ? custData.BusinessMemo : item.businessDescribe,//业务注解
                            CustomerType = string.IsNullOrWhiteSpace(item.custType) ? custData.CustomerType : item.custType == "新" ? true : false,//客户类型
                            Status = status,//状态
                            FunnelStatus = FunnelStatus,//漏斗状态
                            visitStage = visitStage,//拜访阶段
                            ApprovalStatus = custData.ApprovalStatus,//审核状态
                            MicrofilmId = item.MicrofilmId,//微膜ID（HT）
                        });
                    }

                    // One SqlSugar update writes every merged customer, matched by primary key Id,
                    // and returns the number of affected rows.
                    int bulk = sqlContext.Updateable<CUS_Customer>(listCUS_Customers).ExecuteCommand();
                    // Any affected row gives the 导入成功 message. Zero affected rows gives the 导入失败
                    // text instead.
                    if (bulk > 0)
                    {
                        return ResultData.Success("导入成功！");
                    }
                    else
                    {
                        return ResultData.Success("导入失败！");
                    }
                }
                // Reached only when the uploaded file has zero length.
                return ResultData.Fail("请选择要导入的Excel文件");
            }
            catch (Exception ex)
            {
                // The full exception text goes to the log, while the caller receives only
                // ex.Message in a failure result.
                LogHelper.WriteLog(ex.ToString(), "导入渠道客户档案 报错");
                return ResultData.Fail(ex.Message);
            }
        }

        #endregion
    }
}
