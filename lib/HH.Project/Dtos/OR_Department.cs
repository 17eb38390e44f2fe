/*
 * SqlSugar entity holding Code, CodeDepartment and Name under a generated Id.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>部门</summary>
    public class OR_Department
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string Code { get; set; }
        public string CodeDepartment { get; set; }
        public string Name { get; set; }
    }
}
