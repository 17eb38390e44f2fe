/*
 * SqlSugar entity describing one form column through several string columns.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>数据权限表单列</summary>
    public class DataPerm_FormColInfo
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string ConColType { get; set; }
        public string FormCol { get; set; }
        public string FormColDescript { get; set; }
        public string FormColFromTable { get; set; }
        public string FormColInitData { get; set; }
        public string FormColType { get; set; }
        /// <summary>
        /// FormId is a long, while this table's own Id is a decimal.
        /// </summary>
        public long FormId { get; set; }
        /// <summary>
        /// initColNameList maps to a column with this exact lower-case spelling.
        /// </summary>
        public string initColNameList { get; set; }
    }
}
