/*
 * Request shapes for sales order uploads: attachment upload metadata, a new adviser order with
 * amount, manager id and optional time, batch-download filters, and a list of selected record ids.
 */
using System;
using System.Collections.Generic;

namespace Ralrolix.RF.Dtos.SalesUploadDto
{
    /// <summary>
    /// 上传订单附件
    /// </summary>
    public class UpLoadSalesFileModel
    {
        public string SalesName { get; set; }
        public long OrderUploadid { get; set; }
        public string Time { get; set; }
    }

    /// <summary>
    /// 新增销售顾问订单上传
    /// </summary>
    public class AddSalesUploadModel
    {
        public decimal ordermoney { get; set; }
        public decimal refsalesmangerpersonid { get; set; }
        /// <summary>
        /// The time is nullable, so an omitted value stays null rather than becoming
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? time { get; set; }
    }

    /// <summary>
    /// 批量下载 查询条件
    /// </summary>
    public class GetSalesUploadListModel
    {
        public string value { get; set; }
        /// <summary>
        /// The range bounds are plain strings, and their format is not checked on binding.
        /// </summary>
        public string starttime { get; set; }
        public string endtime { get; set; }
        public List<decimal> saleid { get; set; }
    }

    /// <summary>
    /// 选中的单据
    /// </summary>
    public class selected
    {
        public List<long> idlist { get; set; }
    }
}
