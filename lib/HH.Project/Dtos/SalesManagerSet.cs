/*
 * SqlSugar entity with a generated long Id, an Enable flag and a decimal SalesAdviser.
 */
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>销售经理设置</summary>
    public class SalesManagerSet
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public long Id { get; set; }
        public bool Enable { get; set; }
        public decimal SalesAdviser { get; set; }
    }
}
