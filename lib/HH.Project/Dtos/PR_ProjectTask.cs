/*
 * SqlSugar entity holding both IdProject and IdProjectHistory as decimals, with IdStage and
 * IdTask.
 */
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>项目任务</summary>
    public class PR_ProjectTask
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public decimal IdProject { get; set; }
        public decimal IdProjectHistory { get; set; }
        public decimal IdStage { get; set; }
        public decimal IdTask { get; set; }
        /// <summary>
        /// A bool?, so a row has three states: true, false or NULL.
        /// </summary>
        public bool? IsFinish { get; set; }
        public string Memo { get; set; }
    }
}
