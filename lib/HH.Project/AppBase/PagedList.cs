using System.Collections.Generic;

namespace Ralrolix.AppBase.Dtos.ResDtos
{
    /// <summary>
    /// 分页数据
    /// </summary>
    public class PagedList<T>
    {
        /// <summary>
        /// 总条数
        /// </summary>
        public int TotalItemCount { get; set; }
        /// <summary>
        /// 总页数
        /// </summary>
        public int PageCount { get; set; }
        /// <summary>
        /// 每页条数
        /// </summary>
        public int PageSize { get; set; }
        /// <summary>
        /// 当前页
        /// </summary>
        public int PageIndex { get; set; }
        /// <summary>
        /// 当前页数据
        /// </summary>
        public List<T> DataList { get; set; }
    }
}
