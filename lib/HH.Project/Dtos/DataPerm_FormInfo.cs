/*
 * SqlSugar entity with a CanBeSelect flag and a FormName; preId is nullable, so a row may leave it
 * NULL.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>数据权限表单</summary>
    public class DataPerm_FormInfo
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public bool CanBeSelect { get; set; }
        public string FormName { get; set; }
        public decimal? preId { get; set; }
    }
}
