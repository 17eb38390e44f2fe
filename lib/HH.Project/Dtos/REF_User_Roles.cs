/*
 * SqlSugar entity pairing IdSysRoles with IdSysUsers under a generated Id.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>用户角色</summary>
    public class REF_User_Roles
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public decimal IdSysRoles { get; set; }
        public decimal IdSysUsers { get; set; }
    }
}
