/*
 * SqlSugar entity with a generated Id, a Name, a Describe text and an optional IdParent.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>系统枚举</summary>
    public class BA_SysEnType
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string Describe { get; set; }
        public decimal? IdParent { get; set; }
        /// <summary>父级Id（IdParent 的别名）</summary>
        public decimal? ParentId => IdParent;
        public string Name { get; set; }
    }
}
