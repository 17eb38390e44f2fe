/*
 * SqlSugar entity with one non-nullable decimal column for each month, from JanPD to DecPD, plus
 * customer and creator fields.
 */
using System;
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>年初PD</summary>
    public class FU_YearStartPD
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        /// <summary>
        /// The month properties are in alphabetical rather than calendar order, and September is
        /// SeptPD, which is the column name SqlSugar uses.
        /// </summary>
        public decimal AprPD { get; set; }
        public decimal AugPD { get; set; }
        public string Creater { get; set; }
        public DateTime CreateTime { get; set; }
        public string CustomerCode { get; set; }
        public string CustomerName { get; set; }
        public decimal CustomerTypeId { get; set; }
        public decimal DecPD { get; set; }
        public decimal FebPD { get; set; }
        public decimal IdCreater { get; set; }
        public decimal IdCustomer { get; set; }
        public decimal JanPD { get; set; }
        public decimal JulPD { get; set; }
        public decimal JunPD { get; set; }
        public decimal MarPD { get; set; }
        public decimal MayPD { get; set; }
        public decimal NovPD { get; set; }
        public decimal OctPD { get; set; }
        public decimal SeptPD { get; set; }
        /// <summary>
        /// Year is a decimal column, so it is compared as a number, not as a date.
        /// </summary>
        public decimal Year { get; set; }
    }
}
