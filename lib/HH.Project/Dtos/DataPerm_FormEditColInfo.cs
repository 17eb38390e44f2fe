/*
 * SqlSugar entity keyed by a database-generated long Id.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>数据权限表单编辑列</summary>
    public class DataPerm_FormEditColInfo
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public long Id { get; set; }
        public string FormCol { get; set; }
        /// <summary>
        /// FormColBack is a separate column from FormCol; nothing here links the two.
        /// </summary>
        public string FormColBack { get; set; }
        public string FormColDescript { get; set; }
        public long FormId { get; set; }
    }
}
