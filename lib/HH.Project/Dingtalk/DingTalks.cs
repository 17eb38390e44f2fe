/*
 * Wraps two DingTalk server API calls: sending a work notification as an action card, and starting
 * an approval instance. SendInformation takes the access token from its caller. sataPushApproval
 * fetches a new token on each call and reports the outcome as a tuple instead of throwing on an
 * API error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DingTalk.Api;
using DingTalk.Api.Request;
using DingTalk.Api.Response;
using Newtonsoft.Json;

namespace HH.Dingtalk.Core
{
    /// <summary>
    /// 钉钉：工作通知、审批
    /// </summary>
    public class DingTalks
    {
        /// <summary>
        /// 审批人/抄送人
        /// </summary>
        public class AuditItem
        {
            /// <summary>
            /// 钉钉用户Id
            /// </summary>
            public string UserId { get; set; }
        }

        /// <summary>
        /// 发送工作通知（卡片消息）
        /// </summary>
        /// <param name="agentId">应用AgentId</param>
        /// <param name="userId">接收人钉钉用户Id</param>
        /// <param name="title">标题</param>
        /// <param name="content">内容</param>
        /// <param name="linkText">链接文字</param>
        /// <param name="url">链接地址</param>
        /// <param name="accessToken">AccessToken</param>
        public static OapiMessageCorpconversationAsyncsendV2Response SendInformation(string agentId, string userId, string title, string content, string linkText, string url, string accessToken)
        {
            IDingTalkClient client = new DefaultDingTalkClient("https://oapi.dingtalk.com/topapi/message/corpconversation/asyncsend_v2");
            OapiMessageCorpconversationAsyncsendV2Request req = new OapiMessageCorpconversationAsyncsendV2Request();
            // Convert.ToInt64 throws FormatException unless agentId is numeric text.
            req.AgentId = Convert.ToInt64(agentId);
            req.UseridList = userId;
            // The message is sent as JSON of msgtype action_card, with title, markdown body and
            // one link button.
            req.Msg = JsonConvert.SerializeObject(new
            {
                msgtype = "action_card",
                action_card = new { title = title, markdown = content, single_title = linkText, single_url = url }
            });
            // The response is returned unchecked; callers inspect it themselves.
            return client.Execute(req, accessToken);
        }

        /// <summary>
        /// 发起审批实例
        /// </summary>
        /// <param name="cc">抄送人</param>
        /// <param name="processCode">审批模板编码</param>
        /// <param name="form">表单（控件名、值）</param>
        /// <param name="psnNum">发起人（钉钉用户Id即人员编号）</param>
        /// <param name="deptId">发起人部门Id</param>
        /// <param name="tables">明细表（明细名、各行控件名与值）</param>
        /// <param name="approvers">审批人，为空时按审批模板设置</param>
        /// <returns>Item1：0成功；Item2：审批实例Id；Item3：错误信息</returns>
        public static Tuple<int, string, string> sataPushApproval(List<AuditItem> cc, string processCode, Dictionary<string, string> form, string psnNum, int deptId, Dictionary<string, List<Dictionary<string, string>>> tables, List<AuditItem> approvers = null)
        {
            // Each form entry becomes a name/value pair.
            var values = form.Select(s => new { name = s.Key, value = s.Value }).ToList();
            foreach (var table in tables)
            {
                // Each detail-table row becomes a list of name/value pairs, and the whole table is
                // serialized into a JSON string used as that control's value. Example: table
                // "Items" with one row {"Qty":"2"} becomes name "Items" and value
                // [[{"name":"Qty","value":"2"}]].
                var rows = table.Value.Select(row => row.Select(s => new { name = s.Key, value = s.Value }));
                values.Add(new { name = table.Key, value = JsonConvert.SerializeObject(rows) });
            }

            IDingTalkClient client = new DefaultDingTalkClient("https://oapi.dingtalk.com/topapi/processinstance/create");
            OapiProcessinstanceCreateRequest req = new OapiProcessinstanceCreateRequest();
            // Uses the configured AllCore.agentId rather than a parameter.
            req.AgentId = Convert.ToInt64(AllCore.agentId);
            req.ProcessCode = processCode;
            req.OriginatorUserId = psnNum;
            req.DeptId = deptId;
            req.FormComponentValues = JsonConvert.SerializeObject(values);
            // Approvers are set only when given; otherwise the template's own approvers apply.
            if (approvers != null && approvers.Count > 0)
                req.Approvers = string.Join(",", approvers.Select(s => s.UserId));
            // cc is dereferenced, so callers pass an empty list rather than null.
            if (cc.Count > 0)
            {
                req.CcList = string.Join(",", cc.Select(s => s.UserId));
                // CC recipients are placed at the FINISH position.
                req.CcPosition = "FINISH";
            }
            OapiProcessinstanceCreateResponse response = client.Execute(req, AccessToken.AccessToken.GetAccessToken());
            // Item1 is 0 with the instance Id on success; otherwise it holds the error code, with
            // the message in Item3.
            if (response.Errcode == 0)
                return Tuple.Create(0, response.ProcessInstanceId, "");
            return Tuple.Create((int)response.Errcode, "", response.Errmsg);
        }
    }
}
