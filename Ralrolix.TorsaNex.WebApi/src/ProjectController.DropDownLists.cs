/*
 * Serves the project screens' drop-down lists as POST endpoints. Each endpoint queries the shared
 * AllCore.sqlContext and returns rows as id/name pairs wrapped in ResultData.Success. Persons,
 * industries and products are narrowed by a name substring when searchValue is not blank.
 * Industries are scoped by turning the given role id into its name, while products match the unit
 * id directly. On any exception, each method logs the message and returns the bare message text
 * rather than a ResultData.
 */
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos.ProjectDto;
using Microsoft.AspNetCore.Mvc;
using HH.Dingtalk.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// 共享资料接口
    /// </summary>
    public partial class ProjectController : ControllerBase
    {
        /// <summary>
        /// 人员下拉
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetPersonList")]
        public object GetPersonList(GetPersonListParamModel model)
        {
            try
            {
                var sqlClient = AllCore.sqlContext;
                // Only people with no LeaveDate are listed; the name filter applies only when
                // searchValue has non-whitespace text.
                var listPerson = sqlClient.Queryable<OR_Person>().Where(w => w.LeaveDate == null)
                    .WhereIF(!string.IsNullOrWhiteSpace(model.searchValue), w => w.Name.Contains(model.searchValue))
                    .Select(s => new GetDropDownListDataModel()
                    {
                        id = s.Id,
                        name = s.Name
                    }).ToList();

                // Loads every active person without the search filter, so a name shared with
                // someone outside the search result still counts as a duplicate below.
                var allList = sqlClient.Queryable<OR_Person>().Where(w => w.LeaveDate == null).ToList();


                List<GetDropDownListDataModel> data = new List<GetDropDownListDataModel>();
                foreach (var item in listPerson)
                {

                    // A name is marked only when more than one active person has exactly that
                    // name. For example, two active people share a name, and one holds sales roles
                    // A and B. That person is shown as the name followed directly by A/B.
                    if (allList.Where(w => w.Name == item.name).Count() > 1)
                    {
                        LogHelper.WriteLog(item.name + item.id.ToString(), "OP");
                        // The projection above kept only id and name, so the row is fetched again
                        // to get PsnNum, which links the person to a system user by UserName.
                        var person = sqlClient.Queryable<OR_Person>().First(f => f.Id == item.id);
                        // If the person has no matching system user, an empty user stands in, so no
                        // role is found and the bare name is shown.
                        var user = sqlClient.Queryable<AC_SysUsers>().First(f => f.UserName == person.PsnNum) ?? new AC_SysUsers();
                        var roleIdList = sqlClient.Queryable<REF_User_Roles>().Where(w => w.IdSysUsers == user.Id).Select(s => s.IdSysRoles).ToList();
                        // Only roles in the literal role group are kept; their names are joined
                        // with "/" straight after the person's name, with no separator before the
                        // first.
                        List<string> roleNameList = sqlClient.Queryable<AC_SysRoles>().Where(w => roleIdList.Contains(w.Id) && w.RoleGroup == "销售业务").Select(s => s.Name).ToList();
                        data.Add(new GetDropDownListDataModel()
                        {
                            id = item.id,
                            name = item.name + string.Join("/", roleNameList)
                        });
                    }
                    else
                    {
                        data.Add(new GetDropDownListDataModel()
                        {
                            id = item.id,
                            name = item.name,
                        });
                    }

                }
                return ResultData.Success(data);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "人员下拉");
                return ex.Message;
            }
        } 
        /// <summary>
        /// 项目类型(行业)下拉（带模糊搜索)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetIndustryListSearch")]
        public object GetIndustryListSearch(GetIndustryListSearchParamModel param)
        {
            try
            {
                var sqlClient = AllCore.sqlContext;

                // buid is a role id; that role's Name is the value matched against
                // SFA_Industry.BUName. If no role matches, First yields null, reading Name throws,
                // and the catch returns the message.
                string BUName = sqlClient.Queryable<AC_SysRoles>().First(f => f.Id == param.buid).Name;

                var selectData = sqlClient.Queryable<SFA_Industry>()
                    .Where(w => w.State == true && w.BUName == BUName)
                    .WhereIF(!string.IsNullOrWhiteSpace(param.searchValue), w => w.IndustryName.Contains(param.searchValue))
                    .Select(s => new GetDropDownListDataModel()
                    {
                        id = s.Id,
                        name = s.IndustryName
                    })
                    .ToList();

                return ResultData.Success(selectData);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "项目类型(行业)下拉（带模糊搜索)");
                return ex.Message;
            }
        }

        /// <summary>
        /// 项目类型(行业)下拉（带模糊搜索)_带分页
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetIndustryListSearch_Page")]
        public object GetIndustryListSearch_Page(GetIndustryListSearchParamModel param)
        {
            try
            {
                var sqlClient = AllCore.sqlContext;

                string BUName = sqlClient.Queryable<AC_SysRoles>().First(f => f.Id == param.buid).Name;

                var lissfa = sqlClient.Queryable<SFA_Industry>()
                    .Where(w => w.State == true && w.BUName == BUName)
                    .WhereIF(!string.IsNullOrWhiteSpace(param.searchValue), w => w.IndustryName.Contains(param.searchValue))
                    .Select(s => new GetDropDownListDataModel()
                    {
                        id = s.Id,
                        name = s.IndustryName
                    });

                int tot = 0;
                // ToPageList returns only the requested page and writes the count of all matching
                // rows into tot.
                var data = lissfa.ToPageList(param.pageIndex, param.pageSize, ref tot);

                // The page count is rounded up, so 23 rows at a pageSize of 10 gives 2.3 and then
                // 3. A pageSize of zero makes the decimal division throw, and the catch returns
                // that message.
                var pageCount = Convert.ToInt32(Math.Ceiling((Convert.ToDecimal(tot) / Convert.ToDecimal(param.pageSize))));
                var resultModel = new PagedList<GetDropDownListDataModel>()
                {
                    TotalItemCount = tot,
                    PageCount = pageCount,
                    PageSize = param.pageSize,
                    PageIndex = param.pageIndex,
                    DataList = data

                };
                return ResultData.Success(resultModel);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "项目类型(行业)下拉（带模糊搜索)_带分页");
                return ex.Message;
            }
        }

        /// <summary>
        /// 合作模式
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetCooperateTypeList")]
        public object GetCooperateTypeList()
        {
            try
            {
                // The anonymous object is declared first with a zero idParent so the later
                // assignment, having the same property name and type, fits the same variable.
                var model = new { idParent = decimal.Zero };

                var sqlClient = AllCore.sqlContext;

                // The parent enum type must have both Name and Describe equal to the literal; if
                // none exists, idParent stays zero.
                model = new { idParent = sqlClient.Queryable<BA_SysEnType>().First(w => w.Name == "合作模式" && w.Describe == "合作模式")?.Id ?? decimal.Zero };

                // A zero parent id means the data passed to Success is null, not an empty list;
                // otherwise the children of that parent are returned.
                var selectData = model.idParent == decimal.Zero ? null : sqlClient.Queryable<BA_SysEnType>().Where(w => w.IdParent == model.idParent).Select(s => new GetDropDownListDataModel()
                {
                    id = s.Id,
                    name = s.Name
                }).ToList();
                return ResultData.Success(selectData);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "合作模式");
                return ex.Message;
            }
        }
        /// <summary>
        /// 产品类型（产品） (带模糊搜索)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("ProductListSearch")]
        public object ProductListSearch(ProductListSearchParamModel model)
        {
            try
            {
                var sqlClient = AllCore.sqlContext;

                // Unlike the industry lists, products are scoped by comparing BuId with buid
                // directly, without looking up a role name.
                var selectData = sqlClient.Queryable<SFA_Product>().Where(w => w.State == true && w.BuId== model.buid)
                                .WhereIF(!string.IsNullOrWhiteSpace(model.searchValue), w => w.ProductName.Contains(model.searchValue))
                                .Select(s => new GetDropDownListDataModel()
                                {
                                    id = s.Id,
                                    name = s.ProductName
                                }).ToList();

                return ResultData.Success(selectData);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "产品类型（产品） (带模糊搜索)");
                return ex.Message;
            }
        }

    }
}
