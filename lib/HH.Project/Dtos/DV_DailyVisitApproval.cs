/*
 * SqlSugar entity pairing an int ApprovalStatues with a decimal DayVistId under a generated Id.
 */
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>日拜访审批</summary>
    public class DV_DailyVisitApproval
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public int ApprovalStatues { get; set; }
        public decimal DayVistId { get; set; }
    }
}
