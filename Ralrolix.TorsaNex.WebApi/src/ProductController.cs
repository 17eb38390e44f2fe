/*
 * Exposes product maintenance over HTTP POST: paged product search, business-unit and staff
 * dropdown lists, product create, detail, full update and state toggle. Every action takes the
 * database client from AllCore.sqlContext and works on SFA_Product, joining AC_SysRoles for
 * business units and OR_Person for people. Create relies on GetIdPerson to map the signed-in user
 * to a person Id that becomes the creator. Successful results are wrapped in ResultData. When any
 * exception is thrown, the action logs it under a label and returns the bare exception message
 * instead of a ResultData object.
 */
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;

using Ralrolix.AppBase.Filters;

using Ralrolix.TorsaNex.Dtos;

using Ralrolix.TorsaNex.Dtos.ProductDto;

using HH.Dingtalk.Core;

using HH.Project.Dtos.世达;

using HH.Project.Dtos;

using Microsoft.AspNetCore.Authorization;

using Microsoft.AspNetCore.Mvc;

using Newtonsoft.Json;

using SqlSugar;

using System;

using System.Collections.Generic;

using System.Linq;


namespace Ralrolix.TorsaNex.WebApi
{
    [Route("api/Product")]
    [ApiController]
    [HHAuthIdentity]
    public class ProductController : ControllerBase
    {
        /// <summary>
        /// Maps the authenticated user name to OR_Person.Id by matching it against PsnNum in a
        /// parameterized query. FirstOrDefault on a decimal list gives 0 when no row matches, so
        /// callers receive 0 rather than an error for an unknown user.
        /// </summary>
        public decimal GetIdPerson()
        {
            var _sqlClient = AllCore.sqlContext;
            var name = User.Identity.Name;
            var idList = _sqlClient.Ado.SqlQuery<decimal>("SELECT Id FROM  OR_Person WHERE PsnNum = @PsnNum", new { PsnNum = name });
            return idList.FirstOrDefault();
        }

        /// <summary>
        /// 产品列表
        /// </summary>
        /// <param name="model">参数实体模型</param>
        /// <returns></returns>



        [HttpPost]
        [Route("GetProductList")]
        public object GetProductList(GetProductListParamModel model)
        {
            try
            {
                var _sqlClient = AllCore.sqlContext;
                // The two-table queryable joins each product's BuId to a role Id, so only products
                // with a matching role row are listed. Each WhereIF adds its LIKE-style Contains
                // filter only when that search text is not blank. The state flag is turned into a
                // display label here, and any value other than true shows as 停用.
                var productList = _sqlClient.Queryable<SFA_Product, AC_SysRoles>((p, s) => p.BuId == s.Id)
                    .WhereIF(!string.IsNullOrWhiteSpace(model.productCode), (p, s) => p.ProductCode.Contains(model.productCode))
                    .WhereIF(!string.IsNullOrWhiteSpace(model.productName), (p, s) => p.ProductName.Contains(model.productName))
                    .Select((p, s) => new GetProductListDataModel
                    {
                        id = p.Id,
                        productCode = p.ProductCode,
                        productName = p.ProductName,
                        buName = s.Name,
                        productInfo = p.ProductInfo,
                        planlistedDate = p.PlanlistedDate,
                        productPrice = p.ProductPrice,
                        state = p.State == true ? "启用" : "停用"
                    });

                #region 分页处理
                int totalCount = 0;
                // ToPageList runs the query for a single page and fills totalCount with the count
                // of rows that match the filters.
                var productLists = productList.ToPageList(model.pageIndex, model.pageSize, ref totalCount);
                // Rounds the page count up with decimal division, so 23 rows at pageSize 10 give
                // 2.3, which becomes 3 pages. A pageSize of 0 makes the decimal division throw,
                // and the catch block handles it.
                int totalPage = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(totalCount) / Convert.ToDecimal(model.pageSize)));
                var data = new PagedList<GetProductListDataModel>
                {
                    TotalItemCount = totalCount,
                    PageCount = totalPage,
                    PageSize = model.pageSize,
                    PageIndex = model.pageIndex,
                    DataList = productLists.Select(s =>
                    {
                        // Copies each paged row into a new model so isUpdate can be set after the
                        // query has run.
                        var m = new GetProductListDataModel
                        {
                            id = s.id,
                            productCode = s.productCode,
                            productName = s.productName,
                            buName = s.buName,
                            productInfo = s.productInfo,
                            planlistedDate = s.planlistedDate,
                            productPrice = s.productPrice,
                            state = s.state
                        };
                        // isUpdate is true only for the three business-unit names that GetBUList
                        // returns when isAll is set, and false for every other unit.
                        m.isUpdate = s.buName == "Cleco" || s.buName == "Weller" || s.buName == "Apex" ? true : false;
                        return m;
                    }).ToList(),
                };
                #endregion

