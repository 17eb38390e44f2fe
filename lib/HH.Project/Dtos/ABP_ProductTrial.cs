/*
 * SqlSugar entity for a product trial application, keyed by an identity Id. It shares
 * formInstanceId with ABP_ProductTrialDetail. ColInitData looks rows up by Id and shows
 * serialNumber as the name.
 */
using System;
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>产品试用申请</summary>
    public class ABP_ProductTrial
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string Applicant { get; set; }
        public DateTime? ApplyDate { get; set; }
        public decimal? ApplySum { get; set; }
        public string Customer { get; set; }
        public string formInstanceId { get; set; }
        public string IsRecycle { get; set; }
        public string Reasons { get; set; }
        public DateTime? RecycleDate { get; set; }
        public DateTime? ReportDate { get; set; }
        public string serialNumber { get; set; }
    }
}
