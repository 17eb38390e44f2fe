/*
 * A SqlSugar entity with a decimal identity key and a required CreateTime. Date and Time are
 * separate strings, so sorting or comparing by them is textual. Its columns match
 * WP_VisitPlanRecord one for one.
 */
using System;
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>回访计划</summary>
    public class WP_ReturnVisitPlanRecord
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public DateTime CreateTime { get; set; }
        public string Date { get; set; }
        public decimal IdCreater { get; set; }
        public decimal IdCustomer { get; set; }
        public int IdPlanType { get; set; }
        public string OrderForecast { get; set; }
        public string Time { get; set; }
        public string VisitingStage { get; set; }
    }
}
