/*
 * SqlSugar entity for the lines of a product trial application, with quantity, unit price and
 * amount. It carries formInstanceId as the application does, but declares no navigation to it.
 */
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>产品试用申请明细</summary>
    public class ABP_ProductTrialDetail
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public decimal? ApplyNum { get; set; }
        public string formInstanceId { get; set; }
        public string ProductBusiness { get; set; }
        public string ProductName { get; set; }
        public string ProductNumber { get; set; }
        public string Remark { get; set; }
        public decimal? SumAmount { get; set; }
        public decimal? UnitPrice { get; set; }
    }
}
