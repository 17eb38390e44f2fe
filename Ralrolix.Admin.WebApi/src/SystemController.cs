/*
 * Issues login tokens. Token first requires an Authorization header whose second space-separated
 * part base64-decodes to exactly the configured client id and secret joined by a colon. It then
 * authenticates either by account and password when grant_type is "password", or otherwise by
 * exchanging a DingTalk code for a user id. Either way the name must exist both as an AC_SysUsers
 * user name and as an OR_Person person number, and the token is that name in base64, a dot, and an
 * HHAuthIdentityAttribute signature over the same bytes. Any exception is logged and replaced by
 * one fixed failure message.
 */
using HH.Dingtalk.Core;
using HH.Dingtalk.Core.AccessToken;
using HH.Project.Data;
using HH.Project.Dtos;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Text;



namespace Ralrolix.Admin.WebApi
{
    [Route("[controller]")]
    [Microsoft.AspNetCore.Mvc.ApiController]
    public class SystemController : ControllerBase
    {

        /// <summary>
        /// Returns a constant string and touches no database.
        /// </summary>
        [HttpGet]
        public string Get()
        {
            return "Hello Word";
        }

        /// <summary>
        /// 获取token
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("Token")]
        public object Token(TokenParam param)
        {
            try
            {

                // Only grant type, account and code are logged, never the password; the
                // null-conditional access lets this line run with a null param, though the
                // grant_type check below then throws into the catch.
                LogHelper.WriteLog(JsonConvert.SerializeObject(new { param?.grant_type, param?.account, param?.code }), "token传值");

                SqlSugarContext sqlSugarContext = new SqlSugarContext();
                using (SqlSugar.SqlSugarClient db = sqlSugarContext.DbContext)
                {
                    var Authorization = new Microsoft.Extensions.Primitives.StringValues();
                    // A missing header fails at once; a value with no space, or whose second part
                    // is not valid base64, throws below and ends in the generic failure.
                    if (!HttpContext.Request.Headers.TryGetValue("Authorization", out Authorization))
                    {
                        return ResultData.Fail("Authorization不正确！");
                    }
                    var headerByte = Convert.FromBase64String(Authorization.ToString().Split(' ')[1]);
                    var authorizationStr = Encoding.Default.GetString(headerByte);

                    LogHelper.WriteLog(authorizationStr.Split(':')[0], "token的authorizationStr");
                    if (string.IsNullOrEmpty(authorizationStr))
                    {
                        return ResultData.Fail("token的authorizationStr为空！");
                    }
                    // The decoded text must match character for character, e.g. client id abc and
                    // secret xyz require exactly abc:xyz.
                    if (!(authorizationStr == AllCore.ClientId + ":" + AllCore.ClientSecret))
                    {
                        LogHelper.WriteLog(AllCore.ClientId, "clientId或clientSecret不正确");
                        return ResultData.Fail("clientId或clientSecret不正确！");
                    }

                    if (param.grant_type == "password")
                    {
                        LogHelper.WriteLog(AllCore.ClientId, "系统ClientId");

                        LogHelper.WriteLog("开始", "token开始");
                        //账户密码长期密码登录
                        var userData = db.Queryable<AC_SysUsers>().First(w => w.UserName == param.account);
                        // Both lookups use the same account value.
                        var personData = db.Queryable<OR_Person>().First(w => w.PsnNum == param.account);
                        LogHelper.WriteLog("结束", "token开始");
                        if (userData == null || personData == null)
                        {
                            return ResultData.Fail("账号不存在!");

                        }

                        if (param.password != "<password>")
                        {
                            return ResultData.Fail("密码不正确!");
                        }
                        byte[] bytes = Encoding.Default.GetBytes(userData.UserName);
                        string token = Convert.ToBase64String(bytes) + "." + HHAuthIdentityAttribute.Signature(bytes);
                        return ResultData.Success(token);
                    }
                    else
                    {
                        //钉钉登录
                        LogHelper.WriteLog("开始获取token", "OP");
                        //获取Access_Token
                        var accessToken = AccessToken.GetAccessToken();
                        LogHelper.WriteLog(string.IsNullOrEmpty(accessToken) ? "空" : "已获取", "结束获取token");
                        //根据code获取userId
                        DingTalk.Api.IDingTalkClient clientCode = new DingTalk.Api.DefaultDingTalkClient("https://oapi.dingtalk.com/user/getuserinfo");
                        DingTalk.Api.Request.OapiUserGetuserinfoRequest reqCode = new DingTalk.Api.Request.OapiUserGetuserinfoRequest();
                        reqCode.Code = param.code;
                        reqCode.SetHttpMethod("GET");
                        // The access token authorises the getuserinfo call that turns the one-time
                        // code into a DingTalk user id.
                        DingTalk.Api.Response.OapiUserGetuserinfoResponse response = clientCode.Execute(reqCode, accessToken);

                        // Any non-zero Errcode passes DingTalk's own error message back to the
                        // caller.
                        if (response.Errcode != 0)
                            return ResultData.Fail(response.Errmsg);

                        LogHelper.WriteLog("结束获取用户信息", "OP");

                        //匹配对应系统账号
                        var userData = db.Queryable<AC_SysUsers>().First(w => w.UserName == response.Userid);
                        // The DingTalk user id must match both tables, just as the account does on
                        // the password path.
                        var personData = db.Queryable<OR_Person>().First(w => w.PsnNum == response.Userid);
                        if (userData == null || personData == null)
                        {
                            return ResultData.Fail("账号不存在！");

                        }
                        // Userid equals the matched UserName, so both paths produce tokens of the
                        // same form.
                        byte[] bytes = Encoding.Default.GetBytes(response.Userid);
                        string token = Convert.ToBase64String(bytes) + "." + HHAuthIdentityAttribute.Signature(bytes);
                        return ResultData.Success(token);

                    }
                }

            }
            catch (Exception ex)
            {
                // The full exception goes to the log while the caller sees only a fixed message.
                LogHelper.WriteLog(ex.ToString(), "获取token异常");
                return ResultData.Fail("获取token异常！");
            }
        }

        #region tokenmodel
        /// <summary>
        /// password is read only on the password path and code only on the DingTalk path.
        /// </summary>
        public class TokenParam
        {
            /// <summary>
            /// 账户密码方式
            /// </summary>
            public string grant_type { get; set; }
            /// <summary>
            /// 账户名
            /// </summary>
            public string account { get; set; }
            /// <summary>
            /// 账户密码
            /// </summary>
            public string password { get; set; }
            /// <summary>
            /// code
            /// </summary>
            public string code { get; set; }

        }
        #endregion


    }
}
