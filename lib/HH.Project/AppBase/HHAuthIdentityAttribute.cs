/*
 * Authorization filter that expects an Authorization header "Bearer <base64 of
 * account>.<signature>". It recomputes the signature over the decoded account bytes and compares
 * it in fixed time. On a match it sets a ClaimsPrincipal whose Name is the account. Otherwise it
 * ends the request with status 401 and a ResultData.Fail body. Signature is public and static, so
 * any code holding the same TokenSecret can produce matching tokens.
 */
using HH.Dingtalk.Core;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Ralrolix.AppBase.Dtos.ResDtos;
using System;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;

namespace Ralrolix.AppBase.Filters
{
    /// <summary>
    /// 登录验证：token为“账号的Base64.签名”，签名相符时账号作为当前用户（User.Identity.Name）
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class HHAuthIdentityAttribute : Attribute, IAuthorizationFilter
    {
        public void OnAuthorization(AuthorizationFilterContext context)
        {
            // Endpoints marked AllowAnonymous skip every check and leave User unchanged.
            if (context.ActionDescriptor.EndpointMetadata.OfType<IAllowAnonymous>().Any())
                return;
            string authorization = context.HttpContext.Request.Headers["Authorization"].ToString();
            string account = null;
            if (authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // Substring(7) drops "Bearer ". The base64 alphabet has no '.', so a
                    // well-formed token splits into exactly two parts.
                    string[] token = authorization.Substring(7).Trim().Split('.');
                    byte[] bytes = Convert.FromBase64String(token[0]);
                    // FixedTimeEquals returns false when lengths differ, so the comparison time
                    // does not reveal how much of the signature matched. Example: account "abc"
                    // gives the first part "YWJj", and the second part must equal Signature over
                    // those three bytes.
                    account = token.Length == 2 && CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(Signature(bytes)), Encoding.UTF8.GetBytes(token[1])) ? Encoding.UTF8.GetString(bytes) : null;
                }
                catch (FormatException)
                {
                    // A first part that is not valid base64 is treated the same as no login.
                    account = null;
                }
            }
            // This also rejects a correctly signed empty or whitespace account.
            if (string.IsNullOrWhiteSpace(account))
            {
                context.Result = new ObjectResult(ResultData.Fail("未登录或token无效！")) { StatusCode = 401 };
                return;
            }
            // Downstream code reads the account through User.Identity.Name.
            context.HttpContext.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, account) }, "Bearer"));
        }

        /// <summary>
        /// token签名：以TokenSecret为密钥对账号做HMAC-SHA256
        /// </summary>
        public static string Signature(byte[] account)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(AllCore.TokenSecret)))
            {
                // HMAC-SHA256 keyed with the UTF-8 bytes of AllCore.TokenSecret, returned as
                // base64, which is the same text form compared in OnAuthorization.
                return Convert.ToBase64String(hmac.ComputeHash(account));
            }
        }
    }
}
