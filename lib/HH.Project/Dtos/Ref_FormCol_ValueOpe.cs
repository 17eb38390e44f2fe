/*
 * SqlSugar entity pairing a long FromColId with a decimal ValueOpeId.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>表单列值运算符</summary>
    public class Ref_FormCol_ValueOpe
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public long FromColId { get; set; }
        public decimal ValueOpeId { get; set; }
    }
}
