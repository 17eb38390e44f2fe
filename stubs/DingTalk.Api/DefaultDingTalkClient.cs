// Stand-in for DingTalk's server (see README "Stand-ins"): the SDK client sends nothing anywhere; it answers each request as the server would in form and logs it.
using System;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using DingTalk.Api.Response;

namespace DingTalk.Api
{
    public interface IDingTalkClient
    {
        T Execute<T>(IDingTalkRequest<T> request, string session) where T : DingTalkResponse, new();
    }

    public interface IDingTalkRequest<out T> where T : DingTalkResponse
    {
    }

    /// <summary>
    /// A request of the SDK: its HTTP method, and how the server checks and answers it.
    /// </summary>
    public abstract class BaseDingTalkRequest<T> : IDingTalkRequest<T> where T : DingTalkResponse, new()
    {
        internal string HttpMethod = "POST";

        public void SetHttpMethod(string httpMethod) { HttpMethod = httpMethod; }

        /// <summary>The server's error for a malformed request (errcode, errmsg), or null when well formed.</summary>
        internal abstract (long, string)? Check(string session);

        /// <summary>Fills the answer to a well-formed request.</summary>
        internal abstract void Answer(T response);
    }

    public class DefaultDingTalkClient : IDingTalkClient
    {
        private static readonly object locker = new object();
        private static readonly JsonSerializerOptions json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
        private readonly string serverUrl;

        public DefaultDingTalkClient(string serverUrl) { this.serverUrl = serverUrl; }

        public T Execute<T>(IDingTalkRequest<T> request, string session) where T : DingTalkResponse, new()
        {
            var req = (BaseDingTalkRequest<T>)request;
            var response = new T();
            var error = req.Check(session);
            if (error == null)
                req.Answer(response);
            else
                (response.Errcode, response.Errmsg) = error.Value;
            response.ErrCode = response.Errcode.ToString();
            response.ErrMsg = response.Errmsg;
            response.Body = JsonSerializer.Serialize(response, response.GetType(), json);
            string folder = AppDomain.CurrentDomain.BaseDirectory + "Log/DingTalk/";
            lock (locker)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(folder + DateTime.Now.ToString("yyyy-MM-dd") + ".log",
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {req.HttpMethod} {serverUrl} session={session} request={JsonSerializer.Serialize(req, req.GetType(), json)} response={response.Body}{Environment.NewLine}");
            }
            return response;
        }
    }
}
