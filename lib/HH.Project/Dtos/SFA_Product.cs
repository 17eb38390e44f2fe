/*
 * SqlSugar entity with product details, creator fields and three optional dates.
 */
using System;
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>产品</summary>
    public class SFA_Product
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public decimal BuId { get; set; }
        public string Creater { get; set; }
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// DownDate, ListedDate and PlanlistedDate are nullable, so unset dates store NULL rather
        /// than DateTime.MinValue.
        /// </summary>
        public DateTime? DownDate { get; set; }
        public decimal IdCreater { get; set; }
        public DateTime? ListedDate { get; set; }
        public DateTime? PlanlistedDate { get; set; }
        public string ProductCode { get; set; }
        public string ProductInfo { get; set; }
        public decimal ProductMangerId { get; set; }
        public string ProductName { get; set; }
        /// <summary>
        /// Nullable, so NULL stays distinct from a price of 0.
        /// </summary>
        public decimal? ProductPrice { get; set; }
        public bool Ps { get; set; }
        public bool State { get; set; }
    }
}
