/*
 * Shapes the sales-rep check-in view and the sales adviser configuration. It covers a state
 * filter, a result that groups people under role names, add and update requests that link an
 * adviser to member ids, a read-back of one configuration with its members, and an id-name pair
 * for sales map dropdowns.
 */
using System.Collections.Generic;

namespace Ralrolix.RF.Dtos
{
    /// <summary>
    /// 销售代表打卡情况 筛选状态
    /// </summary>
    public class value
    {
        /// <summary>
        /// The list has no initializer, so it is null when the request omits it.
        /// </summary>
        public List<string> state { get; set; }
    }

    /// <summary>
    /// 销售代表打卡情况
    /// </summary>
    public class GetSalesAgentInfoRes
    {
        public List<InfoResult> inforesult { get; set; }
    }

    /// <summary>
    /// 一个销售角色下的人员
    /// </summary>
    public class InfoResult
    {
        public string rolename { get; set; }
        public List<personinfo> personinfo { get; set; }
    }

    /// <summary>
    /// 人员及其当日状态
    /// </summary>
    public class personinfo
    {
        public string headurl { get; set; }
        public string personcode { get; set; }
        public string personname { get; set; }
        public string personstate { get; set; }
    }

    /// <summary>
    /// 新增配置
    /// </summary>
    public class AddConfigReq
    {
        /// <summary>
        /// salesadviser is a non-nullable decimal, so it binds as 0 when omitted.
        /// </summary>
        public decimal salesadviser { get; set; }
        /// <summary>
        /// Member ids are null when omitted, and duplicates are kept because a List does not reject
        /// them.
        /// </summary>
        public List<decimal> member { get; set; }
    }

    /// <summary>
    /// 更新配置
    /// </summary>
    public class UpdateConfigReq : AddConfigReq
    {
        /// <summary>
        /// The update sends the same adviser and members as the add request plus this set id, and a
        /// missing id binds as 0.
        /// </summary>
        public long salessetid { get; set; }
    }

    /// <summary>
    /// 查询配置
    /// </summary>
    public class SelectSingleConfigRes
    {
        public long setid { get; set; }
        public decimal salespersonid { get; set; }
        public string salesname { get; set; }
        public List<Member> Member { get; set; }
    }

    /// <summary>
    /// 配置的成员
    /// </summary>
    public class Member
    {
        public decimal memberid { get; set; }
        public decimal personid { get; set; }
        public string membername { get; set; }
    }

    /// <summary>
    /// 销售地图
    /// </summary>
    public class SalesMapDto
    {
        /// <summary>
        /// 下拉项（Id、名称）
        /// </summary>
        public class GetIdNameDataModel
        {
            /// <summary>
            /// The type is nested in SalesMapDto, so callers name it
            /// SalesMapDto.GetIdNameDataModel.
            /// </summary>
            public decimal id { get; set; }
            public string name { get; set; }
        }
    }
}
