/*
 * Maps a row with a decimal identity primary key, a decimal person id and two times, either of
 * which may be null.
 */
using System;
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>请假记录</summary>
    public class WP_LeaveRecord
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public DateTime? EndTime { get; set; }
        public decimal IdPerson { get; set; }
        public DateTime? StartTime { get; set; }
    }
}
