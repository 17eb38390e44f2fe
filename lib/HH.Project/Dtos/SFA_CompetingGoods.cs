/*
 * SqlSugar entity with a BrandName, creator fields and a non-nullable State flag.
 */
using System;
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>竞品</summary>
    public class SFA_CompetingGoods
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string BrandName { get; set; }
        /// <summary>
        /// BUid is a string column in this table.
        /// </summary>
        public string BUid { get; set; }
        public string Creater { get; set; }
        public DateTime CreateTime { get; set; }
        public decimal IdCreater { get; set; }
        public bool State { get; set; }
    }
}
