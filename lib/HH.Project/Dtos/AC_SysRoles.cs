/*
 * SqlSugar role entity. DataControlMethod matches roles by Name in its admin and sales-assistant
 * checks and by Code in member rules, and filters them by RoleGroup and BuName.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>角色</summary>
    public class AC_SysRoles
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string BelongBU { get; set; }
        public string BuName { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string OrgId { get; set; }
        public int RFlags { get; set; }
        public string RoleGroup { get; set; }
    }
}
