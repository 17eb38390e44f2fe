/*
 * Defines the request and response shapes for the product endpoints: the paged list query and
 * rows, business-unit and person dropdowns, and add, details, edit and state change.
 * AddProductParamModel is the shared base. The details response adds mangername and the edit
 * request adds id, so a field added to the base reaches all three payloads.
 */
using System;

namespace Ralrolix.TorsaNex.Dtos.ProductDto
{
    /// <summary>
    /// 产品列表 请求参数
    /// </summary>
    public class GetProductListParamModel
    {
        public string productCode { get; set; }
        public string productName { get; set; }
        public int pageIndex { get; set; }
        public int pageSize { get; set; }
    }

    /// <summary>
    /// 产品列表 返回数据
    /// </summary>
    public class GetProductListDataModel
    {
        public decimal id { get; set; }
        public string productCode { get; set; }
        public string productName { get; set; }
        public string buName { get; set; }
        public string productInfo { get; set; }
        /// <summary>
        /// Nullable, so a product with no planned listing date comes back as null rather than
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? planlistedDate { get; set; }
        public decimal? productPrice { get; set; }
        public string state { get; set; }
        /// <summary>
        /// 是否可编辑
        /// </summary>
        public bool isUpdate { get; set; }
    }

    /// <summary>
    /// 事业部下拉 请求参数
    /// </summary>
    public class GetBUListParamModel
    {
        /// <summary>
        /// A bool, so it is false unless the request sets it.
        /// </summary>
        public bool isAll { get; set; }
    }

    /// <summary>
    /// 事业部下拉
    /// </summary>
    public class GetBuDataModel
    {
        public decimal id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// 人员下拉
    /// </summary>
    public class GetPersonListDataModel
    {
        public decimal id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// 新增产品 请求参数
    /// </summary>
    public class AddProductParamModel
    {
        public string productCode { get; set; }
        public string productName { get; set; }
        /// <summary>
        /// buId and mangerId are non-nullable decimals and stay 0 when not supplied, while the
        /// price and the three dates are nullable and stay null.
        /// </summary>
        public decimal buId { get; set; }
        public string productInfo { get; set; }
        public DateTime? planlistedDate { get; set; }
        public decimal mangerId { get; set; }
        public decimal? productPrice { get; set; }
        public DateTime? listedDate { get; set; }
        public DateTime? downDate { get; set; }
    }

    /// <summary>
    /// 产品详情 请求参数
    /// </summary>
    public class ProductDetailsParamModel
    {
        public decimal id { get; set; }
    }

    /// <summary>
    /// 产品详情 返回数据
    /// </summary>
    public class ProductDetailsDataModel : AddProductParamModel
    {
        public string mangername { get; set; }
    }

    /// <summary>
    /// 编辑产品 请求参数
    /// </summary>
    public class UpdateProductParamModel : AddProductParamModel
    {
        public decimal id { get; set; }
    }

    /// <summary>
    /// 更改产品状态 请求参数
    /// </summary>
    public class UpdateProductStateParamModel
    {
        /// <summary>
        /// This model uses capitalised Id where the other product models use id, and state is a
        /// bool here but a string in the list rows.
        /// </summary>
        public decimal Id { get; set; }
        public bool state { get; set; }
    }
}
