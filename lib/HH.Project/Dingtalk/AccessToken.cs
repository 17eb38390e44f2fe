/*
 * Requests an app access token from the DingTalk gettoken endpoint, using AppKey and AppSecret
 * from AllCore. This code keeps no cache, so each call makes a new request.
 */
using DingTalk.Api;
using DingTalk.Api.Request;
using DingTalk.Api.Response;

namespace HH.Dingtalk.Core.AccessToken
{
    /// <summary>
    /// 钉钉AccessToken
    /// </summary>
    public class AccessToken
    {
        /// <summary>
        /// 用应用的AppKey、AppSecret获取AccessToken，失败时为空
        /// </summary>
        public static string GetAccessToken()
        {
            IDingTalkClient client = new DefaultDingTalkClient("https://oapi.dingtalk.com/gettoken");
            OapiGettokenRequest req = new OapiGettokenRequest();
            req.Appkey = AllCore.AppKey;
            req.Appsecret = AllCore.AppSecret;
            req.SetHttpMethod("GET");
            OapiGettokenResponse response = client.Execute(req, null);
            // A nonzero Errcode yields an empty string rather than an exception.
            return response.Errcode == 0 ? response.AccessToken : "";
        }
    }
}
