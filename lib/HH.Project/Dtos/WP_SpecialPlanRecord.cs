/*
 * A SqlSugar entity with a decimal identity key. Its places, coordinates, dates and sign times are
 * all kept as strings. The amount and the supplier and terminal selections are optional decimals,
 * and VisitState is a plain int.
 */
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>非拜访计划</summary>
    public class WP_SpecialPlanRecord
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string address { get; set; }
        public string CcIdStr { get; set; }
        public decimal IdPerson { get; set; }
        /// <summary>
        /// IdPlanType is decimal here but int in WP_VisitPlanRecord and WP_ReturnVisitPlanRecord.
        /// </summary>
        public decimal IdPlanType { get; set; }
        public string inaddress { get; set; }
        public string inlatitude { get; set; }
        public string inlongitude { get; set; }
        public string insigndatetime { get; set; }
        public decimal? IntendedAmount { get; set; }
        public string IntentionTime { get; set; }
        /// <summary>
        /// Coordinates are strings, the same form Distance.GetLongLatByAddress returns, so its
        /// values fit here without conversion.
        /// </summary>
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string Memo { get; set; }
        public string outaddress { get; set; }
        public string outlatitude { get; set; }
        public string outlongitude { get; set; }
        public string outsigndatetime { get; set; }
        public string PlanDate { get; set; }
        public string plantitle { get; set; }
        public decimal? SupplierSelect { get; set; }
        public decimal? TerminalSelect { get; set; }
        public int VisitState { get; set; }
    }
}
