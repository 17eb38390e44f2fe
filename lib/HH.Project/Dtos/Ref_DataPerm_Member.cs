/*
 * SqlSugar entity with a long DataPermId, a string MemberCode and an int MemberIdType.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>数据权限成员</summary>
    public class Ref_DataPerm_Member
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public long DataPermId { get; set; }
        public string MemberCode { get; set; }
        public int MemberIdType { get; set; }
    }
}
