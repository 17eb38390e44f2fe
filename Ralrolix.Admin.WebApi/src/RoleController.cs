/*
 * Serves role administration over HTTP: paging and searching roles, listing visible top-level menu
 * modules, listing the functions under a module's visible child menus, reading a role's assigned
 * function ids, and replacing a role's whole function set. Each action opens its own
 * SqlSugarContext connection inside a using block and wraps its work in try/catch, so an exception
 * comes back as ResultData.Fail with the exception message rather than an HTTP error. Save first
 * resolves the signed-in person through GetIdPerson, on a separate connection, and only then
 * starts its own transaction.
 */
using HH.Project.Data;
using HH.Project.Dtos;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrolix.Admin.WebApi
{
    /// <summary>
    /// All actions share the api/PersonRole prefix and have the HHAuthIdentity filter applied.
    /// </summary>
    [Route("api/PersonRole")]
    [Microsoft.AspNetCore.Mvc.ApiController]
    [HHAuthIdentity]
    public class RoleController : ControllerBase
    {
        /// <summary>
        /// 获取当前登录人员Id
        /// </summary>
        /// <returns></returns>
        public decimal GetIdPerson()
        {
            SqlSugarContext sqlSugarContext = new SqlSugarContext();
            using (SqlSugarClient db = sqlSugarContext.DbContext)
            {
                // The identity name is used as the person number to find the OR_Person row; when
                // nothing matches, FirstOrDefault gives 0 instead of throwing, so callers receive
                // an id of 0.
                string psnNum = this.User.Identity.Name;

                var data = db.Ado.SqlQuery<decimal>(@"SELECT Id FROM  OR_Person WHERE PsnNum = @PsnNum", new { PsnNum = psnNum });

                return data.FirstOrDefault();
            }
        }

        /// <summary>
        /// 角色列表
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetRoleList")]
        public object GetRoleList(GetRoleListParam model)
        {
            object result = null;
            try
            {
                SqlSugarContext sqlSugarContext = new SqlSugarContext();
                int totalItemCount = 0;
                using (SqlSugarClient db = sqlSugarContext.DbContext)
                {
                    // Only roles whose RFlags is 0 are listed; the search below can narrow this
                    // set further.
                    var queryable = db.Queryable<AC_SysRoles>().Where(w => w.RFlags == 0);

                    // A null, empty or whitespace-only searchkey leaves the search off, so every
                    // role with RFlags 0 is paged.
                    if (!string.IsNullOrWhiteSpace(model.searchkey))
                    {
                        queryable = queryable.Where(w => w.Name.Contains(model.searchkey) || w.Code.Contains(model.searchkey));
                    }

                    // Highest ids come first; ToPageList sets totalItemCount to the count of all
                    // matching rows, not only those on this page.
                    var data = queryable.OrderBy(it => it.Id, OrderByType.Desc).ToPageList(model.pageIndex, model.pageSize, ref totalItemCount);

                    //计算总页数
                    int pageCount = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(totalItemCount) / Convert.ToDecimal(model.pageSize)));

                    // PageCount is the ceiling of total over page size, e.g. 23 roles with
                    // pageSize 10 gives ceil(2.3) = 3; if a pageSize of 0 reaches that division,
                    // the decimal division throws and the catch returns Fail.
                    PagedList<AC_SysRoles> pagedList = new PagedList<AC_SysRoles>
                    {
                        TotalItemCount = totalItemCount,
                        PageCount = pageCount,
                        PageSize = model.pageSize,
                        PageIndex = model.pageIndex,
                        DataList = data.ToList()
                    };
                    result = ResultData.Success(pagedList);
                }

            }
            catch (Exception ex)
            {
                result = ResultData.Fail(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// 获取系统模块列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("GetModule")]
        public object GetModule()
        {
            object result = null;
            try
            {
                SqlSugarContext sqlSugarContext = new SqlSugarContext();
                using (SqlSugarClient db = sqlSugarContext.DbContext)
                {
                    // Modules are visible menus with MenuType 1, ordered by their Order value;
                    // childs keeps its empty default because the projection never sets it.
                    var list = db.Queryable<BA_SysMenu>().Where(w => w.MenuType == 1 && w.IsVisibled).OrderBy(ob => ob.Order).Select(s => new GetModuleDataModel
                    {
                        code = s.Code,
                        description = s.Description,
                        icon = s.Icon,
                        iconType = s.IconType,
                        order = s.Order
                    }).ToList();

                    result = ResultData.Success(list);
                }
            }
            catch (Exception ex)
            {
                result = ResultData.Fail(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// 获取模块功能
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetModuleFuncs")]
        public object GetModuleFuncs(string code)
        {
            object result = null;
            try
            {
                SqlSugarContext sqlSugarContext = new SqlSugarContext();
                using (SqlSugarClient db = sqlSugarContext.DbContext)
                {
                    LogHelper.WriteLog("参数：" + code, "OP");
                    // Gives one row per distinct name-and-code pair from function authorisations
                    // whose MenuCode belongs to a visible direct child of the given menu code.
                    var list = db.Ado.SqlQuery<FuncationAuthModel>("SELECT DISTINCT(Name),Code FROM  BA_FunctionAuth WHERE  MenuCode IN (SELECT Code FROM  BA_SysMenu WHERE CodeParent= @Code and IsVisibled=1)", new { Code = code });

                    // Loads those same visible child menus, with Mapper filling each menu's Funcs
                    // by matching function rows through MenuCode, so the reply holds both a flat
                    // list and a per-menu grouping.
                    var menus = db.Queryable<BA_SysMenu>().Mapper(m => m.Funcs, m => m.Funcs.First().MenuCode).Where(p => p.CodeParent == code && p.IsVisibled == true).ToList();

                    var listMap = menus.Select(p => new { p.Code, p.Description, funcs = p.Funcs.Select(s => new { s.Id, s.Code }) });

                    return ResultData.Success(new { data = list, dataMap = listMap });

                }
            }
            catch (Exception ex)
            {
                result = ResultData.Fail(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// 获取角色功能
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetRoleFunc")]
        public object GetRoleFunc(decimal id)
        {
            object result = null;
            try
            {
                SqlSugarContext sqlSugarContext = new SqlSugarContext();
                using (SqlSugarClient db = sqlSugarContext.DbContext)
                {
                    // A role with no rows in AUTH_Role_Command yields an empty list, not a
                    // failure.
                    List<decimal> list = db.Queryable<AUTH_Role_Command>().Where(w => w.IdSysRoles == id).Select(s => s.IdFunctionAuth).ToList();

                    return ResultData.Success(list);
                }
            }
            catch (Exception ex)
            {
                result = ResultData.Fail(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// 更新角色功能信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Save")]
        public object Save(SaveParam model)
        {
            object result = null;
            try
            {
                // Taken before any role data is read.
                decimal idPerson = GetIdPerson();
                SqlSugarContext sqlSugarContext = new SqlSugarContext();
                using (SqlSugarClient db = sqlSugarContext.DbContext)
                {
                    // For an unknown role id, First returns null and reading Name throws, so the
                    // request fails before any row is changed.
                    var roleData = db.Queryable<AC_SysRoles>().First(f => f.Id == model.id);
                    LogHelper.WriteLog("角色名称：" + roleData.Name, "OP");
                    // All menus and functions are read once so the log text can be built for each
                    // function without a further query.
                    var menuDatas = db.Queryable<BA_SysMenu>().ToList();
                    var funcDatas = db.Queryable<BA_FunctionAuth>().ToList();
                    List<string> newFuncList = new List<string>();
                    //出错时未提交的事务随db释放回滚，原角色功能保留
                    db.BeginTran();
                    // Full replacement: every existing link of the role is deleted and one row is
                    // inserted per id in funcs, so an empty list leaves the role with no functions
                    // and a repeated id is inserted twice.
                    db.Ado.ExecuteCommand("delete from  AUTH_Role_Command where IdSysRoles=@Id", new { Id = model.id });
                    foreach (var func in model.funcs)
                    {
                        db.Ado.ExecuteCommand("insert   AUTH_Role_Command(IdSysRoles,IdFunctionAuth) values (@Role,@FunId)", new { Role = model.id, FunId = func });

                        // An id absent from BA_FunctionAuth, or a function whose menu is missing,
                        // makes a lookup null and the next property access throws inside the
                        // transaction.
                        var funcData = funcDatas.FirstOrDefault(f => f.Id == func);
                        var menuTemp = menuDatas.FirstOrDefault(f => f.Code == funcData.MenuCode);
                        // Two functions View and Edit under menu A end up as (A-View),(A-Edit)
                        // after the join below.
                        newFuncList.Add("(" + menuTemp.Name + "-" + funcData.Name + ")");
                    }
                    var personData = db.Queryable<OR_Person>().First(f => f.Id == idPerson);
                    var operationString = $"操作人【{personData.Name} | {personData.PsnNum}】将【{roleData.Name} | {roleData.Code}】的角色功能更新为了【{string.Join(",", newFuncList)}】";

                    // The log entry is written before CommitTran, so it exists even if the commit
                    // then fails.
                    LogHelper.WriteLog(operationString, "OP");
                    db.CommitTran();
                    result = ResultData.Success("分配成功！");
                }
            }
            catch (Exception ex)
            {
                result = ResultData.Fail(ex.Message);
            }
            return result;
        }

        #region 角色权限树model
        public class GetRoleListParam
        {
            public string searchkey { get; set; }

            /// <summary>
            /// pageIndex starts at 1 and pageSize at 10 when the client omits them.
            /// </summary>
            public int pageIndex { get; set; } = 1;

            public int pageSize { get; set; } = 10;

        }
        public class GetModuleDataModel
        {
            public string code { get; set; }
            public string description { get; set; }
            public string icon { get; set; }
            public short? order { get; set; }
            public byte? iconType { get; set; }

            public string[] childs { get; set; } = new string[] { };
        }

        public class FuncationAuthModel
        {
            public string Code { get; set; }

            public string Name { get; set; }
        }

        /// <summary>
        /// funcs is the complete new set of function ids for the role with this id, not a list of
        /// changes.
        /// </summary>
        public class SaveParam
        {

            public List<decimal> funcs { get; set; }

            public decimal id { get; set; }

        }
        #endregion


    }
}
