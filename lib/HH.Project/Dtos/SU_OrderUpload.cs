/*
 * SqlSugar entity whose non-key columns all have lower-case names that match the property
 * spellings.
 */
using System;
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>订单上传</summary>
    public class SU_OrderUpload
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public int approvalprocessstate { get; set; }
        public bool auditstate { get; set; }
        public string createperson { get; set; }
        public DateTime createtime { get; set; }
        public decimal ordermoney { get; set; }
        public decimal refsalesmangerpersonid { get; set; }
        public decimal salesmanagersetid { get; set; }
        /// <summary>
        /// time is nullable, while createtime is required.
        /// </summary>
        public DateTime? time { get; set; }
    }
}
