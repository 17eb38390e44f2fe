// Stand-in for DingTalk's server (see README "Stand-ins"): the requests of the SDK, each checked and answered as the server would in form.
using System;
using System.Text.Json;
using System.Threading;
using DingTalk.Api.Response;

namespace DingTalk.Api.Request
{
    /// <summary>gettoken: appkey, appsecret → access_token</summary>
    public class OapiGettokenRequest : BaseDingTalkRequest<OapiGettokenResponse>
    {
        public string Appkey { get; set; }
        public string Appsecret { get; set; }

        internal override (long, string)? Check(string session) =>
            string.IsNullOrEmpty(Appkey) || string.IsNullOrEmpty(Appsecret) ? (40089, "不合法的appkey或appsecret") : null;

        internal override void Answer(OapiGettokenResponse response)
        {
            // Any non-empty appkey and appsecret get a fresh random token here, whereas DingTalk
            // rejects credentials that match no app; the 7200-second lifetime matches the
            // server's.
            response.AccessToken = Guid.NewGuid().ToString("N");
            response.ExpiresIn = 7200;
        }
    }

    /// <summary>user/getuserinfo: the login code → the user id it names (here the code is the user id)</summary>
    public class OapiUserGetuserinfoRequest : BaseDingTalkRequest<OapiUserGetuserinfoResponse>
    {
        public string Code { get; set; }

        internal override (long, string)? Check(string session) =>
            string.IsNullOrEmpty(session) ? (40014, "不合法的access_token")
            : string.IsNullOrEmpty(Code) ? (40078, "不存在的临时授权码") : null;

        /// <summary>
        /// The code is handed back as the user id, so any non-empty code passes; DingTalk instead
        /// answers with the user the temporary code was issued for.
        /// </summary>
        internal override void Answer(OapiUserGetuserinfoResponse response) { response.Userid = Code; }
    }

    /// <summary>topapi/message/corpconversation/asyncsend_v2: a work message → task_id</summary>
    public class OapiMessageCorpconversationAsyncsendV2Request : BaseDingTalkRequest<OapiMessageCorpconversationAsyncsendV2Response>
    {
        private static long taskId = DateTime.UtcNow.Ticks / 10000;

        public long? AgentId { get; set; }
        /// <summary>user ids, comma separated</summary>
        public string UseridList { get; set; }
        /// <summary>the message JSON: {"msgtype":"action_card"|"link"|..., ...}</summary>
        public string Msg { get; set; }

        internal override (long, string)? Check(string session)
        {
            if (string.IsNullOrEmpty(session)) return (40014, "不合法的access_token");
            if (AgentId == null || AgentId <= 0) return (40056, "不合法的agentid");
            if (string.IsNullOrEmpty(UseridList)) return (40035, "缺少参数 userid_list");
            try
            {
                using var doc = JsonDocument.Parse(Msg ?? "");
                string type = doc.RootElement.GetProperty("msgtype").GetString();
                if (!doc.RootElement.TryGetProperty(type, out _)) return (40035, "缺少参数 msg." + type);
            }
            catch (Exception) { return (40035, "缺少参数 msg"); }
            return null;
        }

        internal override void Answer(OapiMessageCorpconversationAsyncsendV2Response response) { response.TaskId = Interlocked.Increment(ref taskId); }
    }

    /// <summary>topapi/processinstance/create: an approval → process_instance_id</summary>
    public class OapiProcessinstanceCreateRequest : BaseDingTalkRequest<OapiProcessinstanceCreateResponse>
    {
        public long? AgentId { get; set; }
        public string ProcessCode { get; set; }
        public string OriginatorUserId { get; set; }
        public long? DeptId { get; set; }
        /// <summary>approver user ids, comma separated</summary>
        public string Approvers { get; set; }
        /// <summary>cc user ids, comma separated</summary>
        public string CcList { get; set; }
        public string CcPosition { get; set; }
        /// <summary>the form JSON: [{"name":..,"value":..}, ...]; a table's value is the JSON of its rows</summary>
        public string FormComponentValues { get; set; }

        internal override (long, string)? Check(string session)
        {
            if (string.IsNullOrEmpty(session)) return (40014, "不合法的access_token");
            if (string.IsNullOrEmpty(ProcessCode)) return (40035, "缺少参数 process_code");
            if (string.IsNullOrEmpty(OriginatorUserId)) return (40035, "缺少参数 originator_user_id");
            if (DeptId == null) return (40035, "缺少参数 dept_id");
            try
            {
                using var doc = JsonDocument.Parse(FormComponentValues ?? "");
                if (doc.RootElement.GetArrayLength() == 0) return (40035, "缺少参数 form_component_values");
            }
            catch (Exception) { return (40035, "缺少参数 form_component_values"); }
            return null;
        }

        internal override void Answer(OapiProcessinstanceCreateResponse response) { response.ProcessInstanceId = Guid.NewGuid().ToString(); }
    }
}
