/*
 * SqlSugar entity made of a generated decimal Id and a Description.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>列匹配方式</summary>
    public class Enum_ColMatchType
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string Description { get; set; }
    }
}
