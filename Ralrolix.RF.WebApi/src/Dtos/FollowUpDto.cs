/*
 * Holds the row and query shapes for PD follow-up imports and lists. There is a year-start import
 * row with twelve monthly PD cells and a monthly dealer row. A distributor row reuses every dealer
 * column by inheritance and adds stock. Paged query conditions and list rows cover year-start
 * imports, monthly imports and the region-wide follow-up table. Every field in the import and list
 * rows is a string, and only the query conditions carry ints.
 */
using System.Collections.Generic;

namespace Ralrolix.RF.Dtos.FollowUpDto
{
    /// <summary>
    /// 年初PD导入行（客户编码、名称、年份、1-12月PD）
    /// </summary>
    public class InputYeartStartPDModel
    {
        public string customerCode { get; set; }
        public string customerName { get; set; }
        public string year { get; set; }
        /// <summary>
        /// The month cells are strings, so a blank or non-numeric cell still binds, and nothing
        /// here checks the format.
        /// </summary>
        public string JanPD { get; set; }
        public string FebPD { get; set; }
        public string MarPD { get; set; }
        public string AprPD { get; set; }
        public string MayPD { get; set; }
        public string JunPD { get; set; }
        public string JulPD { get; set; }
        public string AugPD { get; set; }
        public string SeptPD { get; set; }
        public string OctPD { get; set; }
        public string NovPD { get; set; }
        public string DecPD { get; set; }
    }

    /// <summary>
    /// 分销商月度导入行
    /// </summary>
    public class InputMonthPD_fenModel : InputMonthPDModel
    {
        /// <summary>
        /// Every other column comes from InputMonthPDModel, so a change to the dealer row also
        /// changes the distributor row.
        /// </summary>
        public string stock { get; set; }
    }

    /// <summary>
    /// 经销商月度导入行
    /// </summary>
    public class InputMonthPDModel
    {
        public string SN { get; set; }
        public string customerCode { get; set; }
        public string customerName { get; set; }
        public string month { get; set; }
        public string monthPD { get; set; }
        public string monthReality { get; set; }
        public string question { get; set; }
        public string measure { get; set; }
        public string finishTime { get; set; }
        public string userid { get; set; }
        public string person { get; set; }
    }

    /// <summary>
    /// 年初数据导入列表 查询条件
    /// </summary>
    public class YearBeginParamModel
    {
        public string year { get; set; }
        /// <summary>
        /// pageIndex and pageSize are plain ints, so each binds as 0 when the request leaves it
        /// out.
        /// </summary>
        public int pageIndex { get; set; }
        public int pageSize { get; set; }
    }

    /// <summary>
    /// 年初数据导入列表
    /// </summary>
    public class YearBeginDataModel
    {
        /// <summary>
        /// The dates are kept as strings, so no date type or format is enforced on these rows.
        /// </summary>
        public string inputDate { get; set; }
        public string year { get; set; }
        public string creater { get; set; }
        public string createTime { get; set; }
    }

    /// <summary>
    /// 月度数据导入列表 查询条件
    /// </summary>
    public class MonthBeginParamModel
    {
        public string searchDate { get; set; }
        public int pageIndex { get; set; }
        public int pageSize { get; set; }
    }

    /// <summary>
    /// 月度数据导入列表
    /// </summary>
    public class MonthBeginDataModel
    {
        public string inputDate { get; set; }
        public string fillDate { get; set; }
        public string creater { get; set; }
        public string createTime { get; set; }
    }

    /// <summary>
    /// 大区全维度跟进表 查询条件
    /// </summary>
    public class RegionAllParamModel
    {
        public int pageIndex { get; set; }
        public int pageSize { get; set; }
    }

    /// <summary>
    /// 大区全维度跟进表
    /// </summary>
    public class RegionAllDataModel
    {
        public string region { get; set; }
        public string fillDate { get; set; }
    }
}
