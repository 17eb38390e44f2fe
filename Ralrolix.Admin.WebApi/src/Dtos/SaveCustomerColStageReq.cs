using System.Collections.Generic;

namespace Ralrolix.Admin.Dtos
{
    /// <summary>
    /// 客户字段任务必填阶段项
    /// </summary>
    public class SaveCustomerColStageReq
    {
        /// <summary>
        /// 可编辑字段Id
        /// </summary>
        public long FormEditColId { get; set; }
        /// <summary>
        /// 必填阶段Id List
        /// </summary>
        public List<decimal> StageidList { get; set; }
    }
}
