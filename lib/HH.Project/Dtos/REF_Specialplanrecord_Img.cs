/*
 * SqlSugar entity pairing ImageId with SpecialplanrecordId, with an int Type on each row.
 */
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>非拜访计划图片</summary>
    public class REF_Specialplanrecord_Img
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public decimal ImageId { get; set; }
        public decimal SpecialplanrecordId { get; set; }
        public int Type { get; set; }
    }
}
