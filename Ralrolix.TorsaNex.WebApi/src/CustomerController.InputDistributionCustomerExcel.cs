/*
 * Imports customer records from an uploaded Excel sheet. The upload is saved under a unique name
 * in an ImportData folder beside the application, read into memory, parsed with Syncfusion XlsIO
 * into one model per data row, and the saved file is then deleted. Reference tables (type entries,
 * areas, persons, roles, departments and customers of the type found at 106) are loaded once and
 * every check runs in memory against them. Per-row field problems stop the import at once, while
 * already-existing codes, duplicate company names and duplicate codes are collected across all
 * rows and reported afterwards. Only when every check passes are all rows inserted together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HH.Dingtalk.Core;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos.CustomerDto;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Syncfusion.XlsIO;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// 客户管理
    /// </summary>
    public partial class CustomerController : ControllerBase
    {
        /// <summary>
        /// Takes one multipart file and returns a result object from ResultData, either Success or
        /// Fail with a message.
        /// </summary>
        [HttpPost]
        [Route("InputDistributionCustomerExcel")]
        public object InputDistributionCustomerExcel(IFormFile file)
        {
            try
            {
                // A zero-length upload falls through to the message at the end; a missing file
                // throws, and the catch block turns that into a Fail carrying the exception
                // message.
                if (file.Length > 0)
                {
                    //设置别名方便 调用-- 它们是固定的数据
                    decimal typeId1 = 0;//客户类型(分销/直供)
                    // These ids start at 0 and are filled from the type table at 116-121; if no
                    // matching entry exists, FirstOrDefault leaves them at 0.
                    decimal idParentNature = 0;//公司性质
                    decimal idParentAreaHT = 0;//地区/组织HT
                    decimal idParentAreaPPE = 0;//地区/组织PPE
                    decimal idParentAreaAE = 0;//地区/组织AE
                    decimal idParentAreaC = 0;//地区/组织Cleco
                    decimal idParentAreaW = 0;//地区/组织Weller
                    decimal idPerson = 0;//当前登录人
                    // Only the extension is kept from the client's name, and a new GUID forms the
                    // stored name, so concurrent uploads never write to the same file.
                    string extension = Path.GetExtension(file.FileName);
                    string fileName = Guid.NewGuid().ToString() + extension;//文件名

                    ////1.存储文件到指定目录
                    string dir = "/ImportData";
                    // The folder is resolved against the application base directory, so for a base
                    // of /app/ the path becomes /app//ImportData.
                    string path = AppDomain.CurrentDomain.BaseDirectory + dir;
                    //判断是否存在目录，没有就创建
                    if (!Directory.Exists(path))
                    {
                        // Creating the folder on demand lets the first import run without any
                        // setup.
                        Directory.CreateDirectory(path);
                    }
                    //拼接文件地址
                    string filePath = path + "/" + fileName;
                    //读取文件信息，存储起来
                    using (var stream = new FileStream(filePath, FileMode.Create))
                    {
                        // The upload is written to disk in full and the stream is disposed before
                        // the same path is reopened for reading below.
                        file.CopyTo(stream);
                    }
                    //2.读取文件到流中（使用FileStream）
                    FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    // The buffer is sized to the whole file, so the sheet is opened from memory
                    // rather than from the file on disk.
                    byte[] bytes = new byte[fileStream.Length];
                    fileStream.Read(bytes, 0, bytes.Length);
                    fileStream.Close();
                    // Because the workbook reads from this memory copy, the disk file no longer
                    // has to exist once the rows are extracted.
                    var strMs = new MemoryStream(bytes);
                    //程序中报错System.NotSupportedException:“No data is available for encoding 936. For information on defining a custom encoding, see the documentation for the Encoding.RegisterProvider method.”
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    // The first worksheet is the only one read; any further sheets in the workbook
                    // are ignored.
                    ExcelEngine excelEngine = new ExcelEngine();
                    IWorkbook workbook = excelEngine.Excel.Workbooks.Open(strMs);
                    IWorksheet worksheet = workbook.Worksheets[0];
                    //循环行数 从第2行开始
                    List<InputDistributionCustomerModel> list = new List<InputDistributionCustomerModel>();
                    // Row 1 is treated as a header. Each later row up to worksheet.Rows.Length is
                    // read, and columns 1 to 15 must follow the fixed order assigned below.
                    for (int row = 2; row <= worksheet.Rows.Length; row++)
                    {
                        // DisplayText returns the formatted text shown in the cell, so numbers and
                        // dates arrive as strings exactly as displayed and are trimmed here.
                        InputDistributionCustomerModel dto = new InputDistributionCustomerModel
                        {
                            SN = worksheet[row, 1].DisplayText.Trim(),//SN
                            custCode = worksheet[row, 2].DisplayText.Trim(),//客户编号
                            companyName = worksheet[row, 3].DisplayText.Trim(),//公司名称
                            sales = worksheet[row, 4].DisplayText.Trim(),//销售代表
                            salesUserId = worksheet[row, 5].DisplayText.Trim(),//销售代表UserId
                            BUName = worksheet[row, 6].DisplayText.Trim(),//BU名称
                            area = worksheet[row, 7].DisplayText.Trim(),//地区/组织
                            companyPhone = worksheet[row, 8].DisplayText.Trim(),//公司电话
                            province = worksheet[row, 9].DisplayText.Trim(),//省
                            city = worksheet[row, 10].DisplayText.Trim(),//市
                            address = worksheet[row, 11].DisplayText.Trim(),//地址
                            zipCode = worksheet[row, 12].DisplayText.Trim(),//邮编
                            companyNature = worksheet[row, 13].DisplayText.Trim(),//公司性质
                            SAPNumber = worksheet[row, 14].DisplayText.Trim(),//SAP编号
                            openAccountTime = worksheet[row, 15].DisplayText.Trim()//开户时间
                        };
                        // A row whose SN cell is blank is skipped entirely. Trailing empty rows
                        // are dropped this way, and so is any filled row that lacks an SN.
                        if (dto.SN.Trim() != "")
                        {
                            list.Add(dto);
                        }
                    }
                    // The uploaded copy is removed after parsing.
                    System.IO.File.Delete(filePath);//删除服务器上面的文件

                    // Every reference table below is pulled from the database in full once, so
                    // each per-row lookup that follows is an in-memory LINQ query.
                    var db = AllCore.sqlContext;//数据处理
                    //客户类型
                    var typeDto = db.Queryable<BA_SysEnType>().ToList();
                    var typeBA_SysArea = db.Queryable<BA_SysArea>().ToList();
                    typeId1 = typeDto.Where(w => w.Describe == "客户类型" && w.Name == "分销/直供").Select(s => s.Id).FirstOrDefault();//客户类型--分销/直供
                    // Only customers whose type id matches the one found at 106 are loaded, so the
                    // existing-record check at 203 ignores customers of any other type.
                    var typeCUS_Customer = db.Queryable<CUS_Customer>().Where(w => w.CustomerTypeId == typeId1).ToList();//查询客户档案--用于后续筛选
                    var typeOR_Person = db.Queryable<OR_Person>().ToList();//查询人员--用于后续筛选
                    var typeAC_SysRoles = db.Queryable<AC_SysRoles>().ToList();//查询角色--用于后续筛选
                    var typeOR_Department = db.Queryable<OR_Department>().ToList();//查询部门

                    // These three lists collect problems across all rows instead of failing on the
                    // first one, so a single response can name every offending company or code.
                    List<RepeatCustomerModel> repeatList = new List<RepeatCustomerModel>();
                    List<string> listMsgRepeatX = new List<string>();
                    List<string> listMsgCustCodeProblem = new List<string>();

                    // Each parent id below marks the type entry whose children are the allowed
                    // values: company natures, or the areas of one business unit.
                    idParentNature = typeDto.Where(w => w.Describe == "公司性质" && w.Name == "公司性质").Select(s => s.Id).FirstOrDefault();//公司性质
                    idParentAreaHT = typeDto.Where(w => w.Describe == "地区/组织HT" && w.Name == "地区/组织HT").Select(s => s.Id).FirstOrDefault();//地区/组织-HT
                    idParentAreaPPE = typeDto.Where(w => w.Describe == "地区/组织PPE" && w.Name == "地区/组织PPE").Select(s => s.Id).FirstOrDefault();//地区/组织-PPE
                    idParentAreaAE = typeDto.Where(w => w.Describe == "地区/组织AE" && w.Name == "地区/组织AE").Select(s => s.Id).FirstOrDefault();//地区/组织-AE
                    idParentAreaC = typeDto.Where(w => w.Describe == "地区/组织Cleco" && w.Name == "地区/组织Cleco").Select(s => s.Id).FirstOrDefault();//地区/组织-Cleco
                    idParentAreaW = typeDto.Where(w => w.Describe == "地区/组织Weller" && w.Name == "地区/组织Weller").Select(s => s.Id).FirstOrDefault();//地区/组织-Weller
                    //校验数据
                    foreach (var item in list)
                    {
                        //客户编号
                        if (string.IsNullOrWhiteSpace(item.custCode) && !string.IsNullOrWhiteSpace(item.SN))
                        {
                            // The per-row checks return at the first failure, so only the earliest
                            // problem in sheet order is reported, and nothing is inserted.
                            return ResultData.Fail("客户编号不可为空！");
                        }
                        //公司名称
                        if (string.IsNullOrWhiteSpace(item.companyName) && !string.IsNullOrWhiteSpace(item.SN))
                        {
                            return ResultData.Fail("公司名称不可为空！");
                        }
                        //销售代表
                        if (string.IsNullOrWhiteSpace(item.sales) && !string.IsNullOrWhiteSpace(item.SN))
                        {
                            return ResultData.Fail("销售代表不可为空！");
                        }
                        //销售代表ID
                        if (string.IsNullOrWhiteSpace(item.salesUserId) && !string.IsNullOrWhiteSpace(item.SN))
                        {
                            return ResultData.Fail("销售代表UserID不可为空！");
                        }
                        //销售代表 所属事业部
                        if (string.IsNullOrWhiteSpace(item.BUName) && !string.IsNullOrWhiteSpace(item.SN))
                        {
                            return ResultData.Fail("事业部不可为空！");
                        }
                        //SAP编号
                        if (string.IsNullOrWhiteSpace(item.SAPNumber) && !string.IsNullOrWhiteSpace(item.SN))
                        {
                            return ResultData.Fail("SAP编号不可为空！");
                        }
                        //销售代表UserID
                        if (!string.IsNullOrWhiteSpace(item.salesUserId))
                        {
                            // The sales user id must match at least one person's M_UserID; the
                            // first such person's Id is used as the sales representative at 321.
                            var userCount = typeOR_Person.Where(w => w.M_UserID == item.salesUserId).Count();
                            if (userCount == 0)
                            {
                                return ResultData.Fail("销售代表UserID：" + item.salesUserId + "，系统无法识别！");
                            }
                        }
                        //事业部
                        if (!string.IsNullOrWhiteSpace(item.BUName))
                        {
                            // A business unit is valid when any role has a BelongBU equal to it;
                            // the first such role's Id becomes the customer's business division.
                            var roleCount = typeAC_SysRoles.Where(w => w.BelongBU == item.BUName).Count();
                            if (roleCount == 0)
                            {
                                return ResultData.Fail("事业部：" + item.BUName + "，系统不存在！");
                            }
                        }
                        //省
                        if (!string.IsNullOrWhiteSpace(item.province))
                        {
                            // Provinces are entries with IsProvInCity 0, matched by substring. Any
                            // stored name that contains the cell text passes, and the first such
                            // entry's Id is stored at 331.
                            var provinceCount = typeBA_SysArea.Where(w => w.IsProvInCity == 0 && w.Name.Contains(item.province)).Count();
                            if (provinceCount == 0)
                            {
                                return ResultData.Fail("省份：" + item.province + "，填写错误或填写不规范！");
                            }
                        }
                        //市
                        if (!string.IsNullOrWhiteSpace(item.city))
                        {
                            // Cities are checked in the same way against entries with IsProvInCity
                            // 1. There is no check that the city belongs to the province given in
                            // the same row.
                            var cLevelCount = typeBA_SysArea.Where(w => w.IsProvInCity == 1 && w.Name.Contains(item.city)).Count();
                            if (cLevelCount == 0)
                            {
                                return ResultData.Fail("城市：" + item.city + "，填写错误或填写不规范！");
                            }
                        }
                        //检测公司性质
                        if (!string.IsNullOrWhiteSpace(item.companyNature))
                        {
                            // A company nature must be an exact-name child of the nature parent
                            // found at 116.
                            var natureCount = typeDto.Where(w => w.IdParent == idParentNature && w.Name == item.companyNature).Count();
                            if (natureCount == 0)
                            {
                                return ResultData.Fail("公司性质：" + item.companyNature + "，系统不存在！");
                            }

                        }
                        // BUName is required and has been validated above, so the role lookup here
                        // finds an id before the existing-customer test.
                        var buId = typeAC_SysRoles.Where(w => w.BelongBU == item.BUName).Select(s => s.Id).FirstOrDefault();
                        //检查已存在数据
                        var cusCount = typeCUS_Customer.Where(w => w.CusCode == item.custCode && w.BusinessDivision == buId).Count();
                        if (cusCount > 0)
                        {
                            // The company name, not the code, is what gets recorded, and each name
                            // only once, so two clashing rows with one company name produce one
                            // entry in the message.
                            var cusHasAD = listMsgCustCodeProblem.Where(w => w == item.companyName).Count() == 0;
                            if (cusHasAD)
                            {
                                listMsgCustCodeProblem.Add(item.companyName);
                            }
                        }
                        //重复公司
                        var repeatCount = list.Where(w => w.companyName == item.companyName && w.BUName == item.BUName).Count();
                        if (repeatCount > 1)
                        {
                            // Deduplication prevents the second row of a pair from adding the same
                            // company and business unit again.
                            var repeatHasList = repeatList.Where(w => w.company == item.companyName && w.buName == item.BUName).Count() == 0;
                            if (repeatHasList)
                            {
                                repeatList.Add(new RepeatCustomerModel()
                                {
                                    company = item.companyName,
                                    buName = item.BUName
                                });
                            }
                        }
                        //检测重复编号
                        var checkCustCode = list.Where(w => w.custCode == item.custCode).Count();
                        // Customer codes must be unique within the sheet whatever the business
                        // unit. If "C001" appears on three rows, the count is 3 and "C001" is
                        // listed once.
                        if (checkCustCode > 1)
                        {
                            var checkCustList = listMsgRepeatX.Contains(item.custCode);
                            if (!checkCustList)
                            {
                                listMsgRepeatX.Add(item.custCode);
                            }
                        }
                        //地区/组织
                        if (!string.IsNullOrWhiteSpace(item.area))
                        {
                            //HT
                            if (item.BUName == "HT")
                            {
                                // An area is accepted when a child of that unit's area parent has
                                // the same name, compared case-insensitively. A business unit
                                // outside the five named values gets no area check.
                                var areaHtCount = typeDto.Where(w => w.IdParent == idParentAreaHT && w.Name.ToUpper() == item.area.ToUpper()).Count();
                                if (areaHtCount == 0)
                                {
                                    return ResultData.Fail("事业部" + item.BUName + "，不存在地区/组织：" + item.area);
                                }
                            }
                            //ppe
                            if (item.BUName == "PPE")
                            {
                                var areaPpeCount = typeDto.Where(w => w.IdParent == idParentAreaPPE && w.Name.ToUpper() == item.area.ToUpper()).Count();
                                if (areaPpeCount == 0)
                                {
                                    return ResultData.Fail("事业部" + item.BUName + "，不存在地区/组织：" + item.area);
                                }
                            }
                            if (item.BUName == "AE")
                            {
                                var areaAeCount = typeDto.Where(w => w.IdParent == idParentAreaAE && w.Name.ToUpper() == item.area.ToUpper()).Count();
                                if (areaAeCount == 0)
                                {
                                    return ResultData.Fail("事业部" + item.BUName + "，不存在地区/组织：" + item.area);
                                }
                            }
                            if (item.BUName == "Cleco")
                            {
                                var areaClecoCount = typeDto.Where(w => w.IdParent == idParentAreaC && w.Name.ToUpper() == item.area.ToUpper()).Count();
                                if (areaClecoCount == 0)
                                {
                                    return ResultData.Fail("事业部" + item.BUName + "，不存在地区/组织：" + item.area);
                                }
                            }
                            if (item.BUName == "Weller")
                            {
                                var areaWellerCount = typeDto.Where(w => w.IdParent == idParentAreaW && w.Name.ToUpper() == item.area.ToUpper()).Count();
                                if (areaWellerCount == 0)
                                {
                                    return ResultData.Fail("事业部" + item.BUName + "，不存在地区/组织：" + item.area);
                                }
                            }
                        }
                    }

                    //判断是否存在 公司存在
                    if (listMsgCustCodeProblem.Count() != 0)
                    {
                        // The collected problems are reported in a fixed order: existing
                        // customers, then duplicate company names, then duplicate codes. Only the
                        // first non-empty group is returned.
                        var cusCustCodeProblem = string.Join("、", listMsgCustCodeProblem);
                        return ResultData.Fail("客户：“" + cusCustCodeProblem + "”，已存在，请勿重复添加！");
                    }
                    //判断是否存在 公司重复问题
                    List<string> listMsgRepeat = new List<string>();
                    foreach (var item in repeatList)
                    {
                        // Each duplicate pair becomes one phrase naming the business unit and the
                        // company, joined into one message below.
                        listMsgRepeat.Add(item.buName + "事业部的客户" + item.company + "存在多个");
                    }
                    if (listMsgRepeat.Count() != 0)
                    {
                        var cusRepeatProblem = string.Join("，", listMsgRepeat);
                        // This message is reached only if no row clashed with an existing
                        // customer.
                        return ResultData.Fail("检测到：“" + cusRepeatProblem + "”，请检查后重新导入");
                    }
                    //判断是否存在 编号重复
                    if (listMsgRepeatX.Count() != 0)
                    {
                        // Duplicate codes are reported last, so they appear only once the two
                        // earlier groups are empty.
                        var cusRepeat = string.Join("，", listMsgRepeatX);
                        return ResultData.Fail("检测到公司编号：“" + cusRepeat + "”重复存在，请检查后重新导入");
                    }

                    //当前时间
                    var dt = DateTime.Now;

                    // The importer's id comes from GetIdPerson, and the creator name is looked up
                    // in the preloaded persons. If no person has that id, the name is null.
                    idPerson = GetIdPerson();
                    // The same id and name are stamped on every inserted record, with CreateTime
                    // taken separately for each row.
                    String creater = typeOR_Person.Where(w => w.Id == idPerson).Select(s => s.Name).FirstOrDefault();

                    // Records are built in memory first and inserted together at the end, so a row
                    // that fails to map does not leave a partial import behind.
                    List<CUS_Customer> sublist = new List<CUS_Customer>();

                    //客户档案上传
                    foreach (var item in list)
                    {
                        // One log line is written per row, with its SN and the current time.
                        LogHelper.WriteLog("数据处理：" + item.SN + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "OP");
                        //销售代表查询
                        decimal postSalesRepresentativer = typeOR_Person.Where(w => w.M_UserID == item.salesUserId).Select(s => s.Id).FirstOrDefault();
                        //客户所属事业部
                        decimal businessDivision = typeAC_SysRoles.Where(w => w.BelongBU == item.BUName).Select(s => s.Id).FirstOrDefault();
                        //公司性质查询
                        decimal postNature = typeDto.Where(w => w.IdParent == idParentNature && w.Name == item.companyNature).Select(s => s.Id).FirstOrDefault();
                        //经纬度
                        var getPostLongtitude = string.IsNullOrWhiteSpace(item.address) ? null : Distance.GetLongLatByAddress(item.address);
                        //客户类型
                        decimal postCustomerTypeId = typeDto.Where(w => w.Describe == "客户类型" && w.Name == "分销/直供").Select(s => s.Id).FirstOrDefault();
                        //省
                        decimal postProvince = string.IsNullOrWhiteSpace(item.province) ? 0 : typeBA_SysArea.Where(w => w.IsProvInCity == 0 && w.Name.Contains(item.province)).Select(s => s.Id).FirstOrDefault();
                        //市
                        decimal postCity = string.IsNullOrWhiteSpace(item.city) ? 0 : typeBA_SysArea.Where(w => w.IsProvInCity == 1 && w.Name.Contains(item.city)).Select(s => s.Id).FirstOrDefault();
                        //地区/组织
                        decimal postAreaId = typeDto.Where(w => w.Name.ToUpper() == item.area.ToUpper() && w.IdParent == (item.BUName == "HT" ? idParentAreaHT : item.BUName == "PPE" ? idParentAreaPPE : item.BUName == "AE" ? idParentAreaAE : item.BUName == "Cleco" ? idParentAreaC : idParentAreaW)).Select(s => s.Id).FirstOrDefault();
                        //日期
                        DateTime? openAccountTimeNullAble = null;
                        // An opening date that is blank or cannot be parsed is stored as null
                        // rather than rejected. A cell displayed as a date string that TryParse
                        // accepts under the current culture is kept.
                        if (!string.IsNullOrWhiteSpace(item.openAccountTime))
                        {
                            if (DateTime.TryParse(item.openAccountTime, out var openDateTimeTemp))
                            {
                                openAccountTimeNullAble = openDateTimeTemp;
                            }
                        }

                        // The coordinates come from Distance.GetLongLatByAddress for a non-empty
                        // address. When there is no address or the call returns null, both
                        // coordinates are stored as empty strings.
                        sublist.Add(new CUS_Customer()
                        {
                            IdCreater = idPerson,
                            Creater = creater,
                            CreateTime = DateTime.Now,
                            Ps = false
                            ,
                            CusCode = item.custCode,
                            SalesRepresentativer = postSalesRepresentativer,
                            BusinessDivision = businessDivision,
                            AreaId = postAreaId,
                            CompanyName = item.companyName,
                            Province = postProvince,
                            City = postCity,
                            Address = item.address,
                            Longtiude = getPostLongtitude?.longitude ?? "",
                            Latitude = getPostLongtitude?.latitude ?? "",
                            Tel = item.companyPhone,
                            PostCode = item.zipCode,
                            Nature = postNature,
                            SAPCode = item.SAPNumber,
                            CustomerTypeId = postCustomerTypeId,
                            OpenAccountData = openAccountTimeNullAble,
                            Status = true,
                            ApprovalStatus = 1
                        });
                    }

                    //是否添加成功
                    int result = db.Insertable(sublist).ExecuteCommand();
                    // The insert's return value is treated as the number of rows written, and any
                    // positive count is reported as a successful import.
                    if (result > 0)
                    {
                        return ResultData.Success("导入成功！");
                    }
                    else
                    {
                        // A zero count still goes back through ResultData.Success, and only the
                        // message text differs.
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
                // Any exception is logged in full, covering file I/O, workbook parsing, database
                // access and geocoding. The caller receives only the exception message.
                HH.Project.Utils.Log.LogHelper.WriteLog(ex.ToString(), "导入分销/直供客户档案 报错");
                // Because the disk copy is deleted only at 100, an exception thrown before that
                // point leaves the saved upload in ImportData.
                return ResultData.Fail(ex.Message);
            }
        }
    }
}
