/*
 * A SqlSugar entity of three long columns, with Id as the database-generated identity primary key.
 */
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>客户共享模块</summary>
    public class Share_DetailInfo_Model
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public long Id { get; set; }
        public long ShareDetailInfoId { get; set; }
        public long ShareModelid { get; set; }
    }
}
