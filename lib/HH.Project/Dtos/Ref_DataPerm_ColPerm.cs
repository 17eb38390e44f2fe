/*
 * SqlSugar entity whose DataPermId is a long, the same type as DataPerm_Setting.Id, and whose
 * ColPerm is an int.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>数据权限列权限</summary>
    public class Ref_DataPerm_ColPerm
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public int ColPerm { get; set; }
        public long DataPermId { get; set; }
        public decimal EditColId { get; set; }
    }
}
