/*
 * SqlSugar entity matching PR_ProjectProgressChart, except that CreateTime is nullable and an int
 * IdProjectHistory replaces IdProject.
 */
using System;
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>项目进度历史</summary>
    public class PR_ProjectProgressChartHistory
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string Creater { get; set; }
        /// <summary>
        /// Nullable here, so copying into PR_ProjectProgressChart needs a value for CreateTime.
        /// </summary>
        public DateTime? CreateTime { get; set; }
        public DateTime? Date { get; set; }
        public decimal? FinishNumber { get; set; }
        public decimal IdCreater { get; set; }
        public decimal IdPerson { get; set; }
        public int IdProjectHistory { get; set; }
        public string Memo { get; set; }
        public string Task { get; set; }
    }
}
