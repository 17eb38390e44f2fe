/*
 * SqlSugar entity in which UserId, ManagerUserid and OfficeSpace are plain string columns.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>人员扩展信息</summary>
    public class OR_PersonExtension
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string ManagerUserid { get; set; }
        public string OfficeSpace { get; set; }
        public string UserId { get; set; }
    }
}
