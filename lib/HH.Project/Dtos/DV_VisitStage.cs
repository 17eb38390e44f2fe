/*
 * SqlSugar entity with both Name and StageName columns, a Definition and a decimal Sn.
 */
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>拜访阶段</summary>
    public class DV_VisitStage
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string Definition { get; set; }
        public decimal IdType { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Sn is a decimal, not an int, and reads 0 when unset.
        /// </summary>
        public decimal Sn { get; set; }
        public string StageName { get; set; }
    }
}
