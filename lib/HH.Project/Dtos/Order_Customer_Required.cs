/*
 * SqlSugar entity with a generated long Id; CustomerColid is a long, while the other identifiers
 * are decimals.
 */
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>客户阶段必填项</summary>
    public class Order_Customer_Required
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public long Id { get; set; }
        public long CustomerColid { get; set; }
        public decimal CustomerId { get; set; }
        public decimal personid { get; set; }
        public decimal StageId { get; set; }
    }
}
