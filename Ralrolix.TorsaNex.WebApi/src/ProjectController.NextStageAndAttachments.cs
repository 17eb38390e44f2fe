/*
 * Handles advancing a project to its next stage, a mobile project-permission check, and uploading
 * and deleting a project's cover attachment. Advancing a stage copies the project, its contacts
 * and its progress-chart rows into history tables linked by the new history id. It then moves the
 * project's IdStage to the visit stage one Sn above the caller's value and copies the current
 * "Project_atta" row as a "ProjectHistory_atta" row. The copy points at the same FilePath, so
 * upload and delete remove a physical file only when no history row shares its FileName. Every
 * action uses the shared AllCore.sqlContext and logs any exception message.
 */
using HH.Dingtalk.Core;
using HH.Project.Dtos.世达;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Ralrolix.TorsaNex.Dtos.ProjectDto;
using Newtonsoft.Json;
using SqlSugar;
using Ralrolix.AppBase.Filters;
using HH.Project.Dtos;
using Syncfusion.XlsIO;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// 项目管理
    /// </summary>
    public partial class ProjectController : ControllerBase
    {
        /// <summary>
        /// 项目：进入下一阶段
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("EnterNextStage")]
        public object EnterNextStage(EnterNextStageParamModel model)
        {
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                // The project is read before its stage changes, so the history snapshot records
                // the stage the project is leaving.
                PR_Project pR_Project = db.Queryable<PR_Project>().First(f => f.Id == model.id);

                // 添加项目历史表记录
                PR_ProjectHistory pR_ProjectHistory = new PR_ProjectHistory()
                {
                    IdProject = model.id,
                    IdCreater = pR_Project.IdCreater,
                    Creater = pR_Project.Creater,
                    CreateTime = pR_Project.CreateTime,
                    ProjectName = pR_Project.ProjectName,
                    IdTerminalCustomer = pR_Project.IdTerminalCustomer,
                    IdTerminalLevel = pR_Project.IdTerminalLevel,
                    IdTerminalSales = pR_Project.IdTerminalSales,
                    IdProjectLeader = pR_Project.IdProjectLeader,
                    BuId = pR_Project.BuId,
                    IdProjectPersonStr = pR_Project.IdProjectPersonStr,
                    TargetAmount = pR_Project.TargetAmount,
                    Possibility = pR_Project.Possibility,
                    IdStage = pR_Project.IdStage,
                    IdProjectType = pR_Project.IdProjectType,
                    IdCooperateType = pR_Project.IdCooperateType,
                    IdDealerStr = pR_Project.IdDealerStr,
                    KeyDemand = pR_Project.KeyDemand,
                    IdProductTypeStr = pR_Project.IdProductTypeStr,
                    KeyFactor = pR_Project.KeyFactor,
                    SuccessCause = pR_Project.SuccessCause,
                    PauseCause = pR_Project.PauseCause,
                    FailCause = pR_Project.FailCause,
                };
                // ExecuteReturnIdentity yields the new history row's id, which every copied
                // contact, chart and attachment row stores as its link back to this snapshot.
                var addHistoryInt = db.Insertable<PR_ProjectHistory>(pR_ProjectHistory).ExecuteReturnIdentity();

                // When no history id comes back, no child rows are copied and the stage is not
                // advanced, yet the method still reports success.
                if (addHistoryInt > 0)
                {
                    // 添加项目历史联系人表
                    var contactsList = db.Queryable<PR_ProjectContacts>().Where(w => w.IdProject == model.id).ToList();
                    // Only IdContacts and IdContactsFunction are carried over; the history row
                    // takes the new history id in place of the project id.
                    var contactsHisList = new List<PR_ProjectContactsHistory>();
                    foreach (var contacts in contactsList)
                    {
                        contactsHisList.Add(new PR_ProjectContactsHistory()
                        {
                            IdProjectHistory = addHistoryInt,
                            IdContacts = contacts.IdContacts,
                            IdContactsFunction = contacts.IdContactsFunction,
                        });
                    }
                    var addContactsHisInt = db.Insertable<PR_ProjectContactsHistory>(contactsHisList).ExecuteCommand();

                    // 添加项目历史进展图表
                    var progressChartList = db.Queryable<PR_ProjectProgressChart>().Where(w => w.IdProject == model.id).ToList();
                    var progressChartHisList = new List<PR_ProjectProgressChartHistory>();
                    // Each chart row keeps its original creator and CreateTime, so the history
                    // shows when the progress was first recorded, not when the snapshot was taken.
                    foreach (var chart in progressChartList)
                    {
                        progressChartHisList.Add(new PR_ProjectProgressChartHistory()
                        {
                            IdCreater = chart.IdCreater,
                            Creater = chart.Creater,
                            CreateTime = chart.CreateTime,
                            IdProjectHistory = addHistoryInt,
                            Date = chart.Date,
                            IdPerson = chart.IdPerson,
                            Task = chart.Task,
                            FinishNumber = chart.FinishNumber,
                            Memo = chart.Memo,
                        });
                    }
                    var addProgressChartInt = db.Insertable<PR_ProjectProgressChartHistory>(progressChartHisList).ExecuteCommand();

                    // 查询当前项目下一阶段
                    decimal idProType = db.Queryable<BA_SysEnType>().First(w => w.Name == "项目" && w.Describe == "客户类型")?.Id ?? 0;
                    // The next stage comes from the caller's sn, not from the project's stored
                    // stage: sn 2 looks for the visit stage with Sn 3.
                    decimal sn = model.sn + 1;

                    var visitStage = db.Queryable<DV_VisitStage>().First(w => w.IdType == idProType && w.Sn == sn);
                    // When no stage has that Sn, for example past the last stage, the project
                    // keeps its stage but the history snapshot has already been written.
                    if (visitStage != null)
                    {
                        // The project is read again and written back whole with only IdStage
                        // changed.
                        var updateProject = db.Queryable<PR_Project>().First(f => f.Id == model.id);
                        updateProject.IdStage = visitStage.Id;
                        var updateProjectInt = db.Updateable<PR_Project>(updateProject).ExecuteCommand();
                        // A failed stage update is only logged; the caller still gets the success
                        // result.
                        if (updateProjectInt == 0)
                        {
                            LogHelper.WriteLog($"项目{model.id}，阶段更新失败", "进入下一阶段");
                        }
                    }
                    // 添加项目历史封面表记录
                    var atta = db.Queryable<BA_Attachment>().First(f => f.CodeBusinessType == "Project_atta" && f.SourceId == model.id.ToString());
                    // Only the first matching cover row is copied. The new row reuses the
                    // FilePath, so both rows refer to one physical file.
                    if (atta != null)
                    {
                        BA_Attachment ba_Attachment = new BA_Attachment()
                        {
                            CodeBusinessType = "ProjectHistory_atta",
                            SourceId = addHistoryInt.ToString(),
                            FileName = atta.FileName,
                            FileSize = atta.FileSize,
                            FileSource = atta.FileSource,
                            FileType = atta.FileType,
                            FileHash = atta.FileHash,
                            FilePath = atta.FilePath
                        };
                        db.Insertable<BA_Attachment>(ba_Attachment).ExecuteCommand();
                    }
                }
                return ResultData.Success("操作成功");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "进入下一阶段");
                // The catch returns the bare exception message rather than a ResultData.Fail
                // wrapper.
                return ex.Message;
            }
        }

        /// <summary>
        /// 是否有移动端项目权限
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("IsCanOperateProject")]
        public object IsCanOperateProject()
        {
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                decimal idPerson = GetIdPerson();
                List<string> nameList = new List<string>() { "张三", "李四", "王五" };
                // Every person whose Name equals one of the three fixed names is allowed, so two
                // people with the same name both pass.
                var personIdList = db.Queryable<OR_Person>().Where(w => nameList.Contains(w.Name)).Select(s => s.Id).ToList();
                var isCan = false;
                // A caller whose id is not among those resolved ids gets isCan false, still inside
                // a success result.
                if (personIdList.Contains(idPerson))
                {
                    isCan = true;
                }

                var model = new IsCanOperateProjectDataModel()
                {
                    isCan = isCan,
                };

                return ResultData.Success(model);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "是否有移动端项目权限");
                return ResultData.Fail(ex.Message);
            }
        }

        /// <summary>
        /// 项目档案上传附件
        /// </summary>
        /// <param name="param"></param>
        /// <param name="picFile"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("ProjectUploadAtta")]
        public object ProjectUploadAtta([FromForm] ProjectUploadAttaParamModel param, IFormFile picFile)
        {
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                // The missing-file check comes before any query or delete, so a request without a
                // file changes nothing.
                if (picFile == null)
                {
                    return ResultData.Fail("没有识别到附件!");
                }
                var projectOld = db.Queryable<PR_Project>().First(f => f.Id == param.idProject);
                // 先查询是否已存在，如果已存在则删除原图片
                var atta = db.Queryable<BA_Attachment>().First(f => f.CodeBusinessType == "Project_atta" && f.SourceId == param.idProject.ToString());
                // The existing cover row is removed before the new one is saved, which leaves one
                // "Project_atta" row per project after a single upload.
                if (atta != null)
                {
                    db.Deleteable<BA_Attachment>().Where(w => w.Id == atta.Id).ExecuteCommand();

                    // A history row with the same FileName means a stage snapshot still uses this
                    // file, so only the database row is deleted and the file stays on disk.
                    var isMulAtta = db.Queryable<BA_Attachment>().First(f => f.CodeBusinessType == "ProjectHistory_atta" && f.FileName == atta.FileName);
                    if (isMulAtta == null)
                    {
                        string filePathOld = AppDomain.CurrentDomain.BaseDirectory + atta.FilePath;
                        System.IO.File.Delete(filePathOld);
                    }
                }
                //上传文件名（去除客户端路径部分）
                string uploadName = Path.GetFileName(picFile.FileName.Replace('\\', '/'));
                //获取图片后缀
                string extension = Path.GetExtension(uploadName);
                //获取文件大小，以字节为单位
                long length = picFile.Length;
                //文件名
                var fileName = uploadName.Split('.')[0] + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + extension;
                //前台访问路径
                var pathS = "/UploadFiles/Project/" + DateTime.Now.ToString("yyyy-MM-dd");
                // 服务器存放图片的物理路径
                var path = AppDomain.CurrentDomain.BaseDirectory + pathS;
                //文件目录不存在则创建目录
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                var filePath = path + "/" + fileName;
                // FileMode.Create overwrites any existing file, which matters when two uploads
                // with the same base name arrive in the same second.
                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                {
                    picFile.CopyTo(fs);
                }
                var filePathFront = pathS + "/" + fileName;
                //把附件插入到数据库
                BA_Attachment ba_Attachment = new BA_Attachment()
                {
                    CodeBusinessType = "Project_atta",
                    SourceId = param.idProject == 0 ? "" : param.idProject.ToString(),
                    FileName = fileName,
                    FileSize = Convert.ToDecimal(length),
                    FileSource = null,
                    FileType = extension.TrimStart('.'),
                    FileHash = Guid.NewGuid(),
                    FilePath = filePathFront
                };
                // The identity of the new row is returned so the client can later delete this
                // attachment by idAtta.
                decimal idAtta = db.Insertable<BA_Attachment>(ba_Attachment).ExecuteReturnIdentity();
                var model = new ProjectUploadAttaDataModel()
                {
                    idAtta = idAtta,
                };
                return ResultData.Success(model);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "项目档案上传附件");
                return ResultData.Fail(ex.Message);
            }
        }

        /// <summary>
        /// 删除项目档案图片
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("DeleteProjectAtta")]
        public object DeleteProjectAtta(DeleteProjectAttaParamModel param)
        {
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                // If no row has this id, atta is null and the FileName access on the next line
                // throws, so the catch returns the exception message.
                var atta = db.Queryable<BA_Attachment>().First(w => w.Id == param.idAtta);
                // This is the same shared-file check as in upload: the file is kept while a
                // history snapshot refers to the same FileName.
                var isMulAtta = db.Queryable<BA_Attachment>().First(f => f.CodeBusinessType == "ProjectHistory_atta" && f.FileName == atta.FileName);
                if (isMulAtta == null)
                {
                    string filePathOld = AppDomain.CurrentDomain.BaseDirectory + atta.FilePath;
                    System.IO.File.Delete(filePathOld);
                }
                // The file is deleted before the row, so a failed row delete can leave a row whose
                // file is already gone.
                var delInt = db.Deleteable<BA_Attachment>().Where(w => w.Id == atta.Id).ExecuteCommand();

                // The delete counts as failed only when no row was affected.
                if (delInt < 1)
                {
                    return ResultData.Fail("删除失败");
                }
                return ResultData.Success("删除成功");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "客户档案删除图片");
                return ex.Message;
            }
        }
    }
}
