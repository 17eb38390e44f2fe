/*
 * SqlSugar entity holding a Task text and three decimal identifier columns under a generated Id.
 */
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>阶段任务</summary>
    public class DV_StageTask
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public decimal BuId { get; set; }
        public decimal IdStage { get; set; }
        public decimal IdType { get; set; }
        public string Task { get; set; }
    }
}
