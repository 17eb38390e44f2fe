/*
 * Returns the name of the current HTTP request's user, or null when there is no request context,
 * user or identity.
 */
using Microsoft.AspNetCore.Http;

namespace HH.Project.Utils
{
    /// <summary>
    /// 通用帮助
    /// </summary>
    public static class UtilityHelper
    {
        /// <summary>
        /// 当前请求的登录名(钉钉账号)
        /// </summary>
        public static string GetAuthNameName()
        {
            return new HttpContextAccessor().HttpContext?.User?.Identity?.Name;
        }
    }
}
