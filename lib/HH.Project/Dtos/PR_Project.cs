/*
 * SqlSugar entity for one project row with a generated Id. PR_ProjectHistory declares almost the
 * same set of columns, so adding or renaming a column here leaves the two sets different unless
 * that class changes too.
 */
using System;
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>项目</summary>
    public class PR_Project
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public decimal BuId { get; set; }
        public string Creater { get; set; }
        public DateTime CreateTime { get; set; }
        public string FailCause { get; set; }
        public decimal IdCooperateType { get; set; }
        public decimal IdCreater { get; set; }
        /// <summary>
        /// IdDealerStr, IdProductTypeStr and IdProjectPersonStr are strings, unlike the decimal Id
        /// columns beside them, so their content format is set by whatever writes them.
        /// </summary>
        public string IdDealerStr { get; set; }
        public decimal IdModifier { get; set; }
        public string IdProductTypeStr { get; set; }
        public decimal IdProjectLeader { get; set; }
        public string IdProjectPersonStr { get; set; }
        public decimal IdProjectType { get; set; }
        public decimal IdStage { get; set; }
        public decimal IdTerminalCustomer { get; set; }
        public string IdTerminalLevel { get; set; }
        public decimal IdTerminalSales { get; set; }
        public string KeyDemand { get; set; }
        public string KeyFactor { get; set; }
        public string Modifier { get; set; }
        /// <summary>
        /// ModifyTime is non-nullable, so a new row without it set is written as DateTime.MinValue.
        /// </summary>
        public DateTime ModifyTime { get; set; }
        public string PauseCause { get; set; }
        public decimal? Possibility { get; set; }
        public string ProjectName { get; set; }
        public string SuccessCause { get; set; }
        public decimal? TargetAmount { get; set; }
    }
}
