/*
 * SqlSugar entity recording Creater, IdCreater, CreateTime and an int Type for each generated Id.
 */
using System;
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>月度跟进导入日志</summary>
    public class FU_MonthInputLog
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string Creater { get; set; }
        public DateTime CreateTime { get; set; }
        public decimal IdCreater { get; set; }
        public int Type { get; set; }
    }
}
