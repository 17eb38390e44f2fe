/*
 * Exposes a JSON API for browsing departments and staff and for reassigning customers between
 * sales representatives. The department endpoint loads every department row once and builds a
 * nested tree in memory through the recursive Resolver. The staff endpoint filters and pages
 * active people joined to their department, then fills each row's role and department names
 * through helper lookups that each open their own database context. The reassignment endpoint
 * rewrites the sales person id on customer and contact records. Every endpoint catches exceptions
 * and reports the message through ResultData.Fail instead of throwing.
 */
using HH.Project.Data;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrolix.Admin.WebApi
{
    [Route("api/PersonUser")]
    [ApiController]
    [HHAuthIdentityAttribute]
    public class PersonUserController : ControllerBase
    {
        /// <summary>
        /// 获取部门树
        /// </summary>
        [HttpPost]
        [Route("GetDepartmentTreeList")]
        public Object GetDepartmentTreeList()
        {
            //使用lamada的方式构建数据：部门树结构要继续往下追噢，所以要么多种嵌套获取方式不可取，所以找到递归函数下入手
            try
            {
                SqlSugarContext sqlSugarContext = new SqlSugarContext();
                using (var dbContext = sqlSugarContext.DbContext)
                {
                    //获取全部
                    var list = dbContext.Queryable<OR_Department>().ToList();
                    // The root filter keeps only the department whose Code is "1", so the tree
                    // starts from that department. For example, a row with Code "101" and
                    // CodeDepartment "1" becomes one of its children.
                    var treeList = Resolver(list, (p) => p.Code == "1");//第一个级别，我拿code=1通过code能匹配起来，父亲级别的code可以拿临时的表吧，给了他一个“1”
                    // A null Code on the root leaves treeList empty, and Success then returns an
                    // empty list.
                    return ResultData.Success(treeList);
                }
            }
            catch (Exception ex)
            {

                return ResultData.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Builds the tree depth-first by rescanning the full department list for each node, so the
        /// cost grows with the square of the row count. Each department whose CodeDepartment equals
        /// the current node's Code becomes one of that node's children.
        /// </summary>
        private List<TreeDto> Resolver(List<OR_Department> departments, Func<OR_Department, bool> where)
        {
            List<TreeDto> list = new List<TreeDto>();
            foreach (var item in departments.Where(where))
            {
                // The children are built before the parent node is added, so a leaf department
                // gets an empty list rather than null.
                var children = Resolver(departments, (p) => p.CodeDepartment == item.Code);
                // A null parent code is turned into an empty string, so clients always receive a
                // string in parentsCode.
                list.Add(new TreeDto { parentsCode= item.CodeDepartment ?? "",name = item.Name, id = item.Code, children = children });
            }
            return list;
        }

        /// <summary>
        /// Holds the shape the tree endpoint serializes, with lower-case property names to match
        /// what clients expect.
        /// </summary>
        class TreeDto
        {
            public string parentsCode { get; set; }
            public string id { get; set; }
            public string name { get; set; }
            public List<TreeDto> children { get; set; }
        }

        /// <summary>
        /// 获取人员列表
        /// </summary>
        [HttpPost]
        [Route("GetDataList")]
        public Object GetDataList(GetDataListParam condition)
        {
            try
            {
                SqlSugarContext sqlSugarContext = new SqlSugarContext();
                int total_count = 0;//总数，方便提示
                using (var dbContext = sqlSugarContext.DbContext)
                {
                    //追加条件
                    var list = dbContext.Queryable<OR_Person, OR_Department>((p, d) => p.CodeDepartment == d.Code)
                        .Where((p, d) => p.LeaveDate == null)
                        .Select((p, d) => new UserInfoModel
                        {
                            idPerson=p.Id,
                            userId = p.PsnNum,
                            Name = p.Name,
                            PsnMobilePhone = p.PsnMobilePhone,
                            DepName = d.Name,
                            CodeDepartment =d.Code
                        })
                        ;
                    // A blank or whitespace department code means no department filter is applied.
                    if (!string.IsNullOrWhiteSpace(condition.codeDepartment))
                    {
                        list = list.Where(p => p.CodeDepartment == condition.codeDepartment);
                    }
                    // The search key is matched as a substring of either the name or the mobile
                    // number, with the two tests joined by OR.
                    if (!string.IsNullOrWhiteSpace(condition.searchkey))
                    {
                        list = list.Where(p => p.Name.Contains(condition.searchkey)
                        || p.PsnMobilePhone.Contains(condition.searchkey)
                        );
                    }

                    // ToPageList fills total_count with the count before paging, which the
                    // page-count calculation below depends on.
                    List<UserInfoModel> result = list.OrderBy(p => p.Name, OrderByType.Desc)
                        .ToPageList(condition.pageIndex, condition.pageSize, ref total_count);

                    // The division is done in decimal so the ceiling rounds a partial page up.
                    // With 23 matches and a page size of 10, 2.3 rounds up to 3 pages. A page size
                    // of 0 throws, and the catch block turns that into a failure result.
                    int totalPage = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(total_count) / Convert.ToDecimal(condition.pageSize)));
                    PagedList<UserInfoModel> pagedList = new PagedList<UserInfoModel>
                    {
                        TotalItemCount = total_count,
                        PageCount = totalPage,
                        PageSize = condition.pageSize,
                        PageIndex = condition.pageIndex,
                        DataList = result.Select(s => new UserInfoModel()
                        {
                            idPerson=s.idPerson,
                            Name = s.Name,
                            PhoneNumber = s.PsnMobilePhone,
                            RoleNames= GetRoleListStr(s.userId),
                            DepName = GetDeptListStr(s.userId),
                            CodeDepartment=s.CodeDepartment
                        }).ToList(),

                    };
                    return ResultData.Success(pagedList);
                }

            }
            catch (Exception ex)
            {

                return ResultData.Fail(ex.Message);
            }

        }
        /// <summary>
        /// Resolves a login name to its system user id, then to the linked role ids, then to the
        /// role names, and returns them joined with commas.
        /// </summary>
        private string GetRoleListStr(string userId)
        {
            SqlSugarContext sqlSugarContext = new SqlSugarContext();
            using (var dbContext = sqlSugarContext.DbContext)
            {
                var idSysUser = dbContext.Queryable<AC_SysUsers>()
                    .Where(w => w.UserName == userId)
                    .Select(s => s.Id).ToList().FirstOrDefault();
                var idRoleList =dbContext.Queryable<REF_User_Roles>()
                    .Where(w => w.IdSysUsers == idSysUser)
                    .Select(s=>s.IdSysRoles).ToList();
                //依次进行查询对应的名字
                var roleList = dbContext.Queryable<AC_SysRoles>()
                    .Where(w => idRoleList.Contains(w.Id))
                    .Select(s => s.Name)
                    .ToList();
                // No linked roles gives an empty string, so RoleNames is never null.
                return roleList.Count()==0? "": string.Join(",", roleList);
            }
        }
        /// <summary>
        /// Collects every department linked to the person through REF_Person_Department rather than
        /// only the joined primary department. The names are joined with commas.
        /// </summary>
        private string GetDeptListStr(string userId)
        {
            SqlSugarContext sqlSugarContext = new SqlSugarContext();
            using (var dbContext = sqlSugarContext.DbContext)
            {
                var idPerson = dbContext.Queryable<OR_Person>()
                    .Where(w => w.PsnNum == userId)
                    .Select(s => s.Id).ToList().FirstOrDefault();
                var codeDeptList = dbContext.Queryable<REF_Person_Department>()
                    .Where(w => w.IdPerson == idPerson)
                    .Select(s => s.CodeDepartment).ToList();
                //依次进行查询对应的名字
                var deptList = dbContext.Queryable<OR_Department>()
                    .Where(w => codeDeptList.Contains(w.Code))
                    .Select(s => s.Name)
                    .ToList();
                return deptList.Count() == 0 ? "" : string.Join(",", deptList);
            }
        }
        /// <summary>
        /// Carries the default paging values of page 1 and a page size of 10, used when the request
        /// omits them.
        /// </summary>
        public class GetDataListParam
        {
            public string? searchkey { get; set; }
            public string? codeDepartment { get; set; }

            /// <summary>
            /// 第几页,从1开始
            /// </summary>
            public int pageIndex { get; set; } = 1;

            /// <summary>
            /// 页容量
            /// </summary>
            public int pageSize { get; set; } = 10;
        }
    
        /// <summary>
        /// Serves both as the projection target of the join query and as the response row. Some
        /// fields are filled only at one of those two stages.
        /// </summary>
        public class UserInfoModel
        {
            //idPerson
            public decimal idPerson { get; set; }
            //登录账号
            public string userId { get; set; }
            //名字
            public string Name { get; set; }
            //手机
            public string PsnMobilePhone { get; set; }
            //电话
            public string PhoneNumber { get; set; }
            //角色
            public string RoleNames { get; set; }
            //部门
            public string DepName { get; set; }
            //code部门，也是区分条件
            public string CodeDepartment { get; set; }
        }

        /// <summary>
        /// Moves all customers and contacts from the source sales id to the target sales id. Rows
        /// already owned by the target are unaffected, and a source id with no rows still returns
        /// success.
        /// </summary>
        [HttpPost]
        [Route("ChangeSales")]
        public Object ChangeSales(ChangeSalesParam value)
        {
            try
            {
                SqlSugarContext sqlSugarContext = new SqlSugarContext();
                using (var dbContext = sqlSugarContext.DbContext)
                {
                    // SqlSugar reads the == inside SetColumns as an assignment of targetsale, not
                    // as a comparison.
                    dbContext.Updateable<CUS_Customer>()
                            .Where(x => x.SalesRepresentativer == value.sourcesale)
                            .SetColumns(x => x.SalesRepresentativer == value.targetsale)
                            .ExecuteCommand();
                    dbContext.Updateable<CUS_Contacts>()
                           .Where(x => x.SalesPersonId == value.sourcesale)
                           .SetColumns(x => x.SalesPersonId == value.targetsale)
                           .ExecuteCommand();
                    return ResultData.Success("修改成功");
                }
            }
            catch (Exception ex)
            {
                return ResultData.Fail(ex.Message);
            }
           
        }
        public class ChangeSalesParam
        {
            public decimal sourcesale { get; set; }
            public decimal targetsale { get; set; }
        }
    }
}
