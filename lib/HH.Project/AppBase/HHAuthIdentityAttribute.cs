using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Ralrolix.AppBase.Dtos.ResDtos;
using System;
using System.Linq;
using System.Security.Claims;
using System.Text;

namespace Ralrolix.AppBase.Filters
{
    /// <summary>
    /// 登录验证：token为账号的Base64，解出后作为当前用户（User.Identity.Name）
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class HHAuthIdentityAttribute : Attribute, IAuthorizationFilter
    {
        public void OnAuthorization(AuthorizationFilterContext context)
        {
            if (context.ActionDescriptor.EndpointMetadata.OfType<IAllowAnonymous>().Any())
                return;
            string authorization = context.HttpContext.Request.Headers["Authorization"].ToString();
            string account = null;
            if (authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    account = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(7).Trim()));
                }
                catch (FormatException)
                {
                    account = null;
                }
            }
            if (string.IsNullOrWhiteSpace(account))
            {
                context.Result = new ObjectResult(ResultData.Fail("未登录或token无效！")) { StatusCode = 401 };
                return;
            }
            context.HttpContext.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, account) }, "Bearer"));
        }
    }
}
