/*
 * SqlSugar entity with a database-generated Id whose Code, MenuCode and Name properties each map
 * to a column of the same name.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>功能权限</summary>
    public class BA_FunctionAuth
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string Code { get; set; }
        public string MenuCode { get; set; }
        public string Name { get; set; }
    }
}
