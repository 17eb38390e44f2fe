/*
 * Serves customer product-trial records and customer import templates over HTTP through two paged
 * lookups, one batch update and one file download. The lookups read trial headers by customer name
 * and trial line items by form instance id. Each projects rows into a response model, pages them
 * with SqlSugar and wraps them in a PagedList inside ResultData. The header lookup and the batch
 * update both build the caller's permission conditions from GetIdPerson and DataControlMethod, and
 * administrators bypass those conditions. The update writes only the recycle flag and date inside
 * one transaction, and the download returns one of five Excel files after an administrator check.
 */
using HH.Dingtalk.Core;
using HH.Project.Data;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.TorsaNex.Dtos.CustomerDto;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// 客户信息接口
    /// </summary>
    public partial class CustomerController : ControllerBase
    {

        /// <summary>
        /// 获取客户产品试用信息
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("GetCustomerProductInfo")]
        public object GetCustomerProductInfo([FromBody] GetCustomerProductInfoParamModel model)
        {
            try
            {
                var sqlSugar = AllCore.sqlContext;
                // A blank or whitespace-only customer name is rejected before any permission or
                // database work.
                if (string.IsNullOrWhiteSpace(model.customerName))
                {
                    return ResultData.Fail("客户名称不能为空！");
                }
                var idPer = GetIdPerson();
                var isAdministrator = DataControlMethod.GetIsAdmin(idPer);
                // Module 21 is passed to the permission lookup, which receives isAdministrator by
                // ref, so the admin flag read on the previous line can be replaced here.
                var conModels = DataControlMethod.ConvertDynamicPermissions(DataControlMethod.DynamicPermissions(User.Identity.Name, idPer, 21, this, ref isAdministrator));
                var q = sqlSugar.Queryable<ABP_ProductTrial>();
                // Only non-administrators get the permission conditions; when the condition list
                // is empty, WhereIF adds an always-false predicate, so that case matches no rows.
                if (!isAdministrator)
                {
                    q.WhereIF(conModels.Count == 0, x => false).Where(conModels);
                }
                // The customer filter is a substring match, and rows come newest application
                // first. ApplyDate and ReportDate are formatted as yyyy-MM-dd, while RecycleDate
                // uses the default DateTime text and becomes an empty string when null; a null
                // ApplySum becomes 0.
                var dataInfo = q.Where(w => w.Customer.Contains(model.customerName)).OrderBy(ob => ob.ApplyDate, OrderByType.Desc).Select(s => new GetCustomerProductInfoDataModel
                {
                    formInstanceId = s.formInstanceId,
                    date = s.ApplyDate.Value.ToString("yyyy-MM-dd"),
                    createPerson = s.Applicant ?? "",
                    sumAmount = (decimal?)(s.ApplySum ?? 0),
                    reason = s.Reasons ?? "",
                    recycleDate = s.ReportDate.Value.ToString("yyyy-MM-dd"),
                    isRecycle = s.IsRecycle ?? "",
                    actualDate = s.RecycleDate == null ? "" : (s.RecycleDate.Value.ToString() ?? "")
                });
                int totalItem = 0;
                // ToPageList fills totalItem through ref with the count of all matching rows, not
                // just the rows on this page.
                var dataList = dataInfo.ToPageList(model.pageIndex, model.pageSize, ref totalItem);
                // Page count is the total divided by the page size, rounded up: 23 rows at
                // pageSize 10 gives 2.3, so 3 pages, while 20 rows gives exactly 2.
                var count = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(totalItem) / Convert.ToDecimal(model.pageSize)));
                var results = new PagedList<GetCustomerProductInfoDataModel>()
                {
                    TotalItemCount = totalItem,
                    PageCount = count,
                    PageSize = model.pageSize,
                    PageIndex = model.pageIndex,
                    DataList = dataList.Select(s => {
                        // Each item on the page is copied field by field into a new model, so
                        // DataList holds exactly the values the query projected.
                        return new GetCustomerProductInfoDataModel
                        {
                            formInstanceId = s.formInstanceId,
                            date = s.date,
                            createPerson = s.createPerson,
                            sumAmount = s.sumAmount,
                            reason = s.reason,
                            recycleDate = s.recycleDate,
                            isRecycle = s.isRecycle,
                            actualDate = s.actualDate
                        };
                    }).ToList()
                };
                return ResultData.Success(results);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "客户产品试用信息");
                // The caller gets the raw exception message as a plain string rather than a
                // ResultData object, so clients must handle both shapes.
                return e.Message;
            }
        }

        /// <summary>
        /// 获取产品试用详情
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("GetCustomerProductDetail")]
        public object GetCustomerProductDetail([FromBody] GetCustomerProductDetailParamModel model)
        {
            try
            {
                var sqlSugar = AllCore.sqlContext;
                if (string.IsNullOrWhiteSpace(model.formInstanceId))
                {
                    return ResultData.Fail("参数不能为空！");
                }
                var idPer = GetIdPerson();
                // Line items are selected by form instance id alone, which returns every row of
                // one trial form.
                var dataInfo = sqlSugar.Queryable<ABP_ProductTrialDetail>().Where(w => w.formInstanceId == model.formInstanceId).
                    Select(s => new GetCustomerProductDetailDataModel
                    {
                        Id = s.Id,
                        ProductNum = s.ProductNumber,
                        ProductBusiness = s.ProductBusiness,
                        ProductName = s.ProductName,
                        ApplyNum = s.ApplyNum,
                        UnitPrice = s.UnitPrice,
                        TotalAmount = s.SumAmount,
                        Remark = s.Remark
                    });
                int totalItem = 0;
                var dataList = dataInfo.ToPageList(model.pageIndex, model.pageSize, ref totalItem);
                // This uses the same round-up as the header lookup: 5 items at pageSize 2 gives
                // 2.5, so 3 pages.
                var count = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(totalItem) / Convert.ToDecimal(model.pageSize)));

                var results = new PagedList<GetCustomerProductDetailDataModel>()
                {
                    TotalItemCount = totalItem,
                    PageCount = count,
                    PageSize = model.pageSize,
                    PageIndex = model.pageIndex,
                    DataList = dataList.Select(s => {
                        return new GetCustomerProductDetailDataModel
                        {
                            Id = s.Id,
                            ProductNum = s.ProductNum,
                            ProductBusiness = s.ProductBusiness,
                            ProductName = s.ProductName,
                            ApplyNum = s.ApplyNum,
                            UnitPrice = s.UnitPrice,
                            TotalAmount = s.TotalAmount,
                            Remark = s.Remark
                        };
                    }).ToList()
                };
                return ResultData.Success(results);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "客户产品试用信息详情");
                return e.Message;
            }
        }

        /// <summary>
        /// 修改产品试用详情(是否取回,取回日期)
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("SetProductInfo")]
        public object SetProductInfo([FromBody] List<SetProductInfoParamModel> model)
        {
            // 客户产品试用-变更表
            var sqlSugar = HH.Dingtalk.Core.AllCore.sqlContext;
            try
            {
                var result = 0;
                var idPer = GetIdPerson();
                var isAdministrator = DataControlMethod.GetIsAdmin(idPer);
                var conModels = DataControlMethod.ConvertDynamicPermissions(DataControlMethod.DynamicPermissions(User.Identity.Name, idPer, 21, this, ref isAdministrator));
                // One transaction spans all items, so their updates are either committed together
                // or rolled back together.
                sqlSugar.BeginTran();
                foreach (var item in model)
                {
                    //只修改本人有权查看的产品试用记录
                    if (!isAdministrator && sqlSugar.Queryable<ABP_ProductTrial>().WhereIF(conModels.Count == 0, x => false).Where(conModels).Where(w => w.formInstanceId == item.formInstanceId).Count() == 0)
                    {
                        // A non-administrator silently skips any item whose trial record is not
                        // visible under the permission conditions; with an empty condition list,
                        // every item is skipped.
                        continue;
                    }
                    DateTime? date = new DateTime();
                    // A blank recoveryDate clears the stored recycle date. Otherwise
                    // Convert.ToDateTime parses the text with the current culture and throws on
                    // unparsable input, which sends control to the catch.
                    if (string.IsNullOrWhiteSpace(item.recoveryDate))
                    {
                        date = null;
                    }
                    else
                    {
                        date = Convert.ToDateTime(item.recoveryDate);
                    }
                    var m = new ABP_ProductTrial
                    {
                        IsRecycle = item.IsRecycle,
                        RecycleDate = date
                    };
                    // UpdateColumns limits the write to IsRecycle and RecycleDate, so the default
                    // values of m's other properties are not written. The Where matches on
                    // formInstanceId, and the affected-row count is added to result.
                    result += sqlSugar.Updateable<ABP_ProductTrial>(m).UpdateColumns(u => new { u.IsRecycle, u.RecycleDate }).Where(w => w.formInstanceId == item.formInstanceId).ExecuteCommand();
                }
                // Commit requires at least one affected row. Two items where one updates a row and
                // one is skipped give result 1 and commit. An empty list, all items skipped, or no
                // matching ids give 0, which rolls back and returns a failure.
                if (result > 0)
                {
                    sqlSugar.CommitTran();
                    return ResultData.Success("操作成功!");
                }
                else
                {
                    sqlSugar.RollbackTran();
                    return ResultData.Fail("操作失败!");
                }
            }
            catch (Exception e)
            {
                // Rolling back here also undoes rows already updated by earlier items in the loop.
                sqlSugar.RollbackTran();
                LogHelper.WriteLog(e.Message, "更新产品试用详情");
                return e.Message;
            }
        }

        /// <summary>
        /// 下载客户模版
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        [HttpGet, Route("DownloadTemplate")]
        public object ExportStandardSub(string name, string idPer)
        {
            var per = GetIdPerson();
            var isAdmin = DataControlMethod.GetIsAdmin(per);
            // Only callers that DataControlMethod reports as administrators, identified through
            // GetIdPerson, may download a template.
            if (!isAdmin)
            {
                return ResultData.Fail("当前人员不是管理员无法下载模版！");
            }
            Template_Models.Template_Customer_zhong.Sheet1 sheet1 = new Template_Models.Template_Customer_zhong.Sheet1();
            // The name picks the template by exact match; any other value, including null or
            // empty, falls through to the terminal-customer template in the final branch.
            if (name == "行业")
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template_Files/行业导入模板.xlsx");
                //文件流
                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                // The whole file is read into a byte array and the file stream is closed before
                // the response is built, so the response reads from a MemoryStream instead of the
                // open file.
                byte[] buff = new byte[fs.Length];
                fs.Read(buff, 0, buff.Length);
                fs.Close();
                Stream stream = new MemoryStream(buff);
                // The response is sent with the octet-stream content type and the template's own
                // file name as the download name.
                return File(stream, "application/octet-stream", "行业导入模板.xlsx");
            }
            else if (name == "联系人")
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template_Files/联系人导入模版.xlsx");
                //文件流
                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                byte[] buff = new byte[fs.Length];
                fs.Read(buff, 0, buff.Length);
                fs.Close();
                Stream stream = new MemoryStream(buff);
                return File(stream, "application/octet-stream", "联系人导入模版.xlsx");
            }
            else if (name == "一级渠道")
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template_Files/一级渠道客户导入模板.xlsx");
                //文件流
                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                byte[] buff = new byte[fs.Length];
                fs.Read(buff, 0, buff.Length);
                fs.Close();
                Stream stream = new MemoryStream(buff);
                return File(stream, "application/octet-stream", "一级渠道客户导入模板.xlsx");
            }
            else if (name == "二级渠道")
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template_Files/二级渠道客户导入模板.xlsx");
                //文件流
                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                byte[] buff = new byte[fs.Length];
                fs.Read(buff, 0, buff.Length);
                fs.Close();
                Stream stream = new MemoryStream(buff);
                return File(stream, "application/octet-stream", "二级渠道客户导入模板.xlsx");
            }
            else
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template_Files/终端客户导入模板.xlsx");
                //文件流
                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                byte[] buff = new byte[fs.Length];
                fs.Read(buff, 0, buff.Length);
                fs.Close();
                Stream stream = new MemoryStream(buff);
                return File(stream, "application/octet-stream", "终端客户导入模板.xlsx");
            }
        }
    }
}
