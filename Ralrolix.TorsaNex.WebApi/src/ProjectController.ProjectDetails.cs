/*
 * Builds a detail view of one project for the ProjectDetails POST endpoint, using a series of
 * separate SqlSugar queries keyed on the project row. The project is loaded first, and its fields
 * then drive lookups for terminal level names, sales people, contacts, progress chart, visits,
 * stage tasks and the attachment. The results are assembled into a ProjectDetailsDataModel and
 * returned through ResultData.Success. Any exception in the chain is logged with the requested id,
 * and its message is returned instead.
 */
using HH.Project;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HH.Dingtalk.Core;
using Ralrolix.TorsaNex.Dtos.ProjectDto;
using HH.Project.Dtos;

using Microsoft.AspNetCore.Http;
using Ralrolix.AppBase.Dtos.ResDtos;
using Newtonsoft.Json;
using HH.Project.Dtos.世达;
using Microsoft.AspNetCore.Authorization;
using HH.Project.Utils.Log;
using HH.Project.Utils;
using SqlSugar;

namespace Ralrolix.TorsaNex.WebApi
{
	public partial class ProjectController : ControllerBase
	{
		#region 项目Api
		/// <summary>
		/// 获取项目详情
		/// </summary>
		/// <param name="model"></param>
		/// <returns></returns>
		[HttpPost]
		[Route("ProjectDetails")]
		public object ProjectDetails(ProjectDetailsParamModel model)
		{
			try
			{
				var data = AllCore.sqlContext.Queryable<PR_Project>().First(f => f.Id == model.id);
				// Each "OP" log entry with an increasing code marks in the log that the preceding
				// query completed.
				LogHelper.WriteLog("11", "OP");
				// Full-width commas are turned into ASCII commas first, so "3，5,7" splits into
				// "3","5","7".
				var idlist = data.IdTerminalLevel?.Replace("，", ",")?.Split(',');
				var list = AllCore.sqlContext.Queryable<BA_SysEnType>().Where(w => idlist.Contains(w.Id.ToString())).Select(s => s.Name).ToList();
				// The matching type names are joined with "、", for example "A、B".
				string levelstr = string.Join("、", list);
				LogHelper.WriteLog("22", "OP");
				// Yields the terminal customer's sales representative id, or 0 when there is no
				// customer or no representative.
				var sales = AllCore.sqlContext.Queryable<CUS_Customer>().First(f => f.Id == data.IdTerminalCustomer)?.SalesRepresentativer ?? 0;
				LogHelper.WriteLog("33", "OP");
				var salesname = AllCore.sqlContext.Queryable<OR_Person>().First(f => f.Id == sales)?.Name ?? "";
				LogHelper.WriteLog("44", "OP");
				// An empty dealer string becomes null rather than an array holding one empty
				// entry.
				var idDealerList = "" == data.IdDealerStr ? null : data.IdDealerStr?.Replace("，", ",")?.Split(',');
				// Joins each dealer customer to the person who is its sales representative, so the
				// result holds representative names, not dealer names.
				var dealername = AllCore.sqlContext.Queryable<CUS_Customer, OR_Person>((c, p) => c.SalesRepresentativer == p.Id).Where((c, p) => idDealerList.Contains(c.Id.ToString())).Select((c, p) => p.Name).ToList();
				LogHelper.WriteLog("55", "OP");
				// The join requires both a matching contact and a matching function type, so
				// project contacts lacking either are left out.
				var contactsList = AllCore.sqlContext.Queryable<PR_ProjectContacts, CUS_Contacts, BA_SysEnType>((a, b, c) => a.IdContacts == b.Id && a.IdContactsFunction == c.Id).Where((a, b, c) => a.IdProject == model.id).Select((a, b, c) => new ContactsModel { id = a.Id, idContacts = a.IdContacts, contactsname = b.Name, contactphone = b.MobilePhone, idContactsFunction = a.IdContactsFunction, contactsFunctionname = c.Name }).ToList();
				LogHelper.WriteLog("66", "OP");
				var progressChartList = AllCore.sqlContext.Queryable<PR_ProjectProgressChart>().Where(w => w.IdProject == model.id).Select(s => new ProgressChartModel { id = s.Id, date = s.Date, idPerson = s.IdPerson, task = s.Task, finishNumber = s.FinishNumber, memo = s.Memo }).ToList();
				LogHelper.WriteLog("77", "OP");
				var customerName = AllCore.sqlContext.Queryable<CUS_Customer>().First(f => f.Id == data.IdTerminalCustomer)?.CompanyName ?? "";
				// Only visits recorded at the project's current stage are listed, and each row
				// repeats the same terminal customer name.
				var visitList = AllCore.sqlContext.Queryable<DV_DayVisitRecord>().Where(w => w.IdProject == model.id && w.IdVisitStage == data.IdStage).Select(s => new visitListModel { id = s.Id, date = s.VisitTime, personName = s.Creater, customerName = customerName, visitSummary = s.Memo }).ToList();
				// Looks up the type id by its name and description, falling back to 0 when no such
				// row exists.
				var idProType = AllCore.sqlContext.Queryable<BA_SysEnType>().First(w => w.Name == "项目" && w.Describe == "客户类型")?.Id ?? 0;
				// Collects the task ids defined for the project's business unit, the project
				// customer type and its current stage.
				List<decimal> taskIDs = AllCore.sqlContext.Queryable<DV_StageTask>().Where(w => w.BuId == data.BuId && w.IdType == idProType && w.IdStage == data.IdStage).Select(s => s.Id).ToList();
				var projectTaskList = new List<ProjectTaskModel>();
				// All stage tasks and all project task rows are loaded into memory once, and the
				// loop below searches these lists.
				var listTask = AllCore.sqlContext.Queryable<DV_StageTask>().ToList();
				var listProjectTask = AllCore.sqlContext.Queryable<PR_ProjectTask>().ToList();
				foreach (var item in taskIDs)
				{
					// A task without a PR_ProjectTask row for this project is reported as
					// unfinished with an empty memo.
					projectTaskList.Add(new ProjectTaskModel
					{
						idTask = item,
						taskName = listTask.FirstOrDefault(f => f.Id == item).Task,
						isFinish = listProjectTask.FirstOrDefault(f => f.IdTask == item && f.IdProject == data.Id)?.IsFinish ?? false,
						memo = listProjectTask.FirstOrDefault(f => f.IdTask == item && f.IdProject == data.Id)?.Memo ?? ""
					});
				}

				// Attachments are matched by business type and by the project id written as a
				// string in SourceId.
				var atta = AllCore.sqlContext.Queryable<BA_Attachment>().First(f => f.CodeBusinessType == "Project_atta" && f.SourceId == data.Id.ToString());
				attaDataModel attaData = new attaDataModel();
				if (atta != null)
				{
					// The download address is PicAttachmentUrl with the attachment id appended as
					// the IdAttachment query parameter.
					attaData = new attaDataModel
					{
						idAtta = atta.Id,
						name = atta.FileName,
						attaAddress = AllCore.PicAttachmentUrl + "?IdAttachment=" + atta.Id.ToString()
					};
				}
				else
				{
					// With no attachment, attaData is sent as null rather than as an empty object.
					attaData = null;
				}

				// customerCity uses a left join, so a customer without a matching area row yields
				// a null city. Person and dealer id strings are parsed into int arrays. A blank
				// person string gives an empty array.
				var newdata = new ProjectDetailsDataModel
				{
					projectName = data.ProjectName,
					idTerminalCustomer = data.IdTerminalCustomer,
					terminalCustomerName = AllCore.sqlContext.Queryable<CUS_Customer>().First(f => f.Id == data.IdTerminalCustomer)?.CompanyName ?? "",
					customerCity = AllCore.sqlContext.Queryable<CUS_Customer, BA_SysArea>((x, y) => new object[] {
						JoinType.Left, x.City == y.Id
					}).Where((x, y) => x.Id == data.IdTerminalCustomer)
					.Select((x, y) => y.Name).First(),
					levelStr = levelstr,
					salesName = salesname,
					buId = data.BuId,
					buname = AllCore.sqlContext.Queryable<AC_SysRoles>().First(f => f.Id == data.BuId).Name,
					idProjectLeader = data.IdProjectLeader,
					idProjectPersonStr = !string.IsNullOrWhiteSpace(data.IdProjectPersonStr) ? Array.ConvertAll<string, int>(data.IdProjectPersonStr?.Replace("，", ",").Split(','), int.Parse) : new int[] { },
					targetAmount = data.TargetAmount,
					possibility = data.Possibility,
					idStage = data.IdStage,
					Stagename = AllCore.sqlContext.Queryable<DV_VisitStage>().First(f => f.Id == data.IdStage).Name,
					idProjectType = data.IdProjectType,
					projectTypeName = AllCore.sqlContext.Queryable<SFA_Industry>().First(f => f.Id == data.IdProjectType)?.IndustryName ?? "",
					idCooperateType = data.IdCooperateType,
					cooperateTypename = AllCore.sqlContext.Queryable<BA_SysEnType>().First(f => f.Id == data.IdCooperateType)?.Name ?? "",
					idDealerStr = null != idDealerList ? Array.ConvertAll<string, int>(idDealerList, int.Parse) : null,
					channelSales = string.Join(",", dealername),
					keyDemand = data.KeyDemand,
					keyFactor = data.KeyFactor,
					successCause = data.SuccessCause,
					pauseCause = data.PauseCause,
					failCause = data.FailCause,
					contactsList = contactsList,
					progressChartList = progressChartList,
					visitList = visitList,
					projectTaskList = projectTaskList,
					attaData = attaData
				};
				LogHelper.WriteLog("88", "OP");
				return ResultData.Success(newdata);
			}
			catch (Exception ex)
			{
				// The log entry carries the requested project id, so a failing request can be
				// traced.
				HH.Project.Utils.Log.LogHelper.WriteLog(ex.Message, "项目详情报错 id:" + model.id.ToString());
				// On failure the response body is the bare exception message, not a ResultData
				// wrapper.
				return ex.Message;
			}
		}
		#endregion
	}
}
