/*
 * Saves an edit to a project record and then rebuilds the rows that hang off it, all within one
 * POST action that uses a single shared SqlSugar context. The main project row is updated first.
 * Only when that update touches a row are the related tables rewritten: people, contacts,
 * progress-chart entries and the current stage's tasks. The action ends by working out whether the
 * project can move to its next stage. Failures in the child-table writes are logged, not returned,
 * so the client only sees the main update's outcome or an exception message.
 */
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos.ProjectDto;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using HH.Dingtalk.Core;
using HH.Project.Dtos;
using HH.Project.Utils.Log;
using SqlSugar;
using HH.Project.Dtos.世达;

namespace Ralrolix.TorsaNex.WebApi
{
    public partial class ProjectController : ControllerBase
    {
        [HttpPost]
        [Route("UpdateProject")]
        public object UpdateProject(UpdateProjectParamModel model)
        {
            try
            {
                // Every query and write below goes through this one context object, so each later
                // step sees the rows written by earlier steps.
                var db = AllCore.sqlContext;
                // The caller's person id is stored as the modifier here and as the creator of any
                // new progress-chart rows.
                var idPerson = GetIdPerson();
                // A missing person row or project row makes the following property access fail,
                // which ends in the catch block below.
                var personName = db.Queryable<OR_Person>().First(f => f.Id == idPerson).Name;
                // One timestamp is taken so that ModifyTime and the CreateTime of new chart rows
                // carry the same value.
                var now = DateTime.Now;
                var data = db.Queryable<PR_Project>().First(f => f.Id == model.id);
                data.IdModifier = idPerson;
                data.Modifier = personName;
                data.ModifyTime = now;
                data.ProjectName = model.projectName;
                data.IdTerminalCustomer = model.idTerminalCustomer;
                // The terminal level and sales representative come from the chosen customer, not
                // the request; an unknown customer id yields "" and 0.
                data.IdTerminalLevel = db.Queryable<CUS_Customer>().First(f => f.Id == model.idTerminalCustomer)?.TeminalLevel ?? "";
                data.IdTerminalSales = db.Queryable<CUS_Customer>().First(f => f.Id == model.idTerminalCustomer)?.SalesRepresentativer ?? 0;
                data.IdProjectLeader = model.idProjectLeader;
                // A null or empty person list stores "", otherwise the ids are comma-joined, e.g.
                // [3, 7] becomes "3,7"; the same ids are also written as rows to the person table
                // below.
                data.IdProjectPersonStr = model.idProjectPersonStr?.Count() > 0 ? string.Join(",", model.idProjectPersonStr) : "";
                data.BuId = model.buId;
                data.TargetAmount = model.targetAmount;
                data.Possibility = model.possibility;
                data.IdProjectType = model.idProjectType;
                data.IdCooperateType = model.idCooperateType;
                data.IdDealerStr = model.idDealerStr?.Count() > 0 ? string.Join(",", model.idDealerStr) : "";
                data.KeyDemand = model.keyDemand;
                data.KeyFactor = model.keyFactor;
                data.SuccessCause = model.successCause;
                data.PauseCause = model.pauseCause;
                data.FailCause = model.failCause;
                // ExecuteCommand returns the affected row count, and that count decides whether
                // any related table is touched.
                int upRes = db.Updateable<PR_Project>(data).ExecuteCommand();
                if(upRes>0)
                {
                    // The project's person rows are fully replaced: all existing ones are deleted,
                    // then the submitted list is inserted.
                    int del = db.Deleteable<PR_ProjectPerson>().Where(w => w.IdProject == model.id).ExecuteCommand();
                    if (model.idProjectPersonStr?.Count() > 0)
                    {
                        List<PR_ProjectPerson> add = new List<PR_ProjectPerson>();
                        foreach (var item in model.idProjectPersonStr)
                        {
                            add.Add(new PR_ProjectPerson() { IdProject = model.id, IdPerson = item });
                        }
                        int saveRes = db.Insertable<PR_ProjectPerson>(add).ExecuteCommand();
                        if (saveRes == 0)
                        {
                            LogHelper.WriteLog($"{model.projectName}人员保存失败！", "OP");
                        }
                    }
                    // Existing contacts are loaded, then each is re-read by id and deleted one at
                    // a time, before the submitted contacts are inserted fresh.
                    var conList=db.Queryable<PR_ProjectContacts>().Where(w=>w.IdProject==model.id).ToList();
                    if(conList!=null&&conList.Count>0)
                    {
                        foreach(var item in conList)
                        {
                            var del1 = db.Queryable<PR_ProjectContacts>().First(f => f.Id == item.Id);
                            db.Deleteable<PR_ProjectContacts>(del1).ExecuteCommand();
                        }
                    }
                    if (model.contactsList?.Count() > 0)
                    {
                        List<PR_ProjectContacts> add = new List<PR_ProjectContacts>();
                        foreach (var item in model.contactsList)
                        {
                            add.Add(new PR_ProjectContacts() { IdProject = model.id, IdContacts = item.idContacts, IdContactsFunction = item.idContactsFunction });
                        }
                        int saveRes = db.Insertable<PR_ProjectContacts>(add).ExecuteCommand();
                        if (saveRes == 0)
                        {
                            LogHelper.WriteLog($"{model.projectName}项目联系人数据保存失败！", "项目编辑");
                        }
                    }
                    //更新进度
                    LogHelper.WriteLog($"任务进度表：{JsonConvert.SerializeObject(model.ProgressChartList)}","OP");
                    // The stored chart ids are split against the submitted ids. Example: stored
                    // {5,6,7}, submitted ids {5,0,7} gives dolist {5,7}, delList {6}, and the
                    // entry with id 0 is inserted later. ProgressChartList is read without a null
                    // check.
                    var upLsit = db.Queryable<PR_ProjectProgressChart>().Where(w => w.IdProject == model.id).Select(s=>s.Id).ToList();
                    List<decimal> jsonIdList = model.ProgressChartList.Select(s=>s.id).ToList();
                    List<decimal> dolist = upLsit.Where(w=>jsonIdList.Contains(w)).ToList();
                    List<decimal> delList = upLsit.Where(w => !jsonIdList.Contains(w)).ToList();
                    if (dolist.Count()>0)
                    {
                       
                        List<PR_ProjectProgressChart> list = new List<PR_ProjectProgressChart>();
                        foreach (var item in dolist)
                        {
                            // The stored row supplies the id, creator fields and project, so an
                            // edit keeps its original creation data and changes only the editable
                            // fields.
                            var updata = db.Queryable<PR_ProjectProgressChart>().First(f => f.Id == item);
                            // Each id in dolist came from jsonIdList, so the matching submitted
                            // entry exists here.
                            var json = model.ProgressChartList.FirstOrDefault(s => s.id == item);
                            list.Add(new PR_ProjectProgressChart()
                            {
                                Id = updata.Id,
                                IdCreater=updata.IdCreater,
                                Creater=updata.Creater,
                                CreateTime=updata.CreateTime,
                                IdProject=updata.IdProject,
                                Date = json.date,
                                IdPerson=json.idPerson,
                                Task=json.task,
                                FinishNumber=json.finishNumber,
                                Memo=json.memo
                            });

                        }
                        // All kept entries go out in one batch update; a zero count is only
                        // logged.
                        int up = db.Updateable<PR_ProjectProgressChart>(list).ExecuteCommand();

                        if (up == 0)
                        {
                            LogHelper.WriteLog($"{model.projectName}项目进度更新失败！", "OP");
                        }
                    }
                    if (delList.Count > 0)
                    {
                        
                        // Stored entries whose ids were left out of the request are removed one by
                        // one.
                        foreach (var item in delList)
                        {
                            var upda = db.Queryable<PR_ProjectProgressChart>().First(f => f.Id == item);
                            db.Deleteable<PR_ProjectProgressChart>(upda).ExecuteCommand();
                        }
                    }
                    // An id of 0 marks a new entry; it gets the current person and timestamp as
                    // its creator.
                    var addList = model.ProgressChartList.Where(w => w.id == 0).ToList();
                    if (addList.Count() > 0)
                    {
                        List<PR_ProjectProgressChart> add = new List<PR_ProjectProgressChart>();
                        foreach (var item in addList)
                        {
                            add.Add(new PR_ProjectProgressChart() { 
                                IdCreater = idPerson, 
                                Creater = personName, 
                                CreateTime = now, 
                                IdProject = model.id, 
                                Date = item.date,
                                IdPerson=item.idPerson, 
                                Task=item.task, 
                                FinishNumber=item.finishNumber, 
                                Memo=item.memo 
                            });
                        }
                        int upres = db.Insertable<PR_ProjectProgressChart>(add).ExecuteCommand();
                        if (upres == 0)
                        {
                            LogHelper.WriteLog($"{model.projectName}项目进度表新增数据保存失败！", "OP");
                        }
                    }

                    #region 更新项目阶段任务
                    // Only tasks for the project's stored current stage are replaced; the stage
                    // comes from the saved row, not the request, so tasks of other stages stay as
                    // they are.
                    var delidlist= db.Queryable<PR_ProjectTask>().Where(w => w.IdProject == model.id&&w.IdStage==data.IdStage).Select(s=>s.Id).ToList();
                    foreach(var item in delidlist)
                    {
                        var delist= db.Queryable<PR_ProjectTask>().First(f => f.Id == item);
                        db.Deleteable<PR_ProjectTask>(delist).ExecuteCommand();
                    }
                    List<PR_ProjectTask> task= new List<PR_ProjectTask>();
                    // projectTaskList is read without a null check, and each entry is tied to the
                    // same current stage.
                    foreach(var item in model.projectTaskList)
                    {
                        task.Add(new PR_ProjectTask() { 
                            IdProject=model.id,
                            IdStage=data.IdStage,
                            IdTask=item.idTask,
                            IsFinish=item.isFinish,
                            Memo=item.memo
                        });
                    }
                    var taskres= db.Insertable<PR_ProjectTask>(task).ExecuteCommand();
                    if(taskres==0)
                    {
                        LogHelper.WriteLog($"{model.projectName}：项目阶段：{data.IdStage.ToString()}，任务更新保存失败！", "OP");
                    }
                    #endregion

                    #region 动态
                    bool nextStage = true;
                    // A missing type row leaves the id at 0, so the next-stage lookup below
                    // filters on type 0.
                    decimal idProType = db.Queryable<BA_SysEnType>().First(w => w.Name == "项目" && w.Describe == "客户类型")?.Id ?? 0;
                    // The next stage is the one whose Sn is one higher under that type, e.g.
                    // current Sn 2 looks for Sn 3; an unknown stage gives Sn 0 and so looks for Sn
                    // 1.
                    var num= db.Queryable<DV_VisitStage>().First(f => f.Id == data.IdStage)?.Sn ?? 0;
                    var nextStageObj = db.Queryable<DV_VisitStage>().First(w => w.IdType == idProType && w.Sn == (num+1));
                    foreach (var item in model.projectTaskList)
                    {
                        // The flag turns false if any task is unfinished or no next stage exists;
                        // with an empty task list the loop never runs and the flag stays true.
                        if (item.isFinish == false || nextStageObj == null)
                        {
                            nextStage = false;
                        }
                    }
                    #endregion

                    // The boolean goes back to the client, telling it whether the project may
                    // advance to the next stage.
                    return ResultData.Success(nextStage);
                }
                // Reached only when the main project update affected no rows; none of the related
                // tables are touched in that case.
                return ResultData.Fail("提交失败！");
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "项目编辑");
                // The raw exception message is returned as the response body instead of a
                // ResultData wrapper.
                return e.Message;
            }
        }
    }
}
