/*
 * SqlSugar entity holding a Description and a string Value for each generated Id.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>值运算符</summary>
    public class Enum_ValueOpe
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
    }
}
