/*
 * SqlSugar entity pairing a decimal PersonId with a long SalesManagerId.
 */
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>销售经理管理人员</summary>
    public class Ref_SalesManger_Person
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public decimal PersonId { get; set; }
        public long SalesManagerId { get; set; }
    }
}
