// Stand-in for DingTalk's server (see README "Stand-ins"): the answers of the SDK, with the fields the code reads.
using System.Text.Json.Serialization;

namespace DingTalk.Api.Response
{
    public abstract class DingTalkResponse
    {
        public long Errcode { get; set; }
        public string Errmsg { get; set; } = "ok";
        [JsonIgnore]
        public string ErrCode { get; set; }
        [JsonIgnore]
        public string ErrMsg { get; set; }
        /// <summary>the answer's JSON text</summary>
        [JsonIgnore]
        public string Body { get; set; }
    }

    public class OapiGettokenResponse : DingTalkResponse
    {
        public string AccessToken { get; set; }
        public long ExpiresIn { get; set; }
    }

    public class OapiUserGetuserinfoResponse : DingTalkResponse
    {
        public string Userid { get; set; }
    }

    public class OapiMessageCorpconversationAsyncsendV2Response : DingTalkResponse
    {
        public long TaskId { get; set; }
    }

    public class OapiProcessinstanceCreateResponse : DingTalkResponse
    {
        public string ProcessInstanceId { get; set; }
    }
}
