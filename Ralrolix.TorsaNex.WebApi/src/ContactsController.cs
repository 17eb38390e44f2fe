/*
 * ASP.NET Core POST endpoints for customer contacts: dropdown lists of department and position
 * categories, creating, editing and viewing a contact, switching its state, and reassigning sales
 * representatives in bulk from an uploaded Excel sheet. Every action works through the shared
 * AllCore.sqlContext SqlSugar client. GetIdPerson maps the logged-in user's name to an OR_Person
 * Id. That Id fills the creator fields and feeds the DataControlMethod.GetIsAdmin check.
 * Exceptions are logged with LogHelper. Most actions then return the raw exception message string,
 * while the upload action wraps it in ResultData.Fail.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using System.IO;
using Microsoft.AspNetCore.Http;
using System.Text;
using System.Text.RegularExpressions;

using SqlSugar;
using Syncfusion.XlsIO;

using HH.Project.Data;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;

using Ralrolix.TorsaNex.Dtos;
using Ralrolix.TorsaNex.Dtos.ContactsDto;

using HH.Project.Utils;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;

using Ralrolix.AppBase.Filters;
using HH.Dingtalk.Core;
using System.Linq;
using System.Security.Principal;
using Microsoft.AspNetCore.Authorization;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// All actions sit under the api/Contacts prefix and are POST-only; HHAuthIdentity is applied
    /// to the whole controller, not per action.
    /// </summary>
    [Route("api/Contacts")]
    [ApiController]
    [HHAuthIdentity]
    public class ContactsController : ControllerBase
    {
        /// <summary>
        /// 根据登录名查询当前登录人在OR_Person中的Id
        /// </summary>
        /// <returns></returns>
        public decimal GetIdPerson()
        {
            var sqlContext = AllCore.sqlContext;
            string psnNum = this.User.Identity.Name;
            // The login name is matched against OR_Person.PsnNum through a bound parameter rather
            // than string concatenation.
            List<decimal> ids = sqlContext.Ado.SqlQuery<decimal>("SELECT Id FROM  OR_Person WHERE PsnNum = @PsnNum", new { PsnNum = psnNum });
            // FirstOrDefault on a decimal list gives 0 when no person matches, so callers receive
            // 0 rather than an exception for an unknown login.
            return ids.FirstOrDefault();
        }

        /// <summary>
        /// 部门类别下拉列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("DepartmentTypeList")]
        public object DepartmentTypeList()
        {
            try
            {
                var sqlContext = AllCore.sqlContext;

                // Loads the whole BA_SysEnType table into memory; the two filters below then run
                // as LINQ to Objects, not as SQL.
                var sysEnType = sqlContext.Queryable<BA_SysEnType>().ToList();
                // Finds the parent row named 部门类别 and takes its Id, or 0 when no such row exists.
                // If several rows share that name, the first one is used.
                var deptTypeId = sysEnType.Where(w => w.Name == "部门类别").ToList().FirstOrDefault()== null ? 0: sysEnType.Where(w => w.Name == "部门类别").ToList().FirstOrDefault().Id;
                // Children are the rows whose IdParent is the parent's Id. For example, a parent
                // with Id 5 yields every row with IdParent 5 as {Id, name}. With no parent the
                // result is null rather than an empty list.
                var result = deptTypeId == 0 ? null: sysEnType.Where(w => w.IdParent == deptTypeId).Select(s => new GetDropDownListDataModel()
                {
                    Id = s.Id,
                    name = s.Name
                }).ToList();

                // The payload may be null, and it is still reported as a success.
                return ResultData.Success(result);
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteLog(ex.ToString(), "部门类别");

                // On failure the client gets a bare message string instead of a ResultData object,
                // so callers must handle both response shapes.
                return ex.Message;
            }
        }

        /// <summary>
        /// 职位类别下拉列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("PositionTypeList")]
        public object PositionTypeList()
        {
            try
            {
                var sqlContext = AllCore.sqlContext;

                // Unlike DepartmentTypeList, the name lookup is filtered in the database, and the
                // same query runs twice: once for the null test and once for the Id. The result is
                // 0 when no 职位类别 row exists.
                decimal positionTypeId = sqlContext.Queryable<BA_SysEnType>().Where(w => w.Name == "职位类别").ToList().FirstOrDefault() == null ? 0: sqlContext.Queryable<BA_SysEnType>().Where(w => w.Name == "职位类别").ToList().FirstOrDefault().Id;
                // The child filter on IdParent also runs as SQL, and the result is null when the
                // parent was not found.
                var result = positionTypeId != 0 ? sqlContext.Queryable<BA_SysEnType>().Where(w => w.IdParent == positionTypeId).Select(s => new GetDropDownListDataModel()
                {
                    Id = s.Id,
                    name = s.Name
                }).ToList(): null;

                return ResultData.Success( result );
            }
            catch (System.Exception ex)
            {
                // Only the message is logged here, not the stack trace.
                LogHelper.WriteLog(ex.Message, "职位类别");

                return ex.Message;
            }
        }


        /// <summary>
        /// 新增联系人
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("AddContacts")]
        public object AddContacts(AddContactsParamModel param)
        {
            try
            {
                var sqlContext = AllCore.sqlContext;
                decimal idDivision = param.idDivision;
                decimal idCustomer = param.idCustomer;
                string name = param.name;
                decimal deptTypeId = param.deptTypeId;
                string deptDescribe = param.deptDescribe;
                decimal positionType = param.positionType;
                string positionDescribe = param.positionDescribe;
                string landline = param.landline;
                string phone = param.phone;
                string mail = param.mail;
                // Checks run in this order and the first failure returns its message. Landline,
                // mail and both descriptions may be empty.
                if (idDivision == 0) return ResultData.Fail("请选择人员所属事业部");
                if (idCustomer == 0) return ResultData.Fail("请选择公司名称！");
                if (string.IsNullOrWhiteSpace(name)) return ResultData.Fail("请填写姓名");
                if (deptTypeId == 0) return ResultData.Fail("请选择部门类别");
                if (positionType == 0) return ResultData.Fail("请选择职位类别");                
                if (string.IsNullOrWhiteSpace(phone)) return ResultData.Fail("请填写手机号");


                // The contact inherits the customer's SalesRepresentativer. The ?. and ?? 0 turn a
                // null lookup into a SalesPersonId of 0.
                decimal  salesPersonId = sqlContext.Queryable<CUS_Customer>().First(f => f.Id == idCustomer)?.SalesRepresentativer ?? 0;
                // New contacts start with State true and PS false and get a fresh GUID as SN.
                // GetIdPerson is called twice: once for IdCreater and again inside the query for
                // the creator's display name, which is null when no person matches.
                CUS_Contacts CC = new CUS_Contacts()
                {
                    PS = false,
                    IdCreater = GetIdPerson(),
                    Creater = sqlContext.Queryable<OR_Person>().Where(w => w.Id == GetIdPerson()).Select(s => s.Name).ToList().FirstOrDefault(),
                    CreateTime = DateTime.Now,
                    SN = Guid.NewGuid().ToString(),
                    IdDivision = idDivision,
                    IdCustomer = idCustomer,
                    SalesPersonId = salesPersonId,
                    Name = name,
                    IdDeptType = deptTypeId,
                    DeptDescribe = deptDescribe,
                    IdPositionType = positionType,
                    PositionDescribe = positionDescribe,
                    Landline = landline,
                    MobilePhone = phone,
                    Mail = mail,
                    Project = null,
                    State = true,
                };
                // ExecuteCommand returns the number of affected rows, not the new key, so the
                // check below only tests that a row was written.
                var id = sqlContext.Insertable(CC).ExecuteCommand();

                if (id > 0)
                {
                    return ResultData.Success("提交成功");
                }
                else
                {
                    return ResultData.Fail("提交联系人失败");
                }
            }
            catch (System.Exception e)
            {
                LogHelper.WriteLog(e.Message, "新增联系人");

                return e.Message;
            }
        }


        /// <summary>
        /// 编辑联系人
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("UpdateContacts")]
        public object UpdateContacts(UpdateContactsParamModel param)
        {
            try
            {
                var sqlContext = AllCore.sqlContext;
                decimal Id = param.id;
                decimal IdDivision = param.idDivision;
                decimal idCustomer = param.idCustomer;
                string name = param.name;
                decimal deptTypeId = param.deptTypeId;
                string deptDescribe = param.deptDescribe;
                decimal IdPositionType = param.positionType;
                string positionDescribe = param.positionDescribe;
                string landline = param.landline;
                string phone = param.phone;
                string mail = param.mail;
                DateTime nowtime = DateTime.Now;

                // Unlike AddContacts, idCustomer is not checked for 0 here and is written as
                // received.
                if (Id == 0) return ResultData.Fail("请输入该条记录的Id");
                if (IdDivision == 0) return ResultData.Fail("请选择人员所属事业部");
                if (string.IsNullOrWhiteSpace(name)) return ResultData.Fail("请填写姓名");

                // Names containing at least one character in the CJK range U+4E00–U+9FA5 take the
                // first branch. Other names must contain at least one ASCII letter. For example,
                // "李雷" and "Tom" are accepted and "123" is rejected.
                var isMatchZhongWen = Regex.IsMatch(name, "[\u4e00-\u9fa5]");
                if (isMatchZhongWen)
                {
                    if (string.IsNullOrWhiteSpace(name)) return ResultData.Fail("当姓名全为中文时不能有空格");
                }
                else
                {
                    var isMatchEn = Regex.IsMatch(name, "[a-zA-Z]+");
                    if (!isMatchEn)
                    {
                        return ResultData.Fail("名字只能填写中文或字母且不可混用");
                    }
                }

                if (deptTypeId == 0) return ResultData.Fail("请选择部门类别");
                if (IdPositionType == 0) return ResultData.Fail("请选择职位类别");
                if (string.IsNullOrWhiteSpace(phone)) return ResultData.Fail("请填写手机号");
                // Both branches update the same contact fields plus UpdateTime. Only
                // administrators may also set SalesPersonId, taken from param.SalesRepresentativer
                // and converted in SQL by SqlFunc.ToDecimal. In neither branch is SalesPersonId
                // recomputed from the new customer. The creator fields, CreateTime and State are
                // left unchanged.
                int count = 0;
                bool isAdmin = DataControlMethod.GetIsAdmin(GetIdPerson());
                if(!isAdmin)
                    count = sqlContext.Updateable<CUS_Contacts>().SetColumns(it => new CUS_Contacts()
                    {
                        IdDivision = IdDivision,
                        IdCustomer = idCustomer,
                        Name = name,
                        IdDeptType = deptTypeId,
                        DeptDescribe = deptDescribe,
                        IdPositionType = IdPositionType,
                        PositionDescribe = positionDescribe,
                        Landline = landline,
                        MobilePhone = phone,
                        Mail = mail,
                        UpdateTime = nowtime
                    }).Where(it => it.Id == Id).ExecuteCommand();
                else
                    count = sqlContext.Updateable<CUS_Contacts>().SetColumns(it => new CUS_Contacts()
                    {
                        IdDivision=IdDivision,
                        IdCustomer=idCustomer,
                        Name=name,
                        IdDeptType=deptTypeId,
                        DeptDescribe=deptDescribe,
                        IdPositionType= IdPositionType,
                        PositionDescribe= positionDescribe,
                        Landline= landline,
                        MobilePhone= phone,
                        Mail=mail,
                        UpdateTime=nowtime,
                        SalesPersonId=SqlFunc.ToDecimal(param.SalesRepresentativer)
                    }).Where(it => it.Id == Id).ExecuteCommand();
                // count is 0 when no row has the given Id, so an unknown Id reports a failed edit
                // rather than an error.
                if (count > 0)
                {
                    return ResultData.Success("编辑成功");
                }
                else
                {
                    return ResultData.Fail("编辑联系人失败");
                }
            }
            catch (System.Exception e)
            {
                LogHelper.WriteLog(e.Message, "编辑联系人");

                return e.Message;
            }
        }

        /// <summary>
        /// 联系人详情
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("ContactsDetails")]
        public object ContactsDetails(ContactsDetailsParamModel param)
        {
            try
            {
                var sqlContext = AllCore.sqlContext;
                decimal Id = param.id;
                // If no contact has this Id, contacts is null and the first member access below
                // throws. The catch then returns the exception message.
                CUS_Contacts contacts = sqlContext.Queryable<CUS_Contacts>().First(w => w.Id == Id);
                // Each display name comes from a separate query: customer, department type,
                // position type, division role and sales person. A missing referenced row yields
                // "" instead of failing.
                ContactsDetailsDataModel result = new ContactsDetailsDataModel()
                {
                    id = contacts.Id,
                    sN = contacts.SN,
                    idDivision = contacts.IdDivision,
                    idCustomer = contacts.IdCustomer,
                    customername = sqlContext.Queryable<CUS_Customer>().First(w => w.Id == contacts.IdCustomer)?.CompanyName ?? "",
                    name = contacts.Name,
                    deptTypeId = contacts.IdDeptType,
                    deptTypename = sqlContext.Queryable<BA_SysEnType>().First(w => w.Id == contacts.IdDeptType)?.Name ?? "",
                    deptDescribe = contacts.DeptDescribe,
                    positionType = contacts.IdPositionType,
                    positionname = sqlContext.Queryable<BA_SysEnType>().First(w => w.Id == contacts.IdPositionType)?.Name ?? "",
                    positionDescribe = contacts.PositionDescribe,
                    landline = contacts.Landline,
                    phone = contacts.MobilePhone,
                    mail = contacts.Mail,

                    division= sqlContext.Queryable<AC_SysRoles>().First(w => w.Id == contacts.IdDivision)?.Name ?? "",
                    SalesRepresentativer = contacts.SalesPersonId,
                    SalesName = sqlContext.Queryable<OR_Person>().First(w=>w.Id==contacts.SalesPersonId)?.Name??""
                };

                return ResultData.Success(result);
            }
            catch (System.Exception e)
            {
                LogHelper.WriteLog(e.Message, "联系人详情");

                return e.Message;
            }
        }


        /// <summary>
        /// 修改联系人状态
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("UpdateState")]
        public object UpdateState(UpdateStateParamModel param)
        {
            try
            {
                var sqlContext = AllCore.sqlContext;

                // Only the State column is changed. An Id that matches nothing gives count 0 and
                // the failure branch.
                int count = sqlContext.Updateable<CUS_Contacts>().SetColumns(it => new CUS_Contacts()
                {
                    State = param.state
                }).Where(it => it.Id == param.Id).ExecuteCommand();

                if (count > 0)
                {
                    return ResultData.Success("修改成功");
                }
                else
                {
                    return ResultData.Fail("修改联系人状态");
                }
            }
            catch (System.Exception e)
            {
                LogHelper.WriteLog(e.Message, "修改联系人状态");

                return e.Message;
            }
        }

        /// <summary>
        /// One parsed spreadsheet row: the contact Id from column 2 and the sales representative's
        /// PsnNum from column 3.
        /// </summary>
        public class InputChannelContactModel
        {
            public decimal contanctid { get; set; }
            public string salescode { get; set; }
        }

        /// <summary>
        /// 修改联系人的销售代表
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("UploadContactsUpdate")]
        public object UploadContactsUpdate([FromForm( Name = "file")] IFormFile file)
        {
            try
            {
                // The admin check runs before the file is touched, so non-administrators cannot
                // change anything.
                if (!DataControlMethod.GetIsAdmin(GetIdPerson()))
                {
                    return ResultData.Fail("当前人员不是管理员无法修改销售代表！");
                }
                // A request without a bound file makes file null. The property access then throws,
                // and the catch reports it as a ResultData failure.
                if (file.Length > 0)
                {
                    LogHelper.WriteLog("导入！", "OP");
                    string extension = Path.GetExtension(file.FileName);
                    // A GUID name that keeps the original extension keeps concurrent uploads from
                    // overwriting each other in the shared folder.
                    var fileName = Guid.NewGuid().ToString() + extension;//随机一个文件名
                    string uploadfile = "/ImportData";//保存上传文件的文件夹地址
                    // The temporary folder lives under the application's base directory and is
                    // created on first use.
                    string uploadpath = AppDomain.CurrentDomain.BaseDirectory + uploadfile;//文件夹地址 
                    if (!Directory.Exists(uploadpath))
                    {
                        Directory.CreateDirectory(uploadpath);//没有文件夹则创建
                    }
                    var path = uploadpath + "/" + fileName;//文件保存最终地址
                    // The upload is saved to disk, read back fully into memory below, and the disk
                    // copy is deleted once parsing is done.
                    using (FileStream fs = new FileStream(path, FileMode.Create))
                    {
                        file.CopyTo(fs);
                    }
                    //对文件处理
                    FileStream filestream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                    byte[] filebyte = new byte[filestream.Length];
                    filestream.Read(filebyte, 0, filebyte.Length);
                    filestream.Close();
                    Stream excelFile = new MemoryStream(filebyte);
                    LogHelper.WriteLog("导入1！", "OP");

                    // Registers the code-page encodings that .NET Core does not provide by
                    // default, so that legacy encodings used by workbook files can be decoded.
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    ExcelEngine excelEngine = new ExcelEngine();
                    var workbook = excelEngine.Excel.Workbooks.Open(excelFile);
                    // Only the first worksheet is read.
                    var sheet = workbook.Worksheets[0];

                    LogHelper.WriteLog("导入2！", "OP");

                    var itemList = new List<InputChannelContactModel>();
                    // Row 1 is treated as a header and rows are 1-based. Reading stops at
                    // sheet.Rows.Length, taking columns 2 and 3 of each row.
                    for (int i = 2; i <= sheet.Rows.Length; i++)
                    {
                        LogHelper.WriteLog(sheet[i, 2].DisplayText.Trim(), "OP");
                        LogHelper.WriteLog(sheet[i, 3].DisplayText.Trim(), "OP");

                        var item = new InputChannelContactModel
                        {
                            contanctid = Convert.ToDecimal(sheet[i, 2].DisplayText.Trim()),
                            salescode = sheet[i, 3].DisplayText.Trim(),  
                        };
                        // Rows with a blank sales code or an Id of 0 are skipped silently rather
                        // than rejected.
                        if (!(item.salescode == null || item.salescode.Trim() == "" || item.contanctid == 0))
                        {
                            itemList.Add(item);
                        }
                    }


                    System.IO.File.Delete(path);
                    LogHelper.WriteLog("导入3！", "OP");

                    var sqlContext = AllCore.sqlContext;
                    // All persons are loaded once and reused by both passes below, avoiding one
                    // query per row.
                    var persons = sqlContext.Queryable<OR_Person>().ToList();
                    // The validation pass runs first. Any unknown contact Id or unrecognised sales
                    // code returns a failure before the second loop writes anything.
                    foreach (var item in itemList)
                    {
                        var contanct = sqlContext.Queryable<CUS_Contacts>().First(f=>f.Id== item.contanctid);
                        if (contanct != null)
                        {
                            var personCount = persons.Where(w => w.PsnNum == item.salescode).Count();
                            if (personCount == 0)
                            {
                                return ResultData.Fail($"销售代表UserID：{item.salescode}，系统无法识别！");
                            }
                        }
                        else
                        {
                            return ResultData.Fail($"id：{item.contanctid.ToString()}，联系人不存在！");

                        }
                        
                    }

                    foreach (var item in itemList)
                    {
                        // FirstOrDefault cannot be null here because the first pass confirmed each
                        // code exists. If several persons share a PsnNum, the first is used. If
                        // the sheet repeats a contact Id, its last row's value is the one left in
                        // place.
                        var personid = persons.Where(w => w.PsnNum == item.salescode).FirstOrDefault().Id;
                        sqlContext.Updateable<CUS_Contacts>().SetColumns(x => new CUS_Contacts()
                        {
                            SalesPersonId = personid
                        }).Where(x => x.Id == item.contanctid).ExecuteCommand();
                    }
                    return ResultData.Success("导入成功！");
                }
                else
                {
                    return ResultData.Fail("请选择要导入的Excel文件");
                }
            }
            catch (System.Exception ex)
            {
                // The full exception text, including the stack trace, goes to the log, while the
                // caller receives only the message.
                LogHelper.WriteLog(ex.ToString(), "导入联系人档案 报错");
                return ResultData.Fail(ex.Message);
            }

        }
    }
}
