/*
 * Serves customer-related lookups for the customer screens, plus a picture upload. The two fuzzy
 * searches first get the caller's admin flag and permission conditions from DataControlMethod,
 * then filter CUS_Customer rows to active (Status true), approved (ApprovalStatus 1) records. The
 * other lookups read one person or customer and fill a flat data model with empty-string defaults.
 * The upload writes the file under the application base directory and records a BA_Attachment row
 * that points to it. Every action uses AllCore.sqlContext, wraps its work in a try block and, on
 * any exception, logs the message and returns it as a plain string instead of a ResultData
 * envelope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Ralrolix.AppBase.Filters;
using HH.Project.Utils.Log;
using Newtonsoft.Json;
using HH.Project.Dtos.世达;
using HH.Dingtalk.Core;
using Ralrolix.TorsaNex.Dtos.CustomerDto;
using Ralrolix.AppBase.Dtos.ResDtos;
using HH.Project.Data;
using HH.Project.Dtos;
using SqlSugar;

namespace Ralrolix.TorsaNex.WebApi
{
    public partial class CustomerController : ControllerBase
    {


        #region 分销/直供类 客户下拉（模糊匹配

        /// <summary>
        /// 分销/直供类 客户下拉（模糊匹配
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost, Route("GetLikeDistributionCustomerList")]
        public object GetLikeDistributionCustomerList(GetLikeDistributionCustomerListParam model)
        {
            try
            {
                var sqlClient = AllCore.sqlContext;

                //获取登录人信息
                var personId = GetIdPerson();
                bool isAdmin = DataControlMethod.GetIsAdmin(personId); //判断是否是超管
                // isAdmin is passed by ref, so DynamicPermissions may change it before the admin
                // check below reads it; 5 is passed through as shown.
                var allWhereItems = DataControlMethod.DynamicPermissions(User.Identity.Name, personId, 5, this, ref isAdmin); //绑定权限范围
                var whereList = DataControlMethod.ConvertDynamicPermissions(allWhereItems);

                //先根据权限制约条件过滤没有权限的内容
                var query = sqlClient.Queryable<CUS_Customer>();
                if (!isAdmin)
                {
                    query.WhereIF(whereList.Count == 0, x => false)
                         .Where(whereList);
                }

                // Looks up the enum id for the "分销/直供" customer type; if no row matches,
                // FirstOrDefault yields the type's default value, and no customer will normally
                // match it.
                var typeId = sqlClient.Queryable<BA_SysEnType>()
                                       .Where(w => w.Name == "分销/直供" && w.Describe == "客户类型")
                                       .Select(s => s.Id)
                                       .ToList()
                                       .FirstOrDefault();

                decimal buIdInt = 0;
                // The parse only chooses the branch; the query below compares against model.buId
                // itself. For example, a buId whose text is "3" runs the filtered search, while
                // non-numeric text falls through to the Id == 0 query.
                if (Decimal.TryParse(model.buId.ToString(), out buIdInt))
                {
                    // A blank or whitespace searchValue skips the name filter, so every approved,
                    // active customer of this type in the business division is returned.
                    var list = query
                        .WhereIF(!String.IsNullOrWhiteSpace(model.searchValue), w => w.CompanyName.Contains(model.searchValue))
                        .Where(w => w.CustomerTypeId == typeId && w.BusinessDivision == model.buId && w.Status == true && w.ApprovalStatus == 1)
                        .Select(s => new GetLikeCustomerListDataModel
                        {
                            idCustomer = s.Id,
                            customerName = s.CompanyName,
                        }).ToList();

                    return ResultData.Success(list);
                }

                // Matches only a customer whose Id is 0, so the caller still gets a list in the
                // same shape as the search result.
                var data = query
                    .Where(w => w.Id == 0)
                    .Select(s => new GetLikeCustomerListDataModel
                    {
                        idCustomer = s.Id,
                        customerName = s.CompanyName,
                    }).ToList();

                return ResultData.Success(data);
            }
            catch(Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "分销/直供类 客户下拉（模糊匹配");
                // The caller receives the raw exception text as the response body, not a
                // ResultData.Fail result.
                return ex.Message;
            }
        }
        #endregion

        #region 客户模糊匹配
        /// <summary>
        /// 客户模糊匹配
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost, Route("GetLikeCustomerList")]
        public object GetLikeCustomerList(GetLikeCustomerListParamModel model)
        {
            try
            {
                var sqlClient = AllCore.sqlContext;

                //获取登录人信息
                var personId = GetIdPerson();
                bool isAdmin = DataControlMethod.GetIsAdmin(personId); //判断是否是超管
                // Unlike the distribution search, permissions come from GetCustomerPerm and
                // isAdmin is passed by value, so the flag checked below is the one from
                // GetIsAdmin.
                var whereList = DataControlMethod.GetCustomerPerm(User.Identity.Name, personId, this, isAdmin); //绑定权限范围
                //先根据权限制约条件过滤没有权限的内容
                var query = sqlClient.Queryable<CUS_Customer>();
                if (!isAdmin)
                {
                    query.WhereIF(whereList.Count == 0, x => false)
                         .Where(whereList);
                }
                // Returns only customer ids, not names; an empty customerNameStr returns every
                // active, approved customer id.
                var list = query
                           .Where(w => w.Status == true && w.ApprovalStatus == 1)
                           .WhereIF(!String.IsNullOrWhiteSpace(model.customerNameStr), w => w.CompanyName.Contains(model.customerNameStr))
                           .Select(s => s.Id)
                           .ToList();
                return ResultData.Success(list);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "客户模糊匹配");
                return ex.Message;
            }
        }
        #endregion

        #region 根据登录人带出（销售代表，）

        /// <summary>
        /// 根据登录人带出（销售代表，）
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("GetInfoByPerson")]
        public object GetInfoByPerson()
        {
            try
            {
                //获得数据库
                var sqlClient = AllCore.sqlContext;

                var idPerson = GetIdPerson(); //当前登录人

                // personName falls back to "" when no OR_Person row has the logged-in id.
                GetInfoByPersonDataModel result = new GetInfoByPersonDataModel()
                {
                    personId = idPerson,
                    personName = sqlClient.Queryable<OR_Person>().Where(w => w.Id == idPerson).Select(s => s.Name).ToList().FirstOrDefault() ?? "",
                };
                return ResultData.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "根据登录人带出（销售代表，）");
                return ex.Message;
            }
        }
        #endregion

        #region 选择所属分销商带出（返利，SPA编号，开户时间，所属大区

        /// <summary>
        /// 选择所属分销商带出（SPA编号，开户时间）
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost, Route("GetSAPInfo")]
        public object GetSAPInfo(GetSAPInfoParamModel param)
        {
            try
            {
                //获得数据库
                var sqlClient = AllCore.sqlContext;

                // ToList loads every row with this id and the first one is used.
                var cust = sqlClient.Queryable<CUS_Customer>().Where(w => w.Id == param.id).ToList().FirstOrDefault();

                GetSAPInfoDataModel result = new GetSAPInfoDataModel()
                {
                    sapCode = cust.SAPCode,
                    openTime = cust.OpenAccountData == null ? "" : Convert.ToDateTime(cust.OpenAccountData).ToString("yyyy-MM-dd"),
                };
                return ResultData.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "选择所属分销商带出（SPA编号，开户时间）");
                return ex.Message;
            }
        }
        #endregion

        #region  删选带出老客户信息

        /// <summary>
        /// 删选带出老客户信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost, Route("GetCustomerInfo")]
        public object GetCustomerInfo(GetCustomerInfoParamModel param)
        {
            try
            {
                //获得数据库
                var sqlClient = AllCore.sqlContext;
                // The timeout is in seconds, so 3000 allows queries here to run for up to fifty
                // minutes.
                sqlClient.Ado.CommandTimeOut = 3000;//设置命令的超时时间 ,以秒为单位

                // The match is on the exact company name, not a fuzzy one; if several customers
                // share the name, the first one returned is used.
                var cust = sqlClient.Queryable<CUS_Customer>().Where(w => w.CompanyName == param.companyName).ToList().FirstOrDefault();

                GetCustomerInfoDataModel result = new GetCustomerInfoDataModel();
                if (cust != null)
                {
                    // Re-reads the same customer by id; custData is the record whose fields fill
                    // the result.
                    var custData = sqlClient.Queryable<CUS_Customer>().First(f => f.Id == cust.Id);
                    LogHelper.WriteLog("11", "OP");
                    // Each related name (sales representative, province, city) is read with First
                    // plus ?. and ??, so a missing person or area gives "" rather than an error.
                    // area, pUId and pUName are not set here and keep the model's defaults.
                    result = new GetCustomerInfoDataModel()
                    {
                        customerNumber = "提交时自动生成",
                        companyName = custData.CompanyName,
                        companyPhone = custData.Tel ?? "",
                        sales = sqlClient.Queryable<OR_Person>().First(f => f.Id == custData.SalesRepresentativer)?.Name ?? "",
                        province = sqlClient.Queryable<BA_SysArea>().First(f => f.Id == custData.Province)?.Name ?? "",
                        city = sqlClient.Queryable<BA_SysArea>().First(f => f.Id == custData.City)?.Name ?? "",
                        address = custData.Address ?? "",
                        ZipCode = custData.PostCode ?? "",
                        companyTypeId = custData.Nature.GetValueOrDefault(),
                        time = custData.CreateTime.ToString("yyyy-MM-dd"),
                        longtiude = custData.Longtiude ?? "",
                        latitude = custData.Latitude ?? "",
          
                    };

                    // Logs the assembled result as JSON under the "OP" category.
                    LogHelper.WriteLog($"创建客户带出老客户信息：{JsonConvert.SerializeObject(result)}","OP"); 

                }
                else {
                    // When no customer has that name, the caller gets a fully blank model with
                    // zeros and empty strings; customerNumber carries the same placeholder text in
                    // both branches.
                    result = new GetCustomerInfoDataModel()
                    {
                        customerNumber = "提交时自动生成",
                        companyName = "",
                        companyPhone = "",
                        area = 0,
                        sales = "",
                        pUId = 0,
                        pUName = "",
                        province = "",
                        city = "",
                        address = "",
                        ZipCode = "",
                        companyTypeId = 0,
                        time = "",
                        longtiude = "",
                        latitude = "",
                    };
                
                }
               
               
                return ResultData.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "公司性质");
                return ex.Message;
            }
        }
        #endregion

        #region 客户档案上传图片
        /// <summary>
        /// 客户档案上传图片
        /// </summary>
        /// <param name="picFile"></param>
        /// <returns></returns>
        [HttpPost, Route("CustomerUploadPic")]
        public object CustomerUploadPic([FromForm] CustomerUploadPicParamModel param, IFormFile picFile)
        {
            try
            {
                // Files go to a per-day folder named by the yyyy-MM-dd pattern under
                // /UploadFiles/Customer. Each file is renamed to a new Guid plus the client's
                // extension, so two uploads with the same client name do not collide. For example,
                // "photo.JPG" is stored as "<guid>.JPG", FileType becomes "JPG", and FilePath
                // becomes "/UploadFiles/Customer/<day>/<guid>.JPG".
                var sqlClient = AllCore.sqlContext;
                //获取文件后缀名
                string fileSuffix = Path.GetExtension(picFile.FileName);
                //获取文件大小
                long fileSize = picFile.Length;
                //组装文件同名
                string filename = Guid.NewGuid().ToString() + fileSuffix;
                //返回给前端的文件路p径（物理路径 & 虚拟目录相对路径）
                string Partialpath = "/UploadFiles/Customer/" + DateTime.Now.ToString("yyyy-MM-dd");
                //物理路径（上传文件夹的物理路径）
                var physicsPath = AppDomain.CurrentDomain.BaseDirectory + Partialpath;
                // CreateDirectory also builds any missing parent folders, so the first upload of a
                // day creates the whole path.
                if (!Directory.Exists(physicsPath))
                {
                    Directory.CreateDirectory(physicsPath);
                }
                //文件路径
                string path = physicsPath + "/" + filename;
                //使用FileStream将文件拷贝到目标路径
                using (var pic = new FileStream(path, FileMode.Create))
                {
                    // FileMode.Create replaces a file of the same name, and the using block closes
                    // the stream before the database row is written.
                    picFile.CopyTo(pic);
                }

                // Only this path relative to the base directory is stored, not the physical path.
                string filepath = Partialpath + "/" + filename;

                // FileHash is a new random Guid, not a value derived from the file content;
                // SourceId ties the attachment to the customer passed in the form.
                BA_Attachment attr = new BA_Attachment
                {
                    CodeBusinessType = "Customer",
                    SourceId = param.idCustomer,
                    FileName = filename,
                    FileSize = Convert.ToDecimal(fileSize),
                    FileSource = null,
                    FileType = fileSuffix.TrimStart('.'),
                    FileHash = Guid.NewGuid(),
                    FilePath = filepath
                };
                // ExecuteReturnIdentity returns the new row's identity value, which is sent back
                // as idAtta; a value of 0 or less is reported as an upload failure.
                var atta = sqlClient.Insertable(attr).ExecuteReturnIdentity();
                if(atta > 0)
                {
                    CustomerUploadPicDataModel result = new CustomerUploadPicDataModel
                    {
                        idAtta = atta
                    };

                    return ResultData.Success(result);
                }

                return ResultData.Fail("上传失败");
              
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "客户档案上传图片");
                return ex.Message;
            }
        }

        #endregion
    }
}
