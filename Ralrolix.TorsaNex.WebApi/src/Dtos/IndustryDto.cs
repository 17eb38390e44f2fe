/*
 * Defines the request and response shapes for the industry endpoints: the paged list query and its
 * rows, lookup by id, edit, state change, spreadsheet import rows and a dropdown item. The types
 * only hold data. The edit request inherits the details response's fields and adds the key, so a
 * field added to the details model also shows up in edit requests.
 */
namespace Ralrolix.TorsaNex.Dtos.IndustryDto
{
    /// <summary>
    /// 行业列表 请求参数
    /// </summary>
    public class GetIndustryListParamModel
    {
        public string industryName { get; set; }
        public string buName { get; set; }
        /// <summary>
        /// Paging values are plain ints, so both stay 0 when a request leaves them out, and nothing
        /// here limits their range.
        /// </summary>
        public int pageIndex { get; set; }
        public int pageSize { get; set; }
    }

    /// <summary>
    /// 行业列表 返回数据
    /// </summary>
    public class GetIndustryListDataModel
    {
        public decimal id { get; set; }
        public string industryCode { get; set; }
        public string buName { get; set; }
        public string industryName { get; set; }
        public string memo { get; set; }
        public string firstClass { get; set; }
        public string secondClass { get; set; }
        public string thirdClass { get; set; }
        /// <summary>
        /// State is text in the list rows, while the state-change request below carries it as a
        /// bool, so the two cannot share a type.
        /// </summary>
        public string state { get; set; }
        public decimal idType { get; set; }
        /// <summary>
        /// 是否可编辑
        /// </summary>
        public bool isUpdate { get; set; }
    }

    /// <summary>
    /// 行业详情 请求参数
    /// </summary>
    public class IndustryDetailsParamModel
    {
        public decimal id { get; set; }
    }

    /// <summary>
    /// 行业详情 返回数据
    /// </summary>
    public class IndustryDetailsDataModel
    {
        public string industryCode { get; set; }
        public string industryName { get; set; }
        public string memo { get; set; }
        public string firstClass { get; set; }
        public string secondClass { get; set; }
        public string thirdClass { get; set; }
    }

    /// <summary>
    /// 编辑行业 请求参数
    /// </summary>
    public class UpdateIndustryParamModel : IndustryDetailsDataModel
    {
        /// <summary>
        /// Inherits industryCode, industryName, memo and the three class fields from
        /// IndustryDetailsDataModel, so an edit request is the details payload plus this key.
        /// </summary>
        public decimal id { get; set; }
    }

    /// <summary>
    /// 更改行业状态 请求参数
    /// </summary>
    public class UpdateIndustryStateParamModel
    {
        public decimal Id { get; set; }
        public bool state { get; set; }
    }

    /// <summary>
    /// 行业导入行
    /// </summary>
    public class InputIndustryExcelModel
    {
        /// <summary>
        /// Every import column is a string, including type and code, so cell values arrive as text
        /// and must be converted before they can fill the list model's decimal idType.
        /// </summary>
        public string type { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string memo { get; set; }
        /// <summary>
        /// This property is named fisrtClass while the list and details models use firstClass, so
        /// any name-based copying between them has to pair these two explicitly.
        /// </summary>
        public string fisrtClass { get; set; }
        public string secondClass { get; set; }
        public string thirdClass { get; set; }
        public string buName { get; set; }
    }

    /// <summary>
    /// 下拉列表
    /// </summary>
    public class GetDropDownListDataModel
    {
        public decimal Id { get; set; }
        public string name { get; set; }
    }
}
