/*
 * SqlSugar entity pairing a decimal IdPerson with an int IdProject.
 */
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>项目人员</summary>
    public class PR_ProjectPerson
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public decimal IdPerson { get; set; }
        public int IdProject { get; set; }
    }
}
