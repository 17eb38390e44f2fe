/*
 * SqlSugar entity in which Connectid is the only nullable value-type column and the order property
 * maps to a column named order.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>数据权限范围内容</summary>
    public class Ref_RefRange_Content
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public int ColMatchId { get; set; }
        public int ColOpeId { get; set; }
        public int? Connectid { get; set; }
        public int FormColId { get; set; }
        public int order { get; set; }
        public long RefDataPermRangeId { get; set; }
        public string Value { get; set; }
    }
}
