/*
 * SqlSugar entity for one visit row with a generated Id and mostly nullable time fields.
 */
using System;
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>日拜访记录</summary>
    public class DV_DayVisitRecord
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string Creater { get; set; }
        /// <summary>
        /// CreateTime and IdCreater are nullable here, unlike in most entities in this namespace.
        /// </summary>
        public DateTime? CreateTime { get; set; }
        public decimal? IdCreater { get; set; }
        public decimal IdProject { get; set; }
        public decimal IdVisitStage { get; set; }
        /// <summary>
        /// IdVisitType is an int, while the other Id columns here are decimals.
        /// </summary>
        public int IdVisitType { get; set; }
        public DateTime? InTime { get; set; }
        public string Memo { get; set; }
        public decimal? OrderAmount { get; set; }
        public DateTime? OutTime { get; set; }
        public decimal VisitCustomerId { get; set; }
        public string VisitResult { get; set; }
        public int VisitState { get; set; }
        public DateTime? VisitTime { get; set; }
    }
}
