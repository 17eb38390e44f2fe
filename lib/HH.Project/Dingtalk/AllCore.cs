/*
 * Static settings holder filled by Load from IConfiguration. Other code reads these properties
 * directly: SqlSugarContext the connection string, HHAuthIdentityAttribute TokenSecret,
 * AccessToken AppKey and AppSecret, and DingTalks agentId. Load must therefore run before any of
 * them is used.
 */
using Microsoft.Extensions.Configuration;
using SqlSugar;

namespace HH.Dingtalk.Core
{
    /// <summary>
    /// 全局配置与数据库上下文，由各服务启动时读取appsettings.json
    /// </summary>
    public static class AllCore
    {
        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public static string ConnectionString { get; set; }
        /// <summary>
        /// 共用数据库上下文
        /// </summary>
        public static SqlSugarScope sqlContext { get; set; }
        public static string ClientId { get; set; }
        public static string ClientSecret { get; set; }
        /// <summary>
        /// token签名密钥，只在服务端，三个服务相同
        /// </summary>
        public static string TokenSecret { get; set; }
        /// <summary>
        /// 钉钉应用AgentId
        /// </summary>
        public static string agentId { get; set; }
        /// <summary>
        /// 钉钉应用AppKey、AppSecret
        /// </summary>
        public static string AppKey { get; set; }
        public static string AppSecret { get; set; }
        /// <summary>
        /// 附件图片地址
        /// </summary>
        public static string PicAttachmentUrl { get; set; }
        /// <summary>
        /// 移动端地址
        /// </summary>
        public static string IPPortAddress { get; set; }
        /// <summary>
        /// 新建客户审批流程编码
        /// </summary>
        public static string createCustProcCode { get; set; }
        /// <summary>
        /// 地图地理编码服务地址与Key
        /// </summary>
        public static string GeocodeUrl { get; set; }
        public static string GeocodeKey { get; set; }

        /// <summary>
        /// 读取配置
        /// </summary>
        public static void Load(IConfiguration configuration)
        {
            // GetConnectionString reads the named entry under the ConnectionStrings section.
            ConnectionString = configuration.GetConnectionString("Ralrolix");
            ClientId = configuration["ClientId"];
            ClientSecret = configuration["ClientSecret"];
            // Keys missing from configuration leave their property null.
            TokenSecret = configuration["TokenSecret"];
            agentId = configuration["agentId"];
            // Section-qualified keys use ':', so these read AppKey and AppSecret inside the
            // DingTalk section.
            AppKey = configuration["DingTalk:AppKey"];
            AppSecret = configuration["DingTalk:AppSecret"];
            PicAttachmentUrl = configuration["PicAttachmentUrl"];
            IPPortAddress = configuration["IPPortAddress"];
            createCustProcCode = configuration["createCustProcCode"];
            GeocodeUrl = configuration["Geocode:Url"];
            GeocodeKey = configuration["Geocode:Key"];
            // Built after ConnectionString is assigned, because it is constructed from that value.
            sqlContext = new SqlSugarScope(ConnectionString);
        }
    }
}
