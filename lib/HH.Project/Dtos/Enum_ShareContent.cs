/*
 * SqlSugar entity made of a generated long Id and a TableName string.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>共享内容</summary>
    public class Enum_ShareContent
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public long Id { get; set; }
        public string TableName { get; set; }
    }
}
