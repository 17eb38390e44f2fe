/*
 * SqlSugar entity in which IdProject is an int, while IdContacts and IdContactsFunction are
 * decimals.
 */
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>项目联系人</summary>
    public class PR_ProjectContacts
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public decimal IdContacts { get; set; }
        public decimal IdContactsFunction { get; set; }
        public int IdProject { get; set; }
    }
}
