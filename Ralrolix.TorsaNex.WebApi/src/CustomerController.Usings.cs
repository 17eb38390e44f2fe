using Ralrolix.AppBase;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using SqlSugar;
using Microsoft.AspNetCore.Hosting;
using Syncfusion.XlsIO;
using Microsoft.AspNetCore.Http;
using System.Net.Http;
using HH.Project.Dtos;
using System.Net.Sockets;
using HH.Project.Data;
using System.Linq.Expressions;
using HH.Project.Dtos.世达;
using HH.Project.Utils;
using HH.Dingtalk.Core;
using Ralrolix.TorsaNex.Dtos.CustomerDto;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// 客户相关控制器
    /// </summary>
    public partial class CustomerController : ControllerBase
    {
    }
}
