/*
 * SqlSugar user entity; DataControlMethod matches UserName against a person's PsnNum to find
 * roles.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>系统用户</summary>
    public class AC_SysUsers
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string UserName { get; set; }
    }
}
