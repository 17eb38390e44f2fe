/*
 * Starts the RF Web API host: registers code-page encodings, passes configuration to AllCore.Load,
 * adds controllers with Newtonsoft JSON binding, then maps and runs them.
 */
using HH.Dingtalk.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using System.Text;

namespace Ralrolix.RF.WebApi
{
    /// <summary>
    /// 服务启动
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            //导出与压缩包文件名使用GBK
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var builder = WebApplication.CreateBuilder(args);
            AllCore.Load(builder.Configuration);
            builder.Services.AddControllers().AddNewtonsoftJson();
            var app = builder.Build();
            app.MapControllers();
            // Blocks the calling thread until the host shuts down.
            app.Run();
        }
    }
}
