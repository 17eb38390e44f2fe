/*
 * Returns one page of a list, taking a page index or size of zero as page 1 and 20 items per page.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// app端首页相关
    /// </summary>
    public partial class AppHomeController : ControllerBase
    {
        /// <summary>
        /// 分割集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_list">原始集合</param>
        /// <param name="PageIndex">当前分页量\返回结果中取第几条数据</param>
        /// <param name="PageSize">每页分页量\返回结果中取几条数据</param>
        /// <returns></returns>
        public static List<T> SplitList<T>(List<T> _list, int PageIndex, int PageSize)
        {
            //关于PageIndex,PageSize一个大于0的整数务必有个初始值,防止出现被除数为0的情况
            int i = PageIndex == 0 ? 1 : PageIndex;
            // Example: 45 items with size 20 give ceil(45/20) = 3 pages.
            int j = PageSize == 0 ? 20 : PageSize;
            //支持多页,向上取整
            int PageCount = (int)Math.Ceiling(Convert.ToDecimal(_list.Count) / j);

            if (PageCount >= i)
            {
                // Page 3 of the example skips 40 items and takes the remaining 5.
                return _list.Skip((i - 1) * j).Take(j).ToList();
            }
            else
            {
                // An index past the last page returns the original list object itself, not an
                // empty list.
                return _list;
            }
        }
    }
}
