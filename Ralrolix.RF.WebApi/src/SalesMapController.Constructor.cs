/*
 * Declares part of the partial SalesMapController API controller, adding only a parameterless
 * constructor that initializes nothing.
 */
using System.Security.Cryptography;
using Ralrolix.AppBase.Filters;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils;
using Ralrolix.RF.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using SqlSugar;

namespace Ralrolix.RF.WebApi
{
    /// <summary>
    /// 销售地图
    /// </summary>
    public partial class SalesMapController : ControllerBase
    {
        /// <summary>
        /// With no parameters, ASP.NET Core can create the controller without resolving any
        /// services through dependency injection.
        /// </summary>
        public SalesMapController()
        {
        }
    }
}
