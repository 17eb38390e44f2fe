/*
 * SqlSugar entity pairing a long FromColId with a decimal MatchTypeId.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>表单列匹配方式</summary>
    public class Ref_FormCol_MatchType
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public long FromColId { get; set; }
        public decimal MatchTypeId { get; set; }
    }
}
