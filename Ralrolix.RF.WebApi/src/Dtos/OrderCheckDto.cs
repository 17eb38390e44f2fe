/*
 * Defines paged query conditions and result rows for the sales performance detail table and for
 * order verification. The verification query inherits the performance paging fields. Its row is a
 * separate type that adds confirmation, balance, reason and postponed-month fields. All row values
 * are strings.
 */
namespace Ralrolix.RF.Dtos.OrderCheckDto
{
    /// <summary>
    /// 销售业绩明细表 查询条件
    /// </summary>
    public class SalesPerformanceParamModel
    {
        /// <summary>
        /// Both values are ints, so each binds as 0 when it is missing from the request JSON.
        /// </summary>
        public int pageSize { get; set; }
        public int pageIndex { get; set; }
    }

    /// <summary>
    /// 销售业绩明细表
    /// </summary>
    public class SalesPerformanceDataModel
    {
        public string state { get; set; }
        public string salesName { get; set; }
        public string customerName { get; set; }
        /// <summary>
        /// Amounts and quotas are strings, so any arithmetic on them needs a parse first.
        /// </summary>
        public string orderAmount { get; set; }
        public string dealer { get; set; }
        public string dealerQuta { get; set; }
        public string confirmSales { get; set; }
    }

    /// <summary>
    /// 订单核报 查询条件
    /// </summary>
    public class OrderVerificationParamModel : SalesPerformanceParamModel
    {
    }

    /// <summary>
    /// 订单核报
    /// </summary>
    public class OrderVerificationDataModel
    {
        public string state { get; set; }
        public string confirmDate { get; set; }
        public string salesName { get; set; }
        public string customerName { get; set; }
        public string orderAmount { get; set; }
        public string dealer { get; set; }
        public string dealerQuta { get; set; }
        public string orderBalance { get; set; }
        public string isConfirm { get; set; }
        public string reason { get; set; }
        public string postponedMonth { get; set; }
    }
}
