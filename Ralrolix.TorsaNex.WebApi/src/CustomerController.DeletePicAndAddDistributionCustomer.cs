/*
 * Two POST endpoints for customer records, both working through the shared database context from
 * AllCore. DeleteCustomerPic finds an attachment row by id, deletes its file under the application
 * base directory, and then deletes the row. AddDistributionCustomer rejects a duplicate company or
 * incomplete contacts, builds a customer typed as distribution/direct supply, and then, inside one
 * transaction, inserts the customer and its contacts and links the listed attachments to the new
 * customer id. On an exception, each endpoint logs the message and returns the bare message text
 * instead of a ResultData.
 */
using Ralrolix.AppBase.Filters;
using Ralrolix.AppBase.Dtos.ResDtos;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.AspNetCore.Http;
using HH.Project.Dtos;
using Ralrolix.TorsaNex.Dtos.CustomerDto;
using Newtonsoft.Json;
using HH.Project.Utils.Log;
using HH.Project.Dtos.世达;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// 客户档案-Controller
    /// </summary>
    public partial class CustomerController : ControllerBase
    {
        /// <summary>
        /// 删除2.0-经销商客户档案图片
        /// </summary>
        /// <param name="param">example:{idAtta:""}</param>
        /// <returns></returns>
        [HttpPost, Route("DeleteCustomerPic")]
        public object DeleteCustomerPic(DeleteCustomerPicParamModel param)
        {
            try
            {
                var db = HH.Dingtalk.Core.AllCore.sqlContext;
                var atta = db.Queryable<BA_Attachment>().First(f => f.Id == param.idAtta);
                // The stored FilePath is appended as is, so it is read relative to the
                // application's base directory.
                string path = AppDomain.CurrentDomain.BaseDirectory + atta.FilePath;
                // The file is removed before the row, so by the time the row delete reports its
                // count the file is already gone.
                System.IO.File.Delete(path);
                int res = db.Deleteable<BA_Attachment>().Where(w => w.Id == atta.Id).ExecuteCommand();
                // The count is the number of attachment rows deleted; zero is reported as a
                // failure.
                if (res >= 1)
                {
                    return ResultData.Success("删除成功");
                }
                else
                {
                    return ResultData.Fail("删除失败");
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "客户档案删除图片");
                // The raw exception message becomes the response body, not a ResultData object.
                return e.Message;
            }

        }
        /// <summary>
        /// 添加分销客户
        /// </summary>
        [HttpPost, Route("AddDistributionCustomer")]
        public object AddDistributionCustomer([FromForm]AddDistributionCustomer param, List<IFormFile> picFileList)
        {
            try
            {
                // The whole request is logged to the OP log before any check runs.
                LogHelper.WriteLog("新增 分销/直供 客户：" + JsonConvert.SerializeObject(param), "OP");
                //迷你ORM操作
                var db = HH.Dingtalk.Core.AllCore.sqlContext;
                var customerType = db.Queryable<BA_SysEnType>().ToList();
                var buId = param.pUId;
                // Duplicates are judged by business division plus company name together, so the
                // same name under another division is accepted.
                var cus = db.Queryable<CUS_Customer>().First(w => w.BusinessDivision == buId && w.CompanyName == param.companyName);
                if (cus != null)
                {
                    return ResultData.Fail("当前事业部下该客户已存在，请勿重复添加！");
                }
                LogHelper.WriteLog("客户数组：" + param.contacts, "OP");
                List<ContactsModel> contactsList = new List<ContactsModel>();
                // contacts arrives as a JSON string; when it is null or empty the list stays empty
                // and the validation and insert loops do nothing.
                if (!string.IsNullOrEmpty(param.contacts))
                {
                    contactsList = JsonConvert.DeserializeObject<List<ContactsModel>>(param.contacts);
                }

                // All contacts are checked before anything is written, and the first incomplete
                // contact ends the request with its message.
                foreach (var item in contactsList)
                {
                    if (string.IsNullOrWhiteSpace(item.name))
                    {
                        return ResultData.Fail("客户联系人姓名未填写！");
                    }
                    if (item.deptTypeId == 0)
                    {
                        return ResultData.Fail("客户联系人部门类别未选择！");
                    }
                    if (item.positionType == 0)
                    {
                        return ResultData.Fail("客户联系人职位类别未选择！");
                    }
                    if (string.IsNullOrWhiteSpace(item.phone))
                    {
                        return ResultData.Fail("请填写客户联系人手机号");
                    }
                }

                List<BA_SysArea> areaList = db.Queryable<BA_SysArea>().ToList();
                // The customer type id is found by name and description; if no such row exists,
                // FirstOrDefault on the id list yields 0.
                decimal customerTypeId = db.Queryable<BA_SysEnType>().Where(w => w.Name == "分销/直供" && w.Describe == "客户类型").Select(s => s.Id).ToList().FirstOrDefault();

                LogHelper.WriteLog("性质id" + param.companyTypeId, "OP");
                var idPerson = GetIdPerson();
                // The code is "CUS", then the current date as eight digits, then a random number
                // from 100 to 998, because Next excludes its upper bound; a draw of 437 makes the
                // code end in 437.
                string code = "CUS" + DateTime.Now.ToString("yyyyMMdd") + new Random().Next(100, 999).ToString();
                // Province and City keep the parsed id only when it exists in the area table, and
                // otherwise take the default value; a blank openAccountTime stores null rather
                // than a date.
                CUS_Customer customer = new CUS_Customer
                {
                    IdCreater = idPerson,
                    Creater = db.Queryable<OR_Person>().Where(w => w.Id == idPerson).Select(s => s.Name).ToList().FirstOrDefault(),
                    CreateTime = DateTime.Now,
                    Ps = false,
                    CusCode = code,
                    SalesRepresentativer = param.sales,
                    BusinessDivision = param.pUId,
                    AreaId = param.area,
                    CompanyName = param.companyName,
                    Province = areaList.Where(w => w.Id == Convert.ToDecimal(param.province)).Select(s => s.Id).FirstOrDefault(),
                    City = areaList.Where(w => w.Id == Convert.ToDecimal(param.city)).Select(s => s.Id).FirstOrDefault(),
                    Address = param.address,
                    Longtiude = param.Longtiude,
                    Latitude = param.Latitude,
                    Tel = param.companyPhone,
                    PostCode = param.zipCode,
                    Nature = param.companyTypeId,
                    SAPCode = param.sAPNumber,
                    CustomerTypeId = customerTypeId,
                    OpenAccountData = !string.IsNullOrWhiteSpace(param.openAccountTime) == true ? Convert.ToDateTime(param.openAccountTime) : (DateTime?)null,
                    Status = true,
                    DisplayRackNumber = param.displayRackNumber,
                    ApprovalStatus = 1
                };
                // Every step before this point only reads, so no rollback is needed for the
                // earlier failure returns.
                db.BeginTran();
                // The identity returned here is the new customer id, which becomes the foreign key
                // for the contacts and attachments below.
                int id = db.Insertable<CUS_Customer>(customer).ExecuteReturnIdentity();

                LogHelper.WriteLog("联系人：" + JsonConvert.SerializeObject(param.contacts), "OP");
                if (id > 0)
                {


                    var creatName = db.Queryable<OR_Person>().Where(w => w.Id == idPerson).Select(s => s.Name).ToList().FirstOrDefault();
                    // Each contact gets its own GUID serial number and copies the division and
                    // salesperson from the request.
                    foreach (var item in contactsList)
                    {
                        CUS_Contacts c = new CUS_Contacts()
                        {
                            PS = false,
                            IdCreater = idPerson,
                            Creater = creatName,
                            CreateTime = DateTime.Now,
                            SN = Guid.NewGuid().ToString(),
                            IdDivision = param.pUId,
                            IdCustomer = id,
                            SalesPersonId = param.sales,
                            Name = item.name,
                            IdDeptType = item.deptTypeId,
                            DeptDescribe = item.deptDescribe,
                            IdPositionType = item.positionType,
                            PositionDescribe = item.positionDescribe,
                            Landline = item.landline,
                            MobilePhone = item.phone,
                            Mail = item.mail,
                            State = true
                        };

                        int res = db.Insertable<CUS_Contacts>(c).ExecuteCommand();
                    }

                    // idAttaList is a comma-separated list of attachment ids; "12,15" leads to two
                    // lookups and two updates.
                    if (param.idAttaList != "" && param.idAttaList != null)
                    {
                        var idattas = param.idAttaList.Split(',');
                        for (int i = 0; i < idattas.Length; i++)
                        {

                            string idatta = idattas[i];
                            // A piece that is not numeric makes Convert.ToDecimal throw, and the
                            // catch block then rolls back the customer and contacts.
                            BA_Attachment attachment = db.Queryable<BA_Attachment>().First(f => f.Id == Convert.ToDecimal(idatta));
                            // SourceId holds the customer id as a string, which is what ties an
                            // already uploaded picture to this customer.
                            attachment.SourceId = id.ToString();
                            db.Updateable<BA_Attachment>(attachment).ExecuteCommand();
                        }

                    }
                    // The commit happens only after the customer, all contacts and all attachment
                    // links have been written.
                    db.CommitTran();
                    return ResultData.Success("提交成功！");
                }
                else
                {
                    db.RollbackTran();
                    return ResultData.Success("提交失败！");
                }
            }
            catch (Exception e)
            {
                // The rollback goes through the same shared context that db refers to, so it
                // undoes whatever the open transaction has written.
                HH.Dingtalk.Core.AllCore.sqlContext.RollbackTran();
                LogHelper.WriteLog(e.Message, "新增客户");
                return e.Message;

            }
        }
    }
}
