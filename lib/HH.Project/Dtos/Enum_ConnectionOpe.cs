/*
 * SqlSugar entity that maps only its generated decimal Id.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>条件连接符</summary>
    public class Enum_ConnectionOpe
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
    }
}
