/*
 * Imports contact records from an uploaded Excel workbook. The upload is saved under an ImportData
 * folder in the application base directory, read back into memory, parsed from its first worksheet
 * into row models, and then deleted. Each row is checked against lookup lists loaded once from the
 * database (entity types, persons and roles), and the first failing row ends the request with a
 * failure message. Only when every row passes are contacts built, with ids resolved from those
 * lists, and inserted in one batch. Any exception is logged and returned as a failure.
 */
using HH.Dingtalk.Core;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils;
using HH.Project.Utils.Log;
using Ralrolix.AppBase;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos.CustomerDto;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SqlSugar;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// 客户
    /// </summary>
    public partial class CustomerController : ControllerBase
    {
        #region 联系人档案

        /// <summary>
        /// 联系人档案
        /// Excel导入
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("InputContactsExcel")]
        public object InputContactsExcel(IFormFile file)
        {
            // A null file throws at file.Length and lands in the catch below, so the caller gets
            // that exception message rather than the "choose a file" message.
            try
            {

                // 分割符
                string separator = "/";

                // An empty upload (length zero) skips all processing and returns the "choose an
                // Excel file" failure.
                if (file.Length > 0)
                {
                    #region 变量

                    // These ids start at zero and are filled later: the two parent category ids
                    // during validation, and the creator id during assembly.
                    decimal idParentDeptType = 0;
                    decimal idParentPosiType = 0;
                    decimal idPerson = 0;

                    #endregion

                    #region 读取附件

                    // 获取文件扩展名(Path得到的是系统通用格式的字符串)
                    string fileExtension = System.IO.Path.GetExtension(file.FileName);

                    // 文件夹名称, 如果为null根目录下
                    string folderName = "/ImportData";

                    // 加上一个新生成的GUID名称
                    string fileName = Guid.NewGuid().ToString() + fileExtension;

                    // 文件存储的根目录
                    string workingRootDirectory = System.AppDomain.CurrentDomain.BaseDirectory + folderName;

                    // 判断是不是存在指定目录的文件夹, 如果没有则创建(新建文件都会存储在同一个文件夹)
                    if (!Directory.Exists(workingRootDirectory))
                    {
                        // The folder is created on the first import and reused afterwards, and
                        // each upload gets a new GUID name, so uploads never overwrite each other.
                        Directory.CreateDirectory(workingRootDirectory);
                    }

                    // 拼接成文件路径(附件查看需要此根目录前面的路径)
                    string fullPath = workingRootDirectory + separator + fileName;

                    // 将文件保存至指定目录
                    using (FileStream fs = new FileStream(fullPath, FileMode.Create))
                    {
                        // The upload is written to disk in full and the stream is disposed before
                        // the file is reopened below.
                        file.CopyTo(fs);
                    }

                    // The saved file is reopened read-only, and its length sizes the byte buffer
                    // that receives its whole content.
                    FileStream fileStream = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read);

                    byte[] data = new byte[fileStream.Length];
                    fileStream.Read(data, 0, data.Length);
                    fileStream.Close();

                    // The workbook is parsed from this in-memory copy, and the file stream is
                    // already closed, so the saved file can be deleted once parsing is done.
                    Stream stream = new MemoryStream(data);

                    // 注意事项:需要打开此行, 不然有些EXCEl会报错
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    ExcelEngine excelEngine = new ExcelEngine();
                    IWorkbook workbook = excelEngine.Excel.Workbooks.Open(stream);
                    // Only the first worksheet is read, and any other sheets are ignored.
                    IWorksheet worksheet = workbook.Worksheets[0];

                    List<InputContactsModel> listExcel = new List<InputContactsModel>();
                    #region 数据存放
                    // Row 1 is treated as a header, so reading starts at row 2 and runs up to
                    // worksheet.Rows.Length. The thirteen columns have a fixed order: serial
                    // number, sales name, sales user id, division name, company name, contact
                    // name, dept type, dept description, position type, position description,
                    // landline, mobile and mail.
                    for (int z = 2; z <= worksheet.Rows.Length; z++)
                    {
                        // DisplayText is the cell's formatted text, so numbers and dates arrive as
                        // the sheet shows them, then trimmed.
                        InputContactsModel model = new InputContactsModel()
                        {
                            SN = worksheet[z, 1].DisplayText.Trim(),
                            sales = worksheet[z, 2].DisplayText.Trim(),
                            salesUserId = worksheet[z, 3].DisplayText.Trim(),
                            BUName = worksheet[z, 4].DisplayText.Trim(),
                            customerName = worksheet[z, 5].DisplayText.Trim(),
                            name = worksheet[z, 6].DisplayText.Trim(),
                            deptType = worksheet[z, 7].DisplayText.Trim(),
                            deptDescribe = worksheet[z, 8].DisplayText.Trim(),
                            positionType = worksheet[z, 9].DisplayText.Trim(),
                            positionDescribe = worksheet[z, 10].DisplayText.Trim(),
                            landline = worksheet[z, 11].DisplayText.Trim(),
                            phone = worksheet[z, 12].DisplayText.Trim(),
                            mail = worksheet[z, 13].DisplayText.Trim()
                        };
                        // A row with a blank first column is dropped, even if its other cells hold
                        // data. This is how trailing empty rows are skipped.
                        if (model.SN.Trim()!="")
                        {
                            listExcel.Add(model);
                        }
                    }
                    #endregion

                    //为了能再上傳的文件夾中刪除保留起來的excel
                    System.IO.File.Delete(fullPath);

                    #endregion

                    #region 数据验证
                    // The lookup tables are loaded once into memory so the per-row checks below
                    // run without further queries.
                    SqlSugarScope db = AllCore.sqlContext;
                    List<BA_SysEnType> allEntype = db.Queryable<BA_SysEnType>().ToList();
                    List<OR_Person> allPerson = db.Queryable<OR_Person>().ToList();
                    List<AC_SysRoles> allBU = db.Queryable<AC_SysRoles>().ToList();
                    decimal fenTypeId = allEntype.Where(w => w.Describe == "客户类型" && w.Name == "分销/直供").Select(s => s.Id).FirstOrDefault();
                
                    List<RepeatCustomerModel> listCustomer = new List<RepeatCustomerModel>();
                    List<string> BUNameAll = new List<string>();

                    // Each parent category id comes from an entity type whose Describe and Name
                    // both equal the category label. FirstOrDefault gives 0 if there is none.
                    idParentDeptType = allEntype.Where(w => w.Describe == "部门类别" && w.Name == "部门类别").Select(s => s.Id).FirstOrDefault();
                    idParentPosiType = allEntype.Where(w => w.Describe == "职位类别" && w.Name == "职位类别").Select(s => s.Id).FirstOrDefault();
                    // Validation stops at the first bad row and returns its message without a row
                    // number. Nothing is inserted, so an import succeeds only if every row is
                    // valid.
                    foreach (var item in listExcel)
                    {
                        //2.检查数据
                        if (string.IsNullOrWhiteSpace(item.BUName))
                        {
                            return ResultData.Fail("事业部不可为空！");
                        }
                        if (string.IsNullOrWhiteSpace(item.customerName))
                        {
                            return ResultData.Fail("公司名称不可为空！");
                        }
                        if (string.IsNullOrWhiteSpace(item.name))
                        {
                            return ResultData.Fail("联系人姓名不可为空！");
                        }
                        // A name is treated as Chinese if any character falls in U+4E00–U+9FA5.
                        // For example, "张 三" is rejected because it has a space, while "John
                        // Smith" passes.
                        bool isChinaName = Regex.IsMatch(item.name, @"[\u4e00-\u9fa5]");
                        if (isChinaName)
                        {
                            if (item.name.Contains(" "))
                            {
                                return ResultData.Fail("当姓名为中文时不能有空格");
                            }
                        }
                        if (string.IsNullOrWhiteSpace(item.deptType))
                        {

                            return ResultData.Fail($"部门类别不可为空！");
                        }
                        else
                        {
                            // The dept type text must exactly match the Name of an entity type
                            // described as "部门类别". Case and spelling must match the stored value.
                            int countType = allEntype.Where(w => w.Describe == "部门类别" && w.Name == item.deptType).Count();
                            if (countType == 0)
                            {
                                return ResultData.Fail($"部门类别：{item.deptType}，系统不存在！");

                            }
                        }

                        if (string.IsNullOrWhiteSpace(item.positionType))
                        {
                            return ResultData.Fail("职位类别不可为空！");
                        }
                        else
                        {
                            // Position types are checked the same way, against entity types
                            // described as "职位类别".
                            int countType = allEntype.Where(w => w.Describe == "职位类别" && w.Name == item.positionType).Count();
                            if (countType == 0)
                            {
                                return ResultData.Fail($"职位类别：{item.positionType}，系统不存在！");

                            }
                        }

                        // The mobile phone is checked only for presence. The else branch then
                        // requires the sales user id to equal some person's IdDingtalk.
                        if (string.IsNullOrWhiteSpace(item.phone))
                        {
                            return ResultData.Fail("手机号不可为空！");
                        }
                        else
                        {
                            int cusCount = allPerson.Where(w=>w.IdDingtalk==item.salesUserId).Count();
                            if (cusCount == 0)
                            {
                                return ResultData.Fail($"销售代表UserID：{item.salesUserId}，系统无法识别！");
                            }
                        }
                        // BUName was already required to be non-blank above, so this existence
                        // check by role Name runs for every row.
                        if (!string.IsNullOrWhiteSpace(item.BUName))
                        {
                            int buCount = allBU.Where(w=>w.Name==item.BUName).Count();
                            if (buCount==0)
                            {
                                return ResultData.Fail($"事业部：{item.BUName}，系统不存在！");
                            }
                        }

                        decimal buId = allBU.Where(w=>w.Name==item.BUName).Select(s=>s.Id).FirstOrDefault();
                    }

                    #endregion

                    #region 组装数据

                    // idPerson is stamped as the creator id on every contact built below.
                    idPerson = GetIdPerson();

                    // The creator name is taken from the person whose IdDingtalk equals
                    // UtilityHelper.GetAuthNameName(). It is null if no person matches.
                    string mName = allPerson.Where(w=>w.IdDingtalk== UtilityHelper.GetAuthNameName()).Select(s=>s.Name).FirstOrDefault();
                    List<CUS_Contacts> contacts = new List<CUS_Contacts>();
                    foreach (var item in listExcel)
                    {
                        // The ids are resolved with the same matches the validation used. If
                        // several records share a name, the first one wins.
                        decimal buId= allBU.Where(w => w.Name == item.BUName).Select(s => s.Id).FirstOrDefault();
                        decimal deptType = allEntype.Where(w => w.Describe == "部门类别" && w.Name == item.deptType).Select(s => s.Id).FirstOrDefault();
                        decimal positionType = allEntype.Where(w => w.Describe == "职位类别" && w.Name == item.positionType).Select(s => s.Id).FirstOrDefault();
                        // Each row runs its own database query for the customer by division id and
                        // company name. Customer existence is never validated, so an unmatched
                        // company gives IdCustomer 0 and the contact is still inserted.
                        decimal idCustomer = db.Queryable<CUS_Customer>().First(w=>w.BusinessDivision==buId && w.CompanyName==item.customerName)?.Id??0;
                        // The sales person id is guaranteed non-zero here only because validation
                        // required a matching IdDingtalk.
                        decimal mSalesPersonId= allPerson.Where(w => w.IdDingtalk == item.salesUserId).Select(s => s.Id).FirstOrDefault();
                        //关联数据
                        contacts.Add(new CUS_Contacts
                        {
                            IdCreater = idPerson,
                            Creater = mName,
                            CreateTime = DateTime.Now,
                            IdDivision = buId,
                            IdCustomer = idCustomer,
                            SalesPersonId =mSalesPersonId,
                            Name=item.name,
                            IdDeptType=deptType,
                            DeptDescribe=item.deptDescribe,
                            IdPositionType=positionType,
                            PositionDescribe=item.positionDescribe,
                            Landline=item.landline,
                            MobilePhone=item.phone,
                            Mail=item.mail,
                            State=true,
                        });
                    }
                    #endregion
                
                    #region 数据库操作
                    // All contacts go in one batch insert, and ExecuteCommand returns the number
                    // of affected rows.
                    int insertCount = db.Insertable(contacts).ExecuteCommand();

                  
                    // A count of zero, for example when no row had a serial number, takes the
                    // second branch.
                    if (insertCount > 0)
                    {
                        return ResultData.Success("导入成功！");
                    }
                    else
                    {
                        return ResultData.Success("导入失败！");
                    }

                    #endregion

                }
                else
                {
                    return ResultData.Fail("请选择要导入的Excel文件");
                }
            }
            catch (Exception ex)
            {
                // The full exception text, with its stack trace, goes to the log, while the caller
                // receives only ex.Message.
                LogHelper.WriteLog(ex.ToString(), "导入联系人档案 报错");
                return ResultData.Fail(ex.Message);
            }
        }
        #endregion
    }
}
