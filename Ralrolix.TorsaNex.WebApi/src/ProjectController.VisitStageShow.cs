/*
 * Builds the progress view of visit stages for one project. It loads every visit stage of one
 * enum-defined type, finds the sequence number of the project's current stage, and flags each
 * stage by comparing sequence numbers. It returns the current number and the flagged list in a
 * success result. Any exception is logged and its message is returned instead.
 */
using HH.Dingtalk.Core;
using HH.Project.Dtos.世达;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos.ProjectDto;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrolix.TorsaNex.WebApi
{
    public partial class ProjectController : ControllerBase
    {
        #region 拜访阶段展示
        [HttpPost]
        [Route("VisitStageShow")]
        public object VisitStageShow(VisitStageShowParamModel model)
        {
            try
            {
                // If no enum row matches, the id falls back to 0, and the stage query then filters
                // on IdType 0.
                decimal idProType = AllCore.sqlContext.Queryable<HH.Project.Dtos.BA_SysEnType>().First(w => w.Name == "项目" && w.Describe == "客户类型")?.Id ?? 0;

                // No ordering is applied, so the list keeps whatever order the database returns.
                List<VisitStageModel> visitStageList = AllCore.sqlContext.Queryable<DV_VisitStage>().Where(w => w.IdType == idProType).Select(s => new VisitStageModel
                {
                    idStage = s.Id,
                    sn = s.Sn,
                    stageName = s.Name,
                    stageDescribe = s.Definition,
                }).ToList();

                decimal idProStage = AllCore.sqlContext.Queryable<PR_Project>().First(f => f.Id == model.idProject).IdStage;

                // This is the current stage's sequence number, the threshold for the flags below.
                decimal sn = AllCore.sqlContext.Queryable<DV_VisitStage>().First(f => f.Id == idProStage).Sn;

                List<VisitStageModel> visitStageModelList = new List<VisitStageModel>();
                decimal snNow = 0;
                foreach (var item in visitStageList)
                {
                    // Stages up to and including the current one get isNowStage true. For example,
                    // with stages numbered 1 to 4 and the project at 2, stages 1 and 2 are flagged
                    // true and stages 3 and 4 false.
                    if (item.sn <= sn)
                    {
                        visitStageModelList.Add(new VisitStageModel
                        {
                            idStage = item.idStage,
                            sn = item.sn,
                            stageName = item.stageName,
                            stageDescribe = item.stageDescribe,
                            isNowStage = true,
                        });

                        // snNow stays 0 when the current stage's number is not among the loaded
                        // stages.
                        if (item.sn == sn)
                        {
                            snNow = item.sn;
                        }

                    }
                    else
                    {
                        visitStageModelList.Add(new VisitStageModel
                        {
                            idStage = item.idStage,
                            sn = item.sn,
                            stageName = item.stageName,
                            stageDescribe = item.stageDescribe,
                            isNowStage = false,
                        });
                    }                                       
                }


                VisitStageShowDataModel visitStageShowDataModel = new VisitStageShowDataModel
                {
                    sn = snNow,
                    visitStageList = visitStageModelList
                };

                return ResultData.Success(visitStageShowDataModel);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "拜访阶段进度展示");
                // On failure the caller gets a bare message string rather than the ResultData
                // wrapper.
                return ex.Message;
            }
        }
        #endregion
    }
}
