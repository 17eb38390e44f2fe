/*
 * SqlSugar entity with a generated long Id, an int FormId and name and description texts.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>数据权限设置</summary>
    public class DataPerm_Setting
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public long Id { get; set; }
        public int FormId { get; set; }
        /// <summary>
        /// IsShare and ShareID are both nullable and are stored independently.
        /// </summary>
        public bool? IsShare { get; set; }
        public string PermDescribe { get; set; }
        public string PermName { get; set; }
        public long? ShareID { get; set; }
    }
}
