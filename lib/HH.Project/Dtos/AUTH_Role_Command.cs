/*
 * SqlSugar entity, named AUTH_Role_Command, that pairs IdFunctionAuth with IdSysRoles under a
 * database-generated Id.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>角色功能权限</summary>
    public class AUTH_Role_Command
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public decimal IdFunctionAuth { get; set; }
        public decimal IdSysRoles { get; set; }
    }
}