                return ResultData.Success(data);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "产品列表");
                return e.Message;
            }
        }

        /// <summary>
        /// 事业部列表
        /// </summary>
        /// <param name="model">参数实体模型</param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetBUList")]
        public object GetBUList(GetBUListParamModel model)
        {
            try
            {
                var _sqlClient = AllCore.sqlContext;
                // SqlSugar measures CommandTimeOut in seconds, so 3000 allows queries to run for a
                // long time before they are cut off.
                _sqlClient.Ado.CommandTimeOut = 3000;
                List<GetBuDataModel> buLists = new List<GetBuDataModel>();
                // When isAll is false, the list holds roles in the 销售业务 group that have a BuName.
                // When it is true, the list holds only the three named units that GetProductList
                // marks as updatable.
                if (!model.isAll)
                {
                    buLists = _sqlClient.Queryable<AC_SysRoles>().Where(w => w.RoleGroup == "销售业务" && w.BuName != null).Select(s => new GetBuDataModel { id = s.Id, name = s.Name }
                    ).ToList();
                }
                else
                {
                    buLists = _sqlClient.Queryable<AC_SysRoles>().Where(w => w.Name == "Cleco" || w.Name == "Weller" || w.Name == "Apex").Select(s => new GetBuDataModel { id = s.Id, name = s.Name }
                    ).ToList();
                }
                return ResultData.Success(buLists);
            }
            catch (Exception e)
            {
                // When the exception text contains 中文, a fixed message is logged under a separate
                // label. Otherwise the full exception, stack trace included, is logged.
                if (e.ToString().Contains("中文")) {
                    LogHelper.WriteLog("Chinese not host", "事业部下拉two");
                } else {
                    LogHelper.WriteLog(e.ToString(), "事业部下拉");
                }
                return e.Message;
            }
        }

        /// <summary>
        /// 人员列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetPersonList")]
        public object GetPersonList()
        {
            try
            {
                var _sqlClient = AllCore.sqlContext;
                // Only people with no LeaveDate are offered in the dropdown.
                var personList = _sqlClient.Queryable<OR_Person>().Where(w => w.LeaveDate == null)
                    .Select(s => new GetPersonListDataModel
                    {
                        id = s.Id,
                        name = s.Name,
                    }).ToList();
                return ResultData.Success(personList);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "工作日历人员下拉");
                return e.Message;
            }
        }

        /// <summary>
        /// 产品新增
        /// </summary>
        /// <param name="model">参数实体模型</param>
        /// <returns></returns>
        [HttpPost]
        [Route("AddProduct")]
        public object AddProduct(AddProductParamModel model)
        {
            try
            {
                // The creator is whoever is signed in. If GetIdPerson finds no match it returns 0,
                // and the name lookup that follows then runs against Id 0.
                decimal idPerson = GetIdPerson();
                var _sqlClient = AllCore.sqlContext;
                var Name = _sqlClient.Queryable<OR_Person>().First(f => f.Id == idPerson).Name;
                // Creator, creation time and Ps are set on the server, and every other column
                // comes from the request. Ps always starts as false.
                var addProductModel = new SFA_Product
                {
                    IdCreater = idPerson,
                    Creater = Name,
                    CreateTime = DateTime.Now,
                    Ps = false,
                    ProductCode = model.productCode,
                    ProductName = model.productName,
                    BuId = model.buId,
                    ProductInfo = model.productInfo,
                    PlanlistedDate = model.planlistedDate,
                    ProductMangerId = model.mangerId,
                    ProductPrice = model.productPrice,
                    ListedDate = model.listedDate,
                    DownDate = model.downDate
                };
                // ExecuteCommand returns the number of affected rows, so a positive count means
                // the insert wrote a row.
                var ress = _sqlClient.Insertable(addProductModel).ExecuteCommand();
                if (ress > 0)
                {
                    return ResultData.Success("提交成功！");
                }
                else
                {
                    return ResultData.Fail("提交失败！");
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "产品新增");
                return e.Message;
            }
        }

        /// <summary>
        /// 产品详情
        /// </summary>
        /// <param name="model">参数实体模型</param>
        /// <returns></returns>
        [HttpPost]
        [Route("ProductDetails")]
        public object ProductDetails(ProductDetailsParamModel model)
        {

            try
            {
                var _sqlClient = AllCore.sqlContext;
                // Loads the product by Id. The manager's name is fetched in a second query, and
                // the null-conditional plus ?? turn a missing manager into an empty string.
                var data = _sqlClient.Queryable<SFA_Product>().First(f => f.Id == model.id);
                var newData = new ProductDetailsDataModel
                {
                    productCode = data.ProductCode,
                    productName = data.ProductName,
                    buId = data.BuId,
                    productInfo = data.ProductInfo,
                    planlistedDate = data.PlanlistedDate,
                    mangerId = data.ProductMangerId,
                    mangername = _sqlClient.Queryable<OR_Person>().First(f => f.Id == data.ProductMangerId)?.Name ?? "",
                    productPrice = data.ProductPrice,
                    listedDate = data.ListedDate,
                    downDate = data.DownDate
                };
                return ResultData.Success(newData);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "产品详情");
                return e.Message;
            }
        }

        /// <summary>
        /// 产品修改
        /// </summary>
        /// <param name="model">参数实体模型</param>
        /// <returns></returns>
        [HttpPost]
        [Route("UpdateProduct")]
        public object UpdateProduct(UpdateProductParamModel model)
        {
            try
            {
                var _sqlClient = AllCore.sqlContext;
                // Loads the whole row first and then overwrites only the editable fields.
                // Updateable(data) writes the entity back, so columns this request does not set,
                // such as creator, creation time, Ps and State, keep the values just loaded.
                var data = _sqlClient.Queryable<SFA_Product>().First(f => f.Id == model.id);
                data.ProductCode = model.productCode;
                data.ProductName = model.productName;
                data.BuId = model.buId;
                data.ProductInfo = model.productInfo;
                data.PlanlistedDate = model.planlistedDate;
                data.ProductMangerId = model.mangerId;
                data.ProductPrice = model.productPrice;
                data.ListedDate = model.listedDate;
                data.DownDate = model.downDate;
                // A positive affected-row count is treated as success, and zero returns the
                // failure result.
                var ress = _sqlClient.Updateable(data).ExecuteCommand();
                if (ress > 0)
                {
                    return ResultData.Success("提交成功！");
                }
                else
                {
                    return ResultData.Fail("提交失败！");
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "产品新增");
                return e.Message;
            }
        }

        /// <summary>
        /// 修改状态
        /// </summary>
        /// <param name="model">参数实体模型</param>
        /// <returns></returns>
        [HttpPost]
        [Route("UpdateProductState")]
        public object UpdateProductState(UpdateProductStateParamModel model)
        {
            try
            {
                var _sqlClient = AllCore.sqlContext;
                // SetColumns limits the UPDATE to the State column of the row with the matching
                // Id, and every other column is left untouched. ress holds the number of affected
                // rows.
                var ress = _sqlClient.Updateable<SFA_Product>()
                    .SetColumns(it => new SFA_Product()
                    {
                        State = model.state
                    }).Where(it => it.Id == model.Id).ExecuteCommand();
                if (ress > 0)
                {
                    return ResultData.Success("修改成功");
                }
                else
                {
                    return ResultData.Success("修改失败");
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "行业修改状态");
                return e.Message;
            }
        }
    }
}
