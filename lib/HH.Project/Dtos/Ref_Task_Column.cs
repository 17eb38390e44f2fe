/*
 * SqlSugar entity pairing a long ColumnId with a decimal StageId.
 */
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>阶段必填列</summary>
    public class Ref_Task_Column
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public long ColumnId { get; set; }
        public decimal StageId { get; set; }
    }
}
