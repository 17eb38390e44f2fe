/*
 * SqlSugar entity that maps a generated decimal Id and a long FromColId.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>表单列变量</summary>
    public class Ref_FormCol_Variablecs
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public long FromColId { get; set; }
    }
}
