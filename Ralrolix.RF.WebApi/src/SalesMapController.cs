/*
 * Serves the sales map's dropdown data (visit types, provinces and business units) as POST
 * endpoints that only authenticated callers reach. Each endpoint reads through the shared
 * AllCore.sqlContext and returns id/name pairs wrapped by ResultData.Success. GetIdPerson links
 * the signed-in identity to an OR_Person row. GetNewBuList uses that link to cut the business-unit
 * list down to the caller's own roles.
 */
using System;
using System.Linq;
using HH.Dingtalk.Core;
using HH.Project.Data;
using HH.Project.Dtos;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.RF.Dtos;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;

namespace Ralrolix.RF.WebApi
{
    [Route("api/SalesMap")]
    [ApiController]
    [HHAuthIdentity]
    public partial class SalesMapController: ControllerBase
    {
        /// <summary>
        /// Matches the identity name against PsnNum and returns that person's Id. With no match,
        /// FirstOrDefault on the decimal list yields 0, and with several matches the first row
        /// returned wins.
        /// </summary>
        public decimal GetIdPerson()
        {
            //获取当前登录用户 对应的person姓名和id
            var sqlContext = AllCore.sqlContext;

            var dingtalkUserId = User.Identity.Name;

            var idPersonList = sqlContext.Queryable<OR_Person>()
                .Where(x => x.PsnNum == dingtalkUserId)
                .Select(x => x.Id)
                .ToList();

            //业务员ID
            return idPersonList.FirstOrDefault();
        }

        //拜访类别
        [HttpPost]
        [Route("GetVisitType")]
        public object GetVisitType()
        {
            try
            {
                SqlSugarScope sqlSugarClient = AllCore.sqlContext;

                // Only roles in the fixed map group with one of the three listed names are
                // returned, so an empty list means none of those roles exist.
                var visitTypeList = sqlSugarClient.Queryable<AC_SysRoles>()
                    .Where(w =>
                        w.RoleGroup == "销售地图用" &&
                        (w.Name == "SFA渠道" || w.Name == "SFA终端" || w.Name == "行业KA"))
                    .Select(s => new SalesMapDto.GetIdNameDataModel() { id = s.Id, name = s.Name })
                    .ToList();

                return ResultData.Success(visitTypeList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "拜访类别");

                // After logging, these first two endpoints return the bare message string rather
                // than a ResultData wrapper.
                return ex.Message;
            }
        }

        [HttpPost]
        [Route("GetProvinceList")]
        public object GetProvinceList()
        {
            try
            {
                SqlSugarScope sqlSugarClient = AllCore.sqlContext;

                // Only area rows with LevelType 1 are listed.
                var provinceList = sqlSugarClient.Queryable<BA_SysArea>()
                    .Where(w => w.LevelType == 1).Select(s => new SalesMapDto.GetIdNameDataModel() { id = s.Id, name = s.Name })
                    .ToList();

                return ResultData.Success(provinceList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "获取省份下拉");

                return ex.Message;
            }
        }

        //获取事业部 过滤只获取权限内的
        [HttpPost]
        [Route("GetNewBuList")]
        public object GetNewBuList()
        {
            try
            {
                var sqlSugar = AllCore.sqlContext;

                // If GetIdPerson returned 0 and no person has that Id, person is null and the next
                // line throws; the catch turns this into a Fail result.
                var idPerson = GetIdPerson();
                var isAdmin = DataControlMethod.GetIsAdmin(idPerson);
                var person = sqlSugar.Queryable<OR_Person>().First(f => f.Id == idPerson);
                var user = sqlSugar.Queryable<AC_SysUsers>().First(f => f.UserName == person.PsnNum);
                //获取此userId的roleIds
                var roleIdList = sqlSugar.Queryable<REF_User_Roles>().Where(w => w.IdSysUsers == user.Id)
                    .Select(s => s.IdSysRoles).ToList();

                // If the named role does not exist, its id falls back to 0 and IsRoleGM is true
                // only if the user holds a role with id 0.
                var roleGMId = sqlSugar.Queryable<AC_SysRoles>()
                        .First(w => w.Name == "L10-公司总经理")?.Id ?? 0;

                var IsRoleGM = roleIdList.Contains(roleGMId);

                var busList = sqlSugar.Queryable<AC_SysRoles>()
                    .Where(w => w.RoleGroup == "销售地图用" && 
                                (w.Name=="五金" || w.Name == "劳保" || w.Name == "汽保" || w.Name == "PT"))
                    .WhereIF(IsRoleGM == false && isAdmin == false, w => roleIdList.Contains(w.Id))
                    .Select(s => new SalesMapDto.GetIdNameDataModel() { id = s.Id, name = s.Name })
                    .ToList();

                return ResultData.Success(busList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "销售地图用 事业部下拉");

                return ResultData.Fail(ex.Message);
            }
        }
    }
}
