/*
 * SqlSugar entity with a long Id, a long DataPermId and an int RangeType.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>数据权限范围</summary>
    public class Ref_DataPerm_Range
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public long Id { get; set; }
        public long DataPermId { get; set; }
        public int RangeType { get; set; }
    }
}
