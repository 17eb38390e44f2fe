/*
 * Updates existing distribution/direct-supply customers in bulk from an uploaded Excel sheet. The
 * upload is saved to a GUID-named file under ImportData, read back into memory, parsed from the
 * first worksheet with Syncfusion XlsIO, and the file is then deleted. Reference tables are loaded
 * once into memory. A first pass checks every row and returns a failure at the first bad row
 * before anything is written. A second pass builds complete CUS_Customer records, where a blank
 * cell keeps the stored value, moves contacts when the sales representative changes, and then
 * writes all records through one Updateable call.
 */
using HH.Dingtalk.Core;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos.CustomerDto;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HH.Project.Utils;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// 店铺控制器
    /// </summary>
    public partial class CustomerController : ControllerBase
    {
        #region 定位/组织 更新 方法

        /// <summary>
        /// 分销客户（直供）导入更新
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("UpdateDistributionExcel")]
        public object UpdateDistributionExcel(IFormFile file)
        {
            // Any exception from file I/O, Excel parsing, geocoding or the database is logged and
            // returned as a failure result carrying the exception message.
            try
            {
                // An upload of zero bytes skips all processing and returns the "please choose an
                // Excel file" failure in the else branch.
                if (file.Length > 0)
                {
                    var fileFormat = Path.GetExtension(file.FileName);//获取文件的格式
                    // The copy keeps the uploaded extension but gets a new GUID name, so two
                    // uploads with the same original file name never overwrite each other on disk.
                    var fileFullName = Guid.NewGuid().ToString() + fileFormat;// 文件新的名字
                    string uploadPath = "/ImportData";
                    // The folder is resolved under the application's base directory, for example
                    // "<base>/ImportData".
                    var filePath = AppDomain.CurrentDomain.BaseDirectory + uploadPath;
                    //判断文件目录是否存在，不存在就创建，因为用VS调代码的话，你保存的地方如果你保存的路径是不存在的就会出现错误
                    if (!Directory.Exists(filePath))
                    {
                        Directory.CreateDirectory(filePath);
                    }
                    string path = filePath + "/" + fileFullName;
                    // 复制文件，path为复制的目录下带有文件才code名称的路径
                    using (var stream = new FileStream(path, FileMode.Create))
                    {
                        // The using block closes the write stream here, before the same path is
                        // reopened for reading below.
                        file.CopyTo(stream);
                    }
                    /*上面的都是复制文件到我们的电脑上去*/
                    FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                    // The whole file is loaded into a byte array, so the workbook is parsed from a
                    // MemoryStream rather than from the disk file, which is deleted after parsing.
                    byte[] bytes = new byte[fileStream.Length];
                    fileStream.Read(bytes, 0, bytes.Length);
                    fileStream.Close();
                    // memoryStream 是内存流
                    Stream memoryStream = new MemoryStream(bytes);
                    // Registers the code-page encodings that .NET Core does not provide by
                    // default, so they are available to the workbook reader.
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    //创建一个excel引擎
                    ExcelEngine excelEngine = new ExcelEngine();
                    //读取客户端上传文件
                    IWorkbook workbook = excelEngine.Excel.Workbooks.Open(memoryStream);
                    //默认打开第一个sheet
                    IWorksheet worksheet = workbook.Worksheets[0];
                    // Each row becomes one InputDistributionCustomerModel with every value held as
                    // trimmed text; conversion to ids, dates and flags happens only in the write
                    // pass.
                    var models = new List<InputDistributionCustomerModel>();
                    // Row 1 is treated as the header. R is 1-based and runs from row 2 through
                    // worksheet.Rows.Length. Columns are read by fixed position 1 to 16, so the
                    // sheet's column order must match this layout exactly.
                    for (var R = 2; R <= worksheet.Rows.Length; R++)
                    {
                        // DisplayText returns the cell as Excel formats it, so dates and numbers
                        // arrive as their displayed strings, for example an open-account date
                        // shown as "2021/3/5".
                        var model = new InputDistributionCustomerModel
                        {
                            SN = worksheet[R, 1].DisplayText.Trim(),
                            custCode = worksheet[R, 2].DisplayText.Trim(),
                            companyName = worksheet[R, 3].DisplayText.Trim(),
                            sales = worksheet[R, 4].DisplayText.Trim(),
                            salesUserId = worksheet[R, 5].DisplayText.Trim(),
                            BUName = worksheet[R, 6].DisplayText.Trim(),
                            area = worksheet[R, 7].DisplayText.Trim(),
                            companyPhone = worksheet[R, 8].DisplayText.Trim(),
                            province = worksheet[R, 9].DisplayText.Trim(),
                            city = worksheet[R, 10].DisplayText.Trim(),
                            address = worksheet[R, 11].DisplayText.Trim(),
                            zipCode = worksheet[R, 12].DisplayText.Trim(),
                            companyNature = worksheet[R, 13].DisplayText.Trim(),
                            SAPNumber = worksheet[R, 14].DisplayText.Trim(),
                            openAccountTime = worksheet[R, 15].DisplayText.Trim(),
                            states = worksheet[R, 16].DisplayText.Trim()
                        };
                        // Rows whose first column (SN) is blank are dropped. This removes trailing
                        // empty rows, but it also ignores a row that has a customer code and no
                        // SN.
                        if (model.SN.Trim() != "")
                        {
                            models.Add(model);
                        }
                    }
                    // After this point all work uses the models list in memory.
                    System.IO.File.Delete(path);
                    // The enum types, areas, persons, roles and departments are fetched whole so
                    // that each per-row check below is an in-memory LINQ lookup instead of a
                    // query.
                    var sqlContext = AllCore.sqlContext;
                    var enTypes = sqlContext.Queryable<BA_SysEnType>().ToList();
                    var areaData = sqlContext.Queryable<BA_SysArea>().ToList();
                    var persons = sqlContext.Queryable<OR_Person>().ToList();
                    var roles = sqlContext.Queryable<AC_SysRoles>().ToList();
                    var departments = sqlContext.Queryable<OR_Department>().ToList();
                    var repeatCustomers = new List<RepeatCustomerModel>();
                    var numbers = new List<string>();
                    var custNames = new List<string>();
                    // Each parent entry is found by matching both Describe and Name. Its Id then
                    // scopes the child lookups, so a company nature or area name only counts if it
                    // is a child of the right parent.
                    var idParentNature = enTypes.
                    Where(w => w.Describe == "公司性质" && w.Name == "公司性质").
                    Select(s => s.Id).FirstOrDefault();
                    // Each business division has its own area/organisation list. These five parent
                    // ids select the list that an imported area name must belong to.
                    var idParentAreaHT = enTypes.
                    Where(w => w.Describe == "地区/组织HT" && w.Name == "地区/组织HT").
                    Select(s => s.Id).FirstOrDefault();
                    var idParentAreaPPE = enTypes.
                    Where(w => w.Describe == "地区/组织PPE" && w.Name == "地区/组织PPE").
                    Select(s => s.Id).FirstOrDefault();
                    var idParentAreaAE = enTypes.
                    Where(w => w.Describe == "地区/组织AE" && w.Name == "地区/组织AE").
                    Select(s => s.Id).FirstOrDefault();
                    var idParentAreaC = enTypes.
                    Where(w => w.Describe == "地区/组织Cleco" && w.Name == "地区/组织Cleco").
                    Select(s => s.Id).FirstOrDefault();
                    var idParentAreaW = enTypes.
                    Where(w => w.Describe == "地区/组织Weller" && w.Name == "地区/组织Weller").
                    Select(s => s.Id).FirstOrDefault();
                    // Only customers of this type are loaded, so a code belonging to another
                    // customer type is reported as not found.
                    var typeId1 = enTypes.
                    Where(w => w.Describe == "客户类型" && w.Name == "分销/直供").
                    Select(s => s.Id).FirstOrDefault();
                    var custDatas = sqlContext.Queryable<CUS_Customer>().Where(w => w.CustomerTypeId == typeId1).ToList();
                    //一行一行的去读数据
                    foreach (var item in models)
                    {
                        var custData = custDatas.Where(w => w.CusCode == item.custCode).FirstOrDefault();
                        if (custData != null)
                        {
                            // This is the effective division name: the sheet value when given,
                            // otherwise the name of the role stored as the customer's current
                            // BusinessDivision. The duplicate-name and area checks use it.
                            var BUName = string.IsNullOrWhiteSpace(item.BUName) ? roles.Where(w => w.Id == custData.BusinessDivision).FirstOrDefault().Name : item.BUName;
                            if (!string.IsNullOrWhiteSpace(item.states))
                            {
                                // Only these two exact strings are accepted. Any other non-blank
                                // status aborts the whole import.
                                if (item.states == "启用" || item.states == "禁用") { }
                                else
                                {
                                    return ResultData.Fail("客户状态：" + item.states + "，不是【启用/禁用】中的任何一种！");
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.salesUserId))
                            {
                                // The sales UserID is matched against the person's Number, not the
                                // Id. The write pass later stores the matching Id.
                                if (persons.Where(w => w.Number == item.salesUserId).Count() == 0)
                                {
                                    return ResultData.Fail("销售代表UserID：" + item.salesUserId + "，系统无法识别！");
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.BUName))
                            {
                                if (roles.Where(w => w.Name == item.BUName).Count() == 0)
                                {
                                    return ResultData.Fail("事业部：" + item.BUName + "，系统不存在！");
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.companyName))
                            {
                                // The company name must be unique within the effective division
                                // among distribution customers. If customer A is already named
                                // "X", re-importing "X" for A passes, but renaming customer B in
                                // the same division to "X" fails.
                                var buId = roles.Where(s => s.Name == BUName).Select(s => s.Id).FirstOrDefault();
                                var nameCount = custDatas.Where(s => s.BusinessDivision == buId && s.CompanyName == item.companyName).Count();
                                if (nameCount > 0 && custData.CompanyName != item.companyName)
                                {
                                    return ResultData.Fail("事业部：" + BUName + "，已存在分销/直供客户：" + item.companyName);
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.province))
                            {
                                // Province and city are matched by area Code here. The write pass
                                // stores the matching area Id.
                                if (areaData.Where(w => w.Code == item.province).Count() == 0)
                                {
                                    return ResultData.Fail("省份：" + item.province + "，填写错误或填写不规范，无法识别！");
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(item.city))
                            {
                                if (areaData.Where(w => w.Code == item.city).Count() == 0)
                                {
                                    return ResultData.Fail("城市：" + item.city + "，填写错误或填写不规范！");
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.companyNature))
                            {
                                // A company nature must be a child of the company-nature parent,
                                // so a name that exists only under another parent is rejected.
                                if (enTypes.Where(w => w.Name == item.companyNature && w.IdParent == idParentNature).Count() == 0)
                                {
                                    return ResultData.Fail("公司性质：" + item.companyNature + "，系统不存在！");
                                }
                            }
                            // The area is checked against the list of the effective division. A
                            // division name other than the five handled below skips the area check
                            // entirely.
                            if (!string.IsNullOrWhiteSpace(item.area))
                            {
                                if (BUName == "HT")
                                {

                                    if (enTypes.Where(w => w.Name == item.area && w.IdParent == idParentAreaHT).Count() == 0)
                                    {

                                        return ResultData.Fail("事业部" + BUName + "，不存在地区/组织：" + item.area);
                                    }
                                }
                                if (BUName == "PPE")
                                {
                                    if (enTypes.Where(w => w.Name == item.area && w.IdParent == idParentAreaPPE).Count() == 0)
                                    {
                                        return ResultData.Fail("事业部" + BUName + "，不存在地区/组织：" + item.area);
                                    }
                                }
                                if (BUName == "AE")
                                {
                                    if (enTypes.Where(w => w.Name == item.area && w.IdParent == idParentAreaAE).Count() == 0)
                                    {
                                        return ResultData.Fail("事业部" + BUName + "，不存在地区/组织：" + item.area);
                                    }
                                }
                                if (BUName == "Cleco")
                                {
                                    if (enTypes.Where(w => w.Name == item.area && w.IdParent == idParentAreaC).Count() == 0)
                                    {
                                        return ResultData.Fail("事业部" + BUName + "，不存在地区/组织：" + item.area);
                                    }
                                }
                                if (BUName == "Weller")
                                {
                                    if (enTypes.Where(w => w.Name == item.area && w.IdParent == idParentAreaW).Count() == 0)
                                    {
                                        return ResultData.Fail("事业部" + BUName + "，不存在地区/组织：" + item.area);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An unknown customer code stops the import during validation, so no
                            // row from the file is written.
                            return ResultData.Fail("编号：" + item.custCode + "，客户档案不存在！");
                        }
                    }
                    /************正式的数据**写入开始**************/
                    DateTime thisTime = DateTime.Now;
                    var createer = 0m;
                    var createerName = "";
                    createer = GetIdPerson();
                    createerName = persons.Where(n => n.Id == createer).Select(s => s.Name).FirstOrDefault();
                    // By this point every row has passed validation, so these lookups assume the
                    // customer and every referenced name resolve.
                    var updateData = new List<CUS_Customer>();
                    foreach (var item in models)
                    {
                        var getBuId = custDatas.Where(w => w.CusCode == item.custCode).FirstOrDefault().BusinessDivision;
                        var BUName = string.IsNullOrWhiteSpace(item.BUName) ? roles.Where(w => w.Id == getBuId).FirstOrDefault().Name : item.BUName;
                        var custData = custDatas.Where(w => w.CusCode == item.custCode).FirstOrDefault();
                        // When the sheet leaves the sales UserID blank, salesId stays the stored
                        // representative and the contact reassignment below does not run.
                        var salesId = string.IsNullOrWhiteSpace(item.salesUserId) ? custData.SalesRepresentativer : persons.Where(w => w.Number == item.salesUserId).Select(s => s.Id).FirstOrDefault();
                        // When the representative changes, only contacts of this customer that
                        // were assigned to the old representative move to the new one; contacts of
                        // other salespeople are left alone. This executes immediately for each
                        // row, ahead of the batch customer update.
                        if (custData.SalesRepresentativer != salesId)
                        {
                            var oldIdList = sqlContext.Queryable<CUS_Contacts>().
                            Where(s => s.IdCustomer == custData.Id && s.SalesPersonId == custData.SalesRepresentativer).
                            Select(s => s.Id).ToList();
                            var updCont = sqlContext.Updateable<CUS_Contacts>().
                            SetColumns(x => x.SalesPersonId == salesId).Where(x => (oldIdList.Contains(x.Id))).
                            ExecuteCommand();
                        }
                        // The division name is resolved back to a role Id. With a blank sheet
                        // value, this round-trips to the stored division.
                        var BusinessDivision = roles.Where(w => w.Name == BUName).Select(s => s.Id).FirstOrDefault();
                        var Nature = string.IsNullOrWhiteSpace(item.companyNature) ? custData.Nature : enTypes.Where(w => w.Name == item.companyNature && w.IdParent == idParentNature).Select(s => s.Id).FirstOrDefault();
                        // Coordinates are recomputed for every row, from the new address when
                        // given, otherwise from the stored address, even when the address did not
                        // change.
                        var geoPoint = string.IsNullOrWhiteSpace(item.address) ? Distance.GetLongLatByAddress(custData.Address) : Distance.GetLongLatByAddress(item.address);
                        var customerTypeId = enTypes.Where(w => w.Describe == "客户类型" && w.Name == "分销/直供").Select(s => s.Id).FirstOrDefault();
                        var province = string.IsNullOrWhiteSpace(item.province) ? custData.Province : areaData.Where(w => w.Code == item.province).Select(s => s.Id).FirstOrDefault();
                        var city = string.IsNullOrWhiteSpace(item.city) ? custData.City : areaData.Where(w => w.Code == item.city).Select(s => s.Id).FirstOrDefault();
                        // The parent list is chosen by division, and any name other than HT, PPE,
                        // AE or Cleco falls to the Weller list. For example, division "HT" with
                        // area "East" resolves to the child of idParentAreaHT named "East".
                        var AreaId = string.IsNullOrWhiteSpace(item.area) ? custData.AreaId : enTypes.Where(w => w.Name == item.area && w.IdParent == (BUName == "HT" ? idParentAreaHT : BUName == "PPE" ? idParentAreaPPE : BUName == "AE" ? idParentAreaAE : BUName == "Cleco" ? idParentAreaC : idParentAreaW)).Select(s => s.Id).FirstOrDefault();

                        // A blank status keeps the stored flag. "启用" maps to true, and any other
                        // value, which after validation can only be "禁用", maps to false.
                        var Status = string.IsNullOrWhiteSpace(item.states) ? custData.Status : (item.states == "启用" ? true : false);
                        DateTime? openAccountData = null;
                        // A blank date keeps the stored one. A non-blank value that
                        // DateTime.TryParse rejects under the current culture leaves
                        // openAccountData null, and that null is written.
                        if (!string.IsNullOrWhiteSpace(item.openAccountTime))
                        {
                            if (DateTime.TryParse(item.openAccountTime, out DateTime result))
                            {
                                openAccountData = result;
                            }
                        }
                        else
                        {
                            openAccountData = custData.OpenAccountData;
                        }
                        // Every column is set explicitly. Fields the sheet does not carry, such as
                        // creator, create time, Ps, code, customer type and approval status, are
                        // copied from the stored row so that the full-row update keeps them.
                        updateData.Add(new CUS_Customer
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
                            Province = province,
                            City = city,
                            Address = string.IsNullOrWhiteSpace(item.address) ? custData.Address : item.address,
                            Longtiude = geoPoint?.longitude ?? "",
                            Latitude = geoPoint?.latitude ?? "",
                            Tel = string.IsNullOrWhiteSpace(item.companyPhone) ? custData.Tel : item.companyPhone,
                            PostCode = string.IsNullOrWhiteSpace(item.zipCode) ? custData.PostCode : item.zipCode,
                            Nature = Nature,
                            SAPCode = string.IsNullOrWhiteSpace(item.SAPNumber) ? custData.SAPCode : item.SAPNumber,
                            CustomerTypeId = custData.CustomerTypeId,
                            OpenAccountData = openAccountData,
                            Status = Status,
                            ApprovalStatus = custData.ApprovalStatus
                        });
                    }
                    // All built records are sent in one update call, and i is the affected-row
                    // count it reports.
                    var i = sqlContext.Updateable(updateData).ExecuteCommand();
                    if (i > 0)
                    {
                        // The log records how many rows were changed.
                        LogHelper.WriteLog("修改成功：" + i.ToString(), "分销客户导入更新");
                        return ResultData.Success("导入成功！");
                    }
                    else
                    {
                        // A zero count returns the import-failed message, using ResultData.Success
                        // as the wrapper.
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
                // The full exception text goes to the log, while the caller only receives
                // ex.Message.
                LogHelper.WriteLog(ex.ToString(), "分销客户导入更新 报错");
                return ResultData.Fail(ex.Message);
            }
        }

        #endregion 定位/组织修改
    }
}
