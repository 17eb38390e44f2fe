/*
 * Exposes HTTP endpoints that report the current visit status of the sales staff under the caller
 * and maintain the manager-to-member settings that decide who the caller may see.
 * GetSalesAgentInfo finds the caller through GetIdPerson and collects the caller's people, either
 * everyone for an admin or the members linked to the caller's SalesManagerSet row. It then groups
 * them under four sales-map roles and derives each status with GetPersonStatus. The Add, Update,
 * Start, End, Select and ReSet config endpoints write and read the SalesManagerSet and
 * Ref_SalesManger_Person rows that this lookup depends on. Every endpoint catches exceptions, logs
 * the message and returns it as a plain string instead of a ResultData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Ralrolix.AppBase.Filters;
using Ralrolix.AppBase.Dtos.ResDtos;
using HH.Project.Utils.Log;
using HH.Project.Utils;
using Syncfusion.XlsIO;
using Ralrolix.RF.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Dtos;
using HH.Dingtalk.Core;
using SqlSugar;
using System.Linq.Expressions;
using HH.Project.Data;

namespace Ralrolix.RF.WebApi
{
    /// <summary>
    /// 销售顾问
    /// </summary>
	[Route("api/SalesAgent")]
    [ApiController]
    [HHAuthIdentity]
	public class SalesAgentController : ControllerBase
	{
        #region 私有方法
        /// <summary>
        /// Maps the authenticated identity name to OR_Person.PsnNum. Because the query projects to
        /// decimal ids, FirstOrDefault yields 0, not null, when no person matches.
        /// </summary>
        public decimal GetIdPerson()
        {
            // A shared SqlSugar client taken from AllCore. Every endpoint uses the same one.
            var dt = AllCore.sqlContext;
            string dingtalkUserId = User.Identity.Name;
            return dt.Queryable<OR_Person>().Where(x => x.PsnNum == dingtalkUserId).Select(x => x.Id).ToList().FirstOrDefault();
        }
        /// <summary>
        /// 拜访人员状态
        /// </summary>
        /// <param name="query">列表</param>
        /// <param name="personid">人员ID</param>
        /// <param name="now"></param>
        /// <returns></returns>
        private string GetPersonStatus(List<DV_DayVisitRecord> query, decimal personid, DateTime now,List<WP_SpecialPlanRecord> specialPlanList, List<WP_LeaveRecord> leaveList, List<BA_SysEnType> enTypeList)
        {
            //当前是否在拜访
            int x = query.Where(d => d.InTime != null && d.InTime.Value.ToString("yyyy-MM-dd") == now.ToString("yyyy-MM-dd") && d.IdCreater == personid && d.InTime < now  && d.OutTime == null).Count();
            // Checks run in a fixed order and the first match wins: visiting now, then any
            // check-in today, then a special plan for today, then leave covering now, and finally
            // no record. A person who is mid-visit is therefore never reported as on leave.
            if (x > 0)
            {
                // An open visit is a check-in earlier today that is earlier than now and has no
                // OutTime yet.
                return "拜访中";
            }
            else
            {
                //判断是否有本日的拜访数据
                int y = query.Where(w => w.InTime!=null && w.IdCreater == personid && w.InTime.Value.ToString("yyyy-MM-dd") == now.ToString("yyyy-MM-dd")).Count();
                if (y == 0)
                {
                    // PlanDate and the current time are compared as yyyy-MM-dd strings, so only
                    // the calendar day matters.
                    WP_SpecialPlanRecord speciallist = specialPlanList.Where(s => Convert.ToDateTime(s.PlanDate).ToString("yyyy-MM-dd") == now.ToString("yyyy-MM-dd") && s.IdPerson == personid).FirstOrDefault();
                    if(speciallist != null)
                    {
                        // Returns the BA_SysEnType name of the plan type, for example "长途". The
                        // result is null if the type id is missing from enTypeList.
                        return enTypeList.Where(x => x.Id == speciallist.IdPlanType).Select(x => x.Name).FirstOrDefault();
                    }
                    else
                    {
                        // A leave matches when now falls inside StartTime..EndTime, inclusive at
                        // both ends. For example, a leave from 08:00 to 18:00 matches at 12:00 but
                        // not at 18:01.
                        var leave = leaveList.Where(w => Convert.ToDateTime(w.StartTime) <= now && Convert.ToDateTime(w.EndTime) >= now && w.IdPerson == personid).ToList();
                        if (leave.Count > 0)
                        {
                            return "请假中";
                        }
                        else
                        {
                            return "无记录";
                        }
                        
                    }
                }
                else 
                {
                    return "途中";
                }
            }
        }   
        #endregion

        /// <summary>
        /// Supplies the values a client can pass in value.state to filter GetSalesAgentInfo.
        /// </summary>
        [HttpPost]
        [Route("GetSalesAgentSelectList")]
        public object GetSalesAgentSelectList()
        {
            try
            {
                var dt = AllCore.sqlContext;
                // The four statuses that GetPersonStatus can return directly, not taken from a
                // plan type.
                List<string> ListSelect = new List<string>();
                ListSelect.Add("拜访中");
                ListSelect.Add("请假中");
                ListSelect.Add("途中");
                ListSelect.Add("无记录");
                // Adds the child entries (IdParent set) of the "下周计划类型" type list, since
                // GetPersonStatus can return any of these names for a special plan.
                ListSelect.AddRange(dt.Queryable<BA_SysEnType>()
                  .Where(x => x.Describe == "下周计划类型" && x.IdParent != null)
                  .Select(x => x.Name).ToList());
                // Removes names that are not offered as filters. "长途" is shown as "途中" in
                // GetSalesAgentInfo, so it would never match a filter.
                var list = ListSelect.Where(x => x != "长途" && x != "日拜访" && x != "参加活动" && x != "其他"
                && x != "非工作日" && x != "请假" && x != "回访").ToList();
                return ResultData.Success(list);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "拜访类别");
                return e.Message;
            }
        }

        /// <summary>
        /// 销售代表打卡情况
        /// </summary>
        /// <param name="param">状态</param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetSalesAgentInfo")]
        public object GetSalesAgentInfo(value param)
        {
            //当前时间
            var now = DateTime.Now;
            try
            {
                // Builds one InfoResult per sales role. Each holds the caller's visible people who
                // belong to that role.
                GetSalesAgentInfoRes res = new GetSalesAgentInfoRes();
                res.inforesult = new List<InfoResult>();
                var dt = AllCore.sqlContext;
                // Loads the full special-plan, leave and type tables once, so GetPersonStatus can
                // filter them in memory for every person.
                var SpePlanList = dt.Queryable<WP_SpecialPlanRecord>().ToList();
                var leaveList = dt.Queryable<WP_LeaveRecord>().ToList();
                var enType = dt.Queryable<BA_SysEnType>().ToList();
                //获取销售角色列表
                var salesroles = dt.Queryable<AC_SysRoles>().Where(w => w.RoleGroup == "销售地图用" && (w.Name == "五金" || w.Name == "劳保" || w.Name == "汽保" || w.Name == "PT")).Select(s => new { id = s.Id, name = s.Name }).ToList();
                //获取当前登录人的ID
                decimal idPerson = GetIdPerson();
                //验证是不是系统管理员
                bool isadmin = DataControlMethod.GetIsAdmin(idPerson);
                //获取该销售经理的销售列表
                List<string> personlist = new List<string>();
                if (isadmin)
                {
                    personlist = dt.Queryable<OR_Person>().Select(x => x.PsnNum).ToList();
                }
                else
                {
                    // For a non-admin, the caller's own SalesManagerSet row (found by
                    // SalesAdviser) identifies which linked members are visible.
                    var setid = dt.Queryable<SalesManagerSet>().Where(x => x.SalesAdviser == idPerson).Select(x => x.Id).First();
                    var orlist = dt.Queryable<Ref_SalesManger_Person>().Where(x => x.SalesManagerId == setid).Select(x => x.PersonId).ToList();
                    personlist = dt.Queryable<OR_Person>().Where(x => orlist.Contains(x.Id)).Select(x => x.PsnNum).ToList();
                }
                // Persons are matched to system users by PsnNum equal to UserName. Only the user
                // id is needed later, for the role lookup.
                var userlist = dt.Queryable<AC_SysUsers>().Where(x => personlist.Contains(x.UserName)).Select(x => new { Id = x.Id, UserName = x.UserName }).ToList();
                //拜访记录
                var refuserrole = dt.Queryable<REF_User_Roles>().ToList();//用户角色关联表
                // Visit records are limited to those created on the same day as now.
                // GetPersonStatus also checks InTime's date.
                var person = dt.Queryable<OR_Person>().ToList();//人员表
                var query = dt.Queryable<DV_DayVisitRecord>().Where(d => SqlFunc.DateIsSame(d.CreateTime, now)).ToList();
                // A person holding several of the four roles appears once under each of them.
                foreach (var item in salesroles)
                {
                    InfoResult info = new InfoResult();
                    info.rolename = item.name;
                    info.personinfo = new List<personinfo>();
                    //拜访状态
                    foreach (var userid in userlist)
                    {
                        // Writes every user pair to the log under the "OP" category, on each pass
                        // through each role.
                        LogHelper.WriteLog(userid.ToString(),"OP");
                        var userrole = refuserrole.Where(x => x.IdSysUsers == userid.Id && x.IdSysRoles == item.id).FirstOrDefault();
                        if (userrole != null)
                        {
                            personinfo personinfo = new personinfo();
                            var thisperson = person.Where(x => x.PsnNum == userid.UserName).FirstOrDefault();
                            // A user with the role but without a matching OR_Person row is
                            // skipped.
                            if (thisperson != null)
                            {
                                string state = GetPersonStatus(query, thisperson.Id, now, SpePlanList, leaveList, enType);
                                personinfo.headurl = thisperson.HeadUrl;
                                personinfo.personcode = thisperson.PsnNum;
                                personinfo.personname = thisperson.Name;
                                // The long-distance plan status is folded into "途中" for display
                                // and filtering.
                                personinfo.personstate = state=="长途"? "途中" : state;

                                info.personinfo.Add(personinfo);
                            }
                        }
                    }
                    // Roles with nobody visible are left out of the result.
                    if (info.personinfo.Count > 0)
                    {
                        // The same InfoResult object has already been added here, so reassigning
                        // its personinfo below with the sorted list still changes what is
                        // returned.
                        res.inforesult.Add(info);
                    }
                    //排序
                    info.personinfo = info.personinfo.OrderBy(w => w.personname).ToList();
                }
                //筛选
                if (param.state != null && param.state.Count > 0)
                {
                    // The state filter runs after role grouping, so a role can remain in the
                    // result with an empty personinfo list.
                    foreach (var item in res.inforesult)
                    {
                        // Statuses are compared exactly, after "长途" has already been folded into
                        // "途中".
                        item.personinfo = item.personinfo.Where(x => param.state.Contains(x.personstate)).ToList();
                    }
                }
                return ResultData.Success(res);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "拜访类别");
                return e.Message;
            }
        }

        /// <summary>
        /// 启用配置
        /// </summary>
        /// <param name="setidlist"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("StartConfig")]
        public object StartConfig(List<long> setidlist)
        {
            try
            {
                var dt = AllCore.sqlContext;
                // Builds stub entities that carry only Id and the new flag. UpdateColumns limits
                // the UPDATE to Enable, so the other columns of the rows keep their values.
                List<SalesManagerSet> list = new List<SalesManagerSet>();
                foreach (var item in setidlist)
                {
                    SalesManagerSet s = new SalesManagerSet();
                    s.Id = item;
                    s.Enable = true;
                    list.Add(s);
                }
                dt.Updateable(list)
                .UpdateColumns(it => new { it.Enable })
                .ExecuteCommand();
                return ResultData.Success("启用成功!");
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "启用失败!");
                return e.Message;
            }
        }


        /// <summary>
        /// 禁用配置
        /// </summary>
        /// <param name="setidlist"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("EndConfig")]
        public object EndConfig(List<long> setidlist)
        {
            try
            {
                var dt = AllCore.sqlContext;
                // The same pattern as StartConfig, but it sets Enable to false for each listed id.
                List<SalesManagerSet> list = new List<SalesManagerSet>();
                foreach (var item in setidlist)
                {
                    SalesManagerSet s = new SalesManagerSet();
                    s.Id = item;
                    s.Enable = false;
                    list.Add(s);
                }
                dt.Updateable(list)
                .UpdateColumns(it => new { it.Enable })
                .ExecuteCommand();
                return ResultData.Success("禁用成功!");
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "禁用失败");
                return e.Message;
            }
        }

        /// <summary>
        /// 新增配置
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("AddConfig")]
        public object AddConfig(AddConfigReq req)
        {
            try
            {
                var dt = AllCore.sqlContext;

                // The setting is keyed by adviser. An adviser who already has a set keeps its id
                // and its Enable flag, and has its member list replaced.
                var update = dt.Queryable<SalesManagerSet>().Where(x => x.SalesAdviser == req.salesadviser).First();
                long id = 0;
                if (update != null)
                {
                    id = update.Id;
                    // Old member links are deleted before the new ones are inserted, so the result
                    // is the request's list, not a merge with the existing one.
                    dt.Deleteable<Ref_SalesManger_Person>().Where(x => x.SalesManagerId == update.Id).ExecuteCommand();
                }
                else
                {
                    SalesManagerSet set = new SalesManagerSet();
                    set.SalesAdviser = req.salesadviser;
                    set.Enable = true;
                    // A new set starts enabled. Its database identity becomes the SalesManagerId
                    // for the member rows below.
                    id = dt.Insertable(set).ExecuteReturnBigIdentity();
                }
                List<Ref_SalesManger_Person> list = new List<Ref_SalesManger_Person>();
                foreach (var item in req.member)
                {
                    Ref_SalesManger_Person re = new Ref_SalesManger_Person();
                    re.PersonId = item;
                    re.SalesManagerId = id;
                    list.Add(re);
                }
                // Duplicate ids in req.member are inserted as separate link rows.
                dt.Insertable(list).ExecuteCommand();
                return ResultData.Success("新增成功!");
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "新增失败!");
                return e.Message;
            }
        }

        /// <summary>
        /// 更新配置
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("UpdateConfig")]
        public object UpdateConfig(UpdateConfigReq req)
        {
            try
            {
                var dt = AllCore.sqlContext;

                // Looks up whether the requested adviser already owns a set other than the one
                // being edited.
                var existingSet = dt.Queryable<SalesManagerSet>().Where(x => x.SalesAdviser == req.salesadviser).First();
                long Id = 0;
                // In that case the members move to the adviser's existing set: its links are
                // deleted and req.salessetid is deleted. For example, set 5 edited to adviser A,
                // who already owns set 9, leaves only set 9, holding the new members.
                if (existingSet != null && existingSet.Id != req.salessetid)
                {
                    Id = existingSet.Id;
                    dt.Deleteable<Ref_SalesManger_Person>().Where(x => x.SalesManagerId == existingSet.Id).ExecuteCommand();
                    dt.Deleteable<SalesManagerSet>().Where(x => x.Id == req.salessetid).ExecuteCommand();
                }
                else
                {
                    // Otherwise set req.salessetid is kept. Only its SalesAdviser column is
                    // rewritten, and its old links are deleted.
                    Id = req.salessetid;
                    SalesManagerSet set = new SalesManagerSet();
                    set.SalesAdviser = req.salesadviser;
                    set.Id = req.salessetid;
                    dt.Updateable(set)
                    .UpdateColumns(it => new { it.SalesAdviser })
                    .ExecuteCommand();
                    dt.Deleteable<Ref_SalesManger_Person>().Where(x => x.SalesManagerId == req.salessetid).ExecuteCommand();
                }
                List<Ref_SalesManger_Person> list = new List<Ref_SalesManger_Person>();
                foreach (var item in req.member)
                {
                    Ref_SalesManger_Person re = new Ref_SalesManger_Person();
                    re.PersonId = item;
                    re.SalesManagerId = Id;
                    list.Add(re);
                }
                // Inserts links under whichever set id was chosen above.
                dt.Insertable(list).ExecuteCommand();
                return ResultData.Success("更新成功!");
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "更新失败!");
                return e.Message;
            }
        }


        /// <summary>
        /// 查询配置
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("SelectSingleConfig")]
        public object SelectSingleConfig(long setid)
        {
            try
            {
                var dt = AllCore.sqlContext;
                SelectSingleConfigRes res = new SelectSingleConfigRes();
                // Reads the set, then resolves the adviser name and each member's name with one
                // query per member.
                SalesManagerSet set = dt.Queryable<SalesManagerSet>().Where(st => st.Id == setid).First();

                res.setid = setid;
                res.salespersonid = set.SalesAdviser;
                res.salesname = dt.Queryable<OR_Person>().Where(x => x.Id == set.SalesAdviser).Select(x => x.Name).First();
                res.Member = new List<Member>();
                var list = dt.Queryable<Ref_SalesManger_Person>().Where(x => x.SalesManagerId == setid).Select(x => new { id = x.Id, personid = x.PersonId }).ToList();
                foreach (var item in list)
                {
                    Member m = new Member();
                    // memberid is the link row id, while personid is the OR_Person id.
                    m.memberid = item.id;
                    m.personid = item.personid;
                    m.membername = dt.Queryable<OR_Person>().Where(x => x.Id == item.personid).Select(x => x.Name).First();
                    res.Member.Add(m);
                }
                return ResultData.Success(res);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "拜访类别");
                return e.Message;
            }
        }

        /// <summary>
        /// 人员列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("PersonList")]
        public object PersonList()
        {
            try
            {
                var dt = AllCore.sqlContext;
                // Lists every person as id and name, for example to fill the adviser and member
                // pickers used by AddConfig and UpdateConfig.
                var list = dt.Queryable<OR_Person>().Select(x => new { id = x.Id, name = x.Name }).ToList();
                return ResultData.Success(list);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "人员列表");
                return e.Message;
            }
        }

        /// <summary>
        /// 清空已选人员
        /// </summary>
        /// <param name="setid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("ReSetConfig")]
        public object ReSetConfig(long setid)
        {
            try
            {
                var dt = AllCore.sqlContext;
                // Removes only the member links. The SalesManagerSet row and its Enable flag stay.
                int result = dt.Deleteable<Ref_SalesManger_Person>().Where(X => X.SalesManagerId == setid).ExecuteCommand();
                // Deleting zero rows still counts as success, so resetting a set that has no
                // members returns "重置成功!".
                if (result >= 0)
                {
                    return ResultData.Success("重置成功!");
                }
                else
                {
                    return ResultData.Fail("重置失败!");
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "重置已选");
                return e.Message;
            }

        }
    }




}
