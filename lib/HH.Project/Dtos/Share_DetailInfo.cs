/*
 * SqlSugar entity with a generated long Id, a required CreateTime and three decimal columns.
 */
using System;
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>客户共享明细</summary>
    public class Share_DetailInfo
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public long Id { get; set; }
        public DateTime CreateTime { get; set; }
        public decimal ShareCustomer { get; set; }
        public decimal SharePerson { get; set; }
        public decimal TargetPerson { get; set; }
    }
}
