/*
 * SqlSugar entity with a generated Id and creator fields.
 */
using System;
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>月度跟进录入</summary>
    public class FU_MonthInput
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string Creater { get; set; }
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// FinishTime and YearMonth are strings, not DateTime, so their format is set by whatever
        /// writes them.
        /// </summary>
        public string FinishTime { get; set; }
        public decimal IdCreater { get; set; }
        public decimal IdCustomer { get; set; }
        public decimal IdPerson { get; set; }
        public string Measure { get; set; }
        /// <summary>
        /// MonthPD, MonthReality and Stock are non-nullable decimals that are written as 0 when
        /// unset.
        /// </summary>
        public decimal MonthPD { get; set; }
        public decimal MonthReality { get; set; }
        public string Question { get; set; }
        public decimal Stock { get; set; }
        public string YearMonth { get; set; }
    }
}
