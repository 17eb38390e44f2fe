/*
 * Returns the snapshot of one project at one stage as a single details object, read from the
 * project history row matched by project id and stage id. Every other query depends on that row:
 * its comma-separated id strings pick level names and dealer sales names, and its Id keys the
 * contacts, progress chart, task state and attachment. Lookups are resolved into display names, so
 * callers do not need to join them. Any exception is logged against the project id and its message
 * is returned in place of a result object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using HH.Dingtalk.Core;
using HH.Project.Utils;
using HH.Project.Utils.Log;
using Ralrolix.AppBase;
using Ralrolix.AppBase.Filters;
using System.Data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Ralrolix.TorsaNex.Dtos.ProjectDto;
using Syncfusion.XlsIO;
using Ralrolix.AppBase.Dtos.ResDtos;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// 项目管理接口
    /// </summary>
    public partial class ProjectController : ControllerBase
    {
        /// <summary>
        /// Posted endpoint that needs both model.id and model.idStage, since the history row is
        /// matched on the two together.
        /// </summary>
        [HttpPost]
        [Route("ProjectHistoryDetails")]
        public object ProjectHistoryDetails(Ralrolix.TorsaNex.Dtos.ProjectDto.ProjectHistoryDetailsParamModel model)
        {
            try
            {
                // Only the first history row for the project and stage pair is used, and every
                // later query takes its keys from it.
                var data = AllCore.sqlContext.Queryable<HH.Project.Dtos.世达.PR_ProjectHistory>().First(f => f.IdProject == model.id && f.IdStage == model.idStage);
                // With no history row there is nothing to build, so the caller gets a Fail result
                // carrying a no-record-for-this-stage message.
                if(data == null)
                {
                    return ResultData.Fail("该项目无此阶段记录！");
                }
                // Numbered step markers "11" up to "111" are written to the "OP" log along the
                // way, so the last marker written shows how far a failed request got.
                LogHelper.WriteLog("11", "OP");
                // Full-width commas are turned into ASCII commas before splitting, so "3，5,7"
                // becomes ["3","5","7"]; the ids are then compared as strings against each type
                // Id.
                var idlist = data.IdTerminalLevel?.Replace("，", ",")?.Split(',');
                var list = AllCore.sqlContext.Queryable<HH.Project.Dtos.BA_SysEnType>().Where(w => idlist.Contains(w.Id.ToString())).Select(s => s.Name).ToList();
                // Level names are joined with the "、" separator into one display string.
                string str = string.Join("、", list);
                LogHelper.WriteLog("22", "OP");
                // The terminal customer's sales representative id falls back to 0 when no customer
                // matches, and the person lookup below then yields "".
                var salesId = AllCore.sqlContext.Queryable<HH.Project.Dtos.世达.CUS_Customer>().First(f => f.Id == data.IdTerminalCustomer)?.SalesRepresentativer ?? 0;

                LogHelper.WriteLog("33", "OP");
                string salesName = AllCore.sqlContext.Queryable<HH.Project.Dtos.OR_Person>().First(f => f.Id == salesId)?.Name ?? "";
                LogHelper.WriteLog("44", "OP");
                // Dealer ids go through the same comma normalisation; a null string becomes an
                // empty array, which matches no dealer.
                var idDealerList = data.IdDealerStr?.Replace("，", ",")?.Split(',') ?? new string[] { };
                // Joins each listed dealer customer to its sales representative and keeps only the
                // person names, which become channelSales.
                var channel = AllCore.sqlContext.Queryable<HH.Project.Dtos.世达.CUS_Customer, HH.Project.Dtos.OR_Person>((c, p) => c.SalesRepresentativer == p.Id && idDealerList.Contains(c.Id.ToString()))
                                    .Select((c, p) => p.Name).ToList();
                LogHelper.WriteLog("55", "OP");
                // Contacts and progress-chart rows are read from history tables keyed by the
                // history row Id, so they show the snapshot and not current data.
                var contacts = AllCore.sqlContext.Queryable<HH.Project.Dtos.世达.PR_ProjectContactsHistory>().Where(w => w.IdProjectHistory == data.Id)
                .Select(s => new ContactsModel
                {
                    id = s.Id,
                    idContacts = s.IdContacts,
                    idContactsFunction = s.IdContactsFunction
                }).ToList();
                LogHelper.WriteLog("66", "OP");

                var progresschart = AllCore.sqlContext.Queryable<HH.Project.Dtos.世达.PR_ProjectProgressChartHistory>().Where(w => w.IdProjectHistory == data.Id)
                .Select(s => new ProgressChartModel
                {
                    id = s.Id,
                    date = s.Date,
                    idPerson = s.IdPerson,
                    task = s.Task,
                    finishNumber = s.FinishNumber,
                    memo = s.Memo
                }).ToList();
                LogHelper.WriteLog("77", "OP");


                string customerName = AllCore.sqlContext.Queryable<HH.Project.Dtos.世达.CUS_Customer>().First(f => f.Id == data.IdTerminalCustomer)?.CompanyName ?? "";

                // Visits are filtered by the request's project and stage, not by the history Id,
                // and every visit gets the same terminal customer name.
                var visitList = AllCore.sqlContext.Queryable<HH.Project.Dtos.世达.DV_DayVisitRecord>()
                    .Where(w => w.IdProject == model.id && w.IdVisitStage == model.idStage)
                .Select(s => new visitListModel
                {
                    id = s.Id,
                    date = s.VisitTime,
                    personName = s.Creater,
                    customerName = customerName,
                    visitSummary = s.Memo,
                }).ToList();
                LogHelper.WriteLog("88", "OP");

                // Finds the type id whose Name is "项目" and Describe is "客户类型"; when none exists it
                // is 0, and that 0 then filters the stage tasks.
                decimal idProType = AllCore.sqlContext.Queryable<HH.Project.Dtos.BA_SysEnType>().First(w => w.Name == "项目" && w.Describe == "客户类型")?.Id ?? 0;
                //任务
                var taskId = AllCore.sqlContext.Queryable<HH.Project.Dtos.世达.DV_StageTask>().Where(w => w.BuId == data.BuId && w.IdType == idProType && w.IdStage == data.IdStage).Select(s => s.Id).ToList();
                LogHelper.WriteLog("99", "OP");


                var projectTaskList = new List<ProjectTaskModel>();

                // Both task tables are read in full once, so the loop below matches rows in memory
                // instead of querying once per task.
                var stageTaskList = AllCore.sqlContext.Queryable<HH.Project.Dtos.世达.DV_StageTask>().ToList();
                var prjTaskList = AllCore.sqlContext.Queryable<HH.Project.Dtos.世达.PR_ProjectTask>().ToList();
                foreach (var item in taskId)
                {
                    // The finish flag and memo come from the project-task row for this task and
                    // this history Id; when there is no such row they default to false and "".
                    projectTaskList.Add(new ProjectTaskModel
                    {
                        idTask = item,
                        taskName = stageTaskList.FirstOrDefault(w => w.Id == item).Task,
                        isFinish = prjTaskList.FirstOrDefault(w => w.IdTask == item && w.IdProjectHistory == data.Id)?.IsFinish ?? false,
                        memo = prjTaskList.FirstOrDefault(w => w.IdTask == item && w.IdProjectHistory == data.Id)?.Memo ?? ""
                    });
                }

                //附件
                var attadata = AllCore.sqlContext.Queryable<HH.Project.Dtos.BA_Attachment>().First(f => f.CodeBusinessType == "ProjectHistory_atta" && f.SourceId == data.Id.ToString());
                // Starts as an empty model, but ends up as null when no attachment is found, so
                // attaData is sent as null rather than as an empty object.
                var attares = new attaDataModel();
                if (attadata != null)
                {
                    attares = new attaDataModel()
                    {
                        idAtta = attadata.Id,
                        name = attadata.FileName,
                        attaAddress = $"{AllCore.PicAttachmentUrl}?IdAttachment={attadata.Id}"
                    };
                }
                else
                {
                    attares = null;
                }
                LogHelper.WriteLog("100", "OP");
                var dataResult = new Ralrolix.TorsaNex.Dtos.ProjectDto.ProjectDetailsDataModel
                {
                    projectName = data.ProjectName,
                    idTerminalCustomer = data.IdTerminalCustomer,
                    terminalCustomerName = AllCore.sqlContext.Queryable<HH.Project.Dtos.世达.CUS_Customer>().First(f => f.Id == data.IdTerminalCustomer)?.CompanyName ?? "",
                    levelStr = str,
                    salesName = salesName,
                    buId = data.BuId,
                    idProjectLeader = data.IdProjectLeader,
                    idProjectPersonStr = data.IdProjectPersonStr == "" ? new Int32[] { } : Array.ConvertAll<string, Int32>(data.IdProjectPersonStr?.Replace("，", ",")?.Split(',')
                     ?? new string[] { }, Int32.Parse),
                    targetAmount = data.TargetAmount,
                    possibility = data.Possibility,
                    idStage = data.IdStage,
                    idProjectType = data.IdProjectType,
                    projectTypeName = AllCore.sqlContext.Queryable<HH.Project.Dtos.世达.SFA_Industry>().First(f => f.Id == data.IdProjectType)?.IndustryName ?? "",
                    idCooperateType = data.IdCooperateType,
                    cooperateTypename = AllCore.sqlContext.Queryable<HH.Project.Dtos.BA_SysEnType>().First(f => f.Id == data.IdCooperateType)?.Name ?? "",
                    idDealerStr = data.IdDealerStr == "" ? new Int32[] { } : Array.ConvertAll<string, Int32>(data.IdDealerStr?.Replace("，", ",")?.Split(',')
                     ?? new string[] { }, Int32.Parse),
                    channelSales = string.Join(",", channel),
                    keyDemand = data.KeyDemand,
                    keyFactor = data.KeyFactor,
                    successCause = data.SuccessCause,
                    pauseCause = data.PauseCause,
                    failCause = data.FailCause,
                    contactsList = contacts,
                    progressChartList = progresschart,
                    visitList = visitList,
                    projectTaskList = projectTaskList,
                    attaData = attares,
                };
                LogHelper.WriteLog("111", "OP");
                return ResultData.Success(dataResult);
            }
            catch (Exception ex)
            {
                // The exception message is logged together with the project id so the failing
                // request can be traced.
                HH.Project.Utils.Log.LogHelper.WriteLog(ex.Message, "项目历史详情报错 id:" + model.id.ToString());
                // The bare message string is returned instead of a ResultData wrapper, so callers
                // see a different response shape on failure.
                return ex.Message;
            }
        }
    }
}
