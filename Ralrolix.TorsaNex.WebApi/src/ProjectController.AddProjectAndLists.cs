/*
 * Four POST endpoints: a paged product search, two dropdown lists (contacts of a customer and
 * contact functions), and project creation. All of them query through the shared
 * AllCore.sqlContext and return ResultData wrappers on success. AddProject opens one transaction
 * and inserts the project row first. It then inserts its person, progress-chart and contact rows,
 * relinks an attachment, and commits. It rolls back on any zero-row insert or exception. The three
 * list endpoints log a failure and return the bare exception message, while AddProject returns
 * ResultData.Fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HH.Project.Dtos;
using Microsoft.Extensions.Options;
using HH.Dingtalk.Core;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using HH.Project.Utils;
using SqlSugar;
using Ralrolix.TorsaNex.Dtos.ProjectDto;
using Microsoft.AspNetCore.Http;
using Ralrolix.AppBase.Filters;
using HH.Project.Dtos.世达;

namespace Ralrolix.TorsaNex.WebApi
{
    public partial class ProjectController : ControllerBase
    {
        /// <summary>
        /// 产品类型（产品） (带模糊搜索)
        /// </summary>
        [HttpPost]
        [Route("ProductListSearch_page")]
        public object ProductListSearch_page(ProductListSearchParamModel model)
        {
            try
            {
                var _sugar = AllCore.sqlContext;
                // Only active products (State true) of the requested BuId are kept. The substring
                // filter on ProductName applies only when searchValue is not blank, so an empty
                // search returns every active product of that BuId.
                var mData = _sugar.Queryable<SFA_Product>().Where(w => w.State == true && w.BuId == model.buid)
                    .WhereIF(!string.IsNullOrWhiteSpace(model.searchValue), w => w.ProductName.Contains(model.searchValue))
                    .Select(s => new GetDropDownListDataModel()
                    {
                        id = s.Id,
                        name = s.ProductName
                    });
                int totalCount = 0;
                // ToPageList returns just the requested page, but through the ref argument it sets
                // totalCount to the number of all matching rows, which the page count below needs.
                var list = mData.ToPageList(model.pageIndex, model.pageSize, ref totalCount);
                // Page count is the rounded-up quotient: 23 rows with pageSize 10 give 2.3, which
                // becomes 3. A pageSize of 0 makes the decimal division throw, and the catch block
                // below handles it.
                int totalPageCount = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(totalCount) / Convert.ToDecimal(model.pageSize)));
                PagedList<GetDropDownListDataModel> dtoList = new PagedList<GetDropDownListDataModel>()
                {
                    TotalItemCount = totalCount,
                    PageCount = totalPageCount,
                    PageSize = model.pageSize,
                    PageIndex = model.pageIndex,
                    DataList = list
                };
                return ResultData.Success(dtoList);
            }
            catch (Exception exc)
            {
                LogHelper.WriteLog(exc.Message, "产品类型（产品） (带模糊搜索)");
                // On failure this endpoint returns the plain message string, not a ResultData
                // object.
                return exc.Message;
            }
        }

        /// <summary>
        /// 联系人下拉
        /// </summary>
        [HttpPost]
        [Route("ContactsList")]
        public object ContactsList(ContactsListParamModel model)
        {
            try
            {
                var _sugar = AllCore.sqlContext;
                // Contacts are matched on IdCustomer with no state filter and no paging. An
                // unknown customer id yields an empty list.
                var mData = _sugar.Queryable<CUS_Contacts>().Where(w => w.IdCustomer == model.idTerminalCustomer)
                    .Select(s => new GetDropDownListDataModel()
                    {
                        id = s.Id,
                        name = s.Name
                    })
                    .ToList();
                return ResultData.Success(mData);
            }
            catch (Exception exc)
            {
                LogHelper.WriteLog(exc.Message, "联系人下拉");
                return exc.Message;
            }
        }

        /// <summary>
        /// 联系人作用
        /// </summary>
        [HttpPost]
        [Route("ContactsFunctionList")]
        public object ContactsFunctionList()
        {
            try
            {
                //获取联系人决定下一级父节点
                decimal idParent = AllCore.sqlContext.Queryable<BA_SysEnType>().First(w => w.Name == "联系人作用" && w.Describe== "联系人作用")?.Id ?? 0;
                // The parent row must match on both Name and Describe. If none exists, idParent
                // stays 0 and the response is a success carrying null rather than an empty list.
                var mData = idParent != 0 ? AllCore.sqlContext.Queryable<BA_SysEnType>().Where(w => w.IdParent == idParent)
                    .Select(s => new GetDropDownListDataModel()
                    {
                        id = s.Id,
                        name = s.Name
                    })
                    .ToList() : null;
                return ResultData.Success(mData);
            }
            catch (Exception exc)
            {
                LogHelper.WriteLog(exc.Message, "联系人作用");
                return exc.Message;
            }
        }

        /// <summary>
        /// 项目新增
        /// </summary>
        [HttpPost]
        [Route("AddProject")]
        public object AddProject(AddProjectParamModel model)
        {
            try
            {
                // Only idPerson of this model is used, as the creator and project leader for every
                // row written below.
                GetStatModel stat = new GetStatModel();
                var _sugar = AllCore.sqlContext;
                // The transaction starts before any reads. Every return path after this point must
                // either commit or roll back, as the branches below do.
                _sugar.BeginTran();
                stat.idPerson = GetIdPerson();
                // If no person row matches the current user, reading Name throws, and the catch
                // block rolls back.
                var loginInfo = _sugar.Queryable<OR_Person>().First(f => f.Id == stat.idPerson);
                string Create = loginInfo.Name;
                // One timestamp is captured so the project and its progress-chart rows get
                // identical CreateTime values.
                var createtime = DateTime.Now;
                // The customer is read twice, once for its terminal level and once for its sales
                // representative. A missing customer gives "" and 0. Person ids are also stored
                // joined by commas, e.g. [5, 8] becomes "5,8", alongside the PR_ProjectPerson rows
                // inserted later.
                PR_Project data = new PR_Project()
                {
                    IdCreater = stat.idPerson,
                    Creater = Create,
                    CreateTime = createtime,
                    ProjectName = model.projectName,
                    IdTerminalCustomer = model.idTerminalCustomer,
                    IdTerminalLevel = _sugar.Queryable<CUS_Customer>().First(f => f.Id == model.idTerminalCustomer)?.TeminalLevel ?? "",
                    IdTerminalSales = _sugar.Queryable<CUS_Customer>().First(f => f.Id == model.idTerminalCustomer)?.SalesRepresentativer ?? 0,
                    IdProjectLeader = stat.idPerson,//商机提交人
                    BuId = model.buId,
                    IdProjectPersonStr = model.idProjectPersonStr?.Count() > 0 ? string.Join(",", model.idProjectPersonStr) : "",
                    TargetAmount = model.targetAmount,
                    Possibility = model.possibility,
                    IdStage = model.idStage,
                    IdProjectType = model.idProjectType,
                    IdCooperateType = model.idCooperateType,
                    IdDealerStr = model.idDealerStr,
                    KeyDemand = model.keyDemand,
                    KeyFactor = model.keyFactor,
                    SuccessCause = model.successCause,
                    PauseCause = model.pauseCause,
                    FailCause = model.failCause
                };
                // ExecuteReturnIdentity yields the new project's identity value, which every child
                // row below uses as its IdProject.
                int idProject = _sugar.Insertable<PR_Project>(data).ExecuteReturnIdentity();
                // Only a positive identity counts as a saved project; otherwise the transaction
                // opened above is rolled back before returning.
                if (idProject > 0)
                {
                    #region //添加项目人员
                    // A null or empty person list skips this block without error. The same guard
                    // applies to the chart and contact lists below.
                    if (model.idProjectPersonStr?.Count() > 0)
                    {
                        List<PR_ProjectPerson> perPerson = new List<PR_ProjectPerson>();
                        foreach (var item in model.idProjectPersonStr)
                        {
                            perPerson.Add(new PR_ProjectPerson()
                            {
                                IdProject = idProject,
                                IdPerson = item,
                            });
                        }
                        // ExecuteCommand returns the affected row count, despite the variable
                        // name. A count of 0 means nothing was saved, so the whole project is
                        // rolled back.
                        int idProjectPerson = _sugar.Insertable<PR_ProjectPerson>(perPerson).ExecuteCommand();
                        if (idProjectPerson == 0)
                        {
                            _sugar.RollbackTran();
                            LogHelper.WriteLog($"{model.projectName}人员保存失败！", "OP");
                            return ResultData.Fail("提交失败，项目人员保存失败！");
                        }
                    }

                    #endregion

                    #region //添加项目进度表数据
                    // Each progress-chart entry is copied with the creator, creation time and new
                    // project id attached.
                    if (model.progressChartList?.Count() > 0)
                    {
                        List<PR_ProjectProgressChart> chartData = new List<PR_ProjectProgressChart>();
                        foreach (var item in model.progressChartList)
                        {
                            chartData.Add(new PR_ProjectProgressChart()
                            {
                                IdCreater = stat.idPerson,
                                Creater = Create,
                                CreateTime = createtime,
                                IdProject = idProject,
                                Date = item.date,
                                IdPerson = item.idPerson,
                                Task = item.task,
                                FinishNumber = item.finishNumber,
                                Memo = item.memo
                            });
                        }

                        // Same rule as for persons: zero inserted chart rows undo the whole
                        // transaction.
                        int idChart = _sugar.Insertable<PR_ProjectProgressChart>(chartData).ExecuteCommand();
                        if (idChart == 0)
                        {
                            _sugar.RollbackTran();
                            LogHelper.WriteLog($"{model.projectName}项目进度表数据保存失败！", "OP");
                            return ResultData.Fail("提交失败，项目进度表数据保存失败！");
                        }
                    }
                    #endregion

                    #region //添加项目联系人数据
                    if (model.contactsList?.Count() > 0)
                    {
                        List<PR_ProjectContacts> contactsData = new List<PR_ProjectContacts>();
                        foreach (var item in model.contactsList)
                        {
                            contactsData.Add(new PR_ProjectContacts()
                            {
                                IdProject = idProject,
                                IdContacts = item.idContacts,
                                IdContactsFunction = item.idContactsFunction
                            });
                        }

                        // The reused name idChart holds the contact insert's row count here. Zero
                        // again aborts and rolls back.
                        int idChart = _sugar.Insertable<PR_ProjectContacts>(contactsData).ExecuteCommand();
                        if (idChart == 0)
                        {
                            _sugar.RollbackTran();
                            LogHelper.WriteLog($"{model.projectName}项目联系人数据保存失败！", "OP");
                            return ResultData.Fail("提交失败，项目联系人数据保存失败！");
                        }
                    }
                    #endregion

                    #region //修改附件来源
                    // The attachment is optional. If idAtta matches no row, this step is skipped,
                    // and the update's row count is not checked.
                    var attachment = _sugar.Queryable<BA_Attachment>().First(f => f.Id == model.idAtta);
                    if (attachment != null)
                    {
                        // SourceId is a string, so project 42 is stored as "42".
                        attachment.SourceId = idProject.ToString();
                        _sugar.Updateable<BA_Attachment>(attachment).ExecuteCommand();
                    }
                    #endregion
                    // The commit is reached only after the project and every supplied child list
                    // have been inserted.
                    _sugar.CommitTran();
                    return ResultData.Success("提交成功！");
                }
                else
                {
                    _sugar.RollbackTran();
                    return ResultData.Fail("提交失败！");
                }
            }
            catch (Exception exc)
            {
                // An exception after BeginTran rolls the transaction back here, and the
                // message text goes straight back to the client.
                AllCore.sqlContext.RollbackTran();
                // The log entry is tagged with the endpoint's name. The exception message is then
                // also passed to the client inside ResultData.Fail.
                LogHelper.WriteLog(exc.Message, "项目新增");
                return ResultData.Fail(exc.Message);
            }
        }
    }
}
