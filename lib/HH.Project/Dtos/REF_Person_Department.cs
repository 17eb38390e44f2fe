/*
 * SqlSugar entity pairing a string CodeDepartment with a decimal IdPerson.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>人员部门</summary>
    public class REF_Person_Department
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string CodeDepartment { get; set; }
        public decimal IdPerson { get; set; }
    }
}
