using System.Collections.Generic;

namespace Ralrolix.Admin.Dtos
{
    /// <summary>
    /// 客户下拉列表条件
    /// </summary>
    public class CustomerSelectReq
    {
        /// <summary>
        /// 客户内码List
        /// </summary>
        public List<decimal> CustomerIdList { get; set; }
        /// <summary>
        /// 搜索关键词
        /// </summary>
        public string value { get; set; }
    }

    /// <summary>
    /// 分享客户
    /// </summary>
    public class ShareCustomerReq
    {
        /// <summary>
        /// 分享的客户内码List
        /// </summary>
        public List<decimal> ShareCustomerList { get; set; }
        /// <summary>
        /// 被分享的销售人员内码List
        /// </summary>
        public List<decimal> SalesPersonList { get; set; }
        /// <summary>
        /// 共享模块Id List
        /// </summary>
        public List<long> ShareModelList { get; set; }
    }

    /// <summary>
    /// 取消分享
    /// </summary>
    public class CancelShareReq
    {
        /// <summary>
        /// 客户内码List
        /// </summary>
        public List<decimal> CustomerIdList { get; set; }
        /// <summary>
        /// 共享任务Id
        /// </summary>
        public long? ShareDetailId { get; set; }
    }

    /// <summary>
    /// 改变共享模块
    /// </summary>
    public class ChangeShareModelReq
    {
        /// <summary>
        /// 共享任务Id
        /// </summary>
        public long ShareDetailId { get; set; }
        /// <summary>
        /// 共享模块Id List
        /// </summary>
        public List<long> ShareModelIdList { get; set; }
    }

    /// <summary>
    /// 分享前判断客户是否可被共享
    /// </summary>
    public class CustomerCanBeSareReq
    {
        /// <summary>
        /// 客户内码List
        /// </summary>
        public List<decimal> CustomerIdList { get; set; }
    }
}
