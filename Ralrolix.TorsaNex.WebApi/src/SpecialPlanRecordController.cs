/*
 * Records non-visit plan activity in WP_SpecialPlanRecord and keeps the files uploaded for it.
 * Each file is saved under a per-day folder /UploadFiles/NoDayVisit/yyyy-MM-dd below the
 * application base directory, gets a BA_Attachment row holding its relative path, and is tied to a
 * record by a REF_Specialplanrecord_Img row whose Type marks its role (1 ordinary, 2 sign-in, 3
 * sign-out, 4 for plan type 226). A client can upload files first through SpecialPlanUploadImg and
 * pass the returned attachment ids to AddSpecialPlan. Sign-in sets VisitState 2, sign-out sets 3,
 * and adding or submitting a non-visit record sets 4. The caller is resolved by matching
 * User.Identity.Name to OR_Person.PsnNum, and the manager is notified through DingTalk.
 */
using DingTalk.Api.Response;
using HH.Project.Data;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.CSharp;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HH.Dingtalk.Core;
using Syncfusion.XlsIO;
using Newtonsoft.Json;
using HH.Dingtalk.Core.AccessToken;


namespace  Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// 非拜访记录
    /// </summary>
    [Route("api/SpecialPlanRecord")]
    [ApiController]
    [HHAuthIdentity]
    public class SpecialPlanRecordController : ControllerBase
    {
        /// <summary>
        /// 新增/修改 ---非拜访附件上传
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("SpecialPlanUploadImg")]
        public object SpecialPlanUploadImg()
        { 
            // Any exception ends the request with the bare exception message as the response body,
            // not a ResultData failure.
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                // The null-conditional makes a missing Files collection compare as false, so it
                // takes the failure branch like an empty upload.
                if (Request.Form.Files?.Count > 0)
                {
                    // Only the first posted file is stored; any further files in the same form are
                    // ignored.
                    var file = Request.Form.Files[0];
                    //文件的新ID
                    var newId = Guid.NewGuid().ToString();
                    //文件扩展名
                    string newFileType = Path.GetExtension(file.FileName);
                    //文件大小，单位 Byte
                    var attachmentsize = file.Length;
                    // The stored name is a fresh GUID plus the original extension, so two uploads
                    // of "a.jpg" never collide, and the client's file name is not kept.
                    string newFileName = newId + newFileType;
                    HH.Project.Utils.Log.LogHelper.WriteLog(newFileName, "OP");
                    // Files are grouped by the current local date in yyyy-MM-dd form. The same
                    // folder scheme is used by the sign-in, sign-out and submit endpoints.
                    var relativePath = "/UploadFiles/NoDayVisit/" + DateTime.Now.ToString("yyyy-MM-dd");
                    var basePath = $"{AppDomain.CurrentDomain.BaseDirectory}" + relativePath;
                    // CreateDirectory is only reached when the day's folder is missing; the first
                    // upload of each day creates it.
                    if (!Directory.Exists(basePath))
                    {
                        Directory.CreateDirectory(basePath);
                    }
                    string saveFilePath = $"{basePath}" + "/" + newFileName;
                    // The `using var` declaration keeps the stream open until the method returns,
                    // so the file handle is still held during the database insert below.
                    using var fileStream = new FileStream(saveFilePath, FileMode.Create);
                    file.CopyTo(fileStream);

                    // Only the path relative to the base directory is stored, for example
                    // "/UploadFiles/NoDayVisit/<day>/<guid>.png". BatchListDownload prefixes the
                    // base directory again to read it.
                    var filepath = relativePath + "/" + newFileName; //相对地址
                    //附件信息
                    BA_Attachment addAttInfo = new BA_Attachment()
                    {
                        CodeBusinessType = "NoDayVisit_atta",
                        SourceId = "",
                        FileName = newFileName,
                        FileSize = Convert.ToDecimal(attachmentsize),
                        FileSource = null,
                        FileType = newFileType.TrimStart('.'),
                        FileHash = Guid.NewGuid(),
                        FilePath = filepath
                    };
                    //保存附件信息
                    int idAttachment = db.Insertable(addAttInfo).ExecuteReturnIdentity();
                    // The new attachment identity is returned. SourceId was left empty because no
                    // plan record exists yet; AddSpecialPlan links the file later through
                    // REF_Specialplanrecord_Img using this id.
                    return ResultData.Success(idAttachment);
                }
                else
                {
                    return ResultData.Fail("没有识别到附件!");
                }
            }
            catch (Exception ex)
            {
                HH.Project.Utils.Log.LogHelper.WriteLog(ex.Message, "添加非拜访!");
                return ex.Message;
            }
        }

        /// <summary>
        /// Form-bound input for AddSpecialPlan. Which fields are read depends on IdPlanType: 226
        /// reads the terminal, supplier, amount, intention time and memo fields, other non-visit
        /// types read title, memo, address and coordinates, and types 102 to 104 read none of them.
        /// </summary>
        public class AddSpecialPlanReq
        {
            public decimal IdPlanType { get; set; } //计划类型
            //非拜访具体数据
            public string address { get; set; }//地点描述
            public string longitude { get; set; }//地理坐标经度
            public string latitude { get; set; } //地理坐标纬度
            public string plantitle { get; set; }//非拜访标题
            public string Memo { get; set; }//备
            public decimal? TerminalSelect { get; set; }//申请的终端
            public decimal? SupplierSelect { get; set; }//申请的供应商
            public decimal? IntendedAmount { get; set; }//计划发生金额
            public string IntentionTime { get; set; }//意向花费时间
            /// <summary>
            /// Comma-separated attachment ids returned by SpecialPlanUploadImg, for example
            /// "12,15"; empty entries such as in "12,,15" are skipped.
            /// </summary>
            public string filesidlist { get; set; } //文件附件的id
        }
        /// <summary>
        /// 新增非拜访访问
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("AddSpecialPlan")]
        public object AddSpecialPlan([FromForm]AddSpecialPlanReq param)
        {
            try
            {
                // The whole request is serialized to the log before any database work, so the raw
                // input is recorded even when a later step throws.
                LogHelper.WriteLog(JsonConvert.SerializeObject(param),"rizhiadd");
                SqlSugarScope db = AllCore.sqlContext;
                // Plan types 102, 103 and 104 only insert a bare record with VisitState 1. No
                // attachments are linked and no manager is notified for them.
                if (param.IdPlanType == 102 || param.IdPlanType == 103 || param.IdPlanType == 104)
                {
                    //计划完成时间
                    string planDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                    WP_SpecialPlanRecord insertParam = new WP_SpecialPlanRecord()
                    {
                        IdPerson = db.Queryable<OR_Person>().Where(x => x.PsnNum == User.Identity.Name).First()?.Id ?? 0,
                        IdPlanType = param.IdPlanType, // 前端对应一个选值
                        VisitState = 1,
                        PlanDate = planDate
                    };
                    long id = db.Insertable(insertParam).ExecuteReturnBigIdentity();//主计划对象
                }
                else//非拜访
                {
                    // Holds the identity of the inserted record so the attachment links, the
                    // message URL and the later update can refer to it.
                    long specialid = 0;
                    //计划完成时间
                    string planDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                    WP_SpecialPlanRecord insertParam = new WP_SpecialPlanRecord()
                    {
                        IdPerson = db.Queryable<OR_Person>().Where(x => x.PsnNum == User.Identity.Name).First()?.Id ?? 0,
                        IdPlanType = param.IdPlanType, // 前端对应一个选值
                        PlanDate = planDate,
                        VisitState = 4
                    };

                    // Type 226 fills the terminal, supplier, amount and intention time columns.
                    // Every other type fills the title, address and coordinate columns. Both
                    // branches store Memo and insert the record immediately.
                    if (param.IdPlanType == 226)
                    {
                        insertParam.TerminalSelect = param.TerminalSelect;
                        insertParam.SupplierSelect = param.SupplierSelect;
                        insertParam.IntendedAmount = param.IntendedAmount;
                        insertParam.IntentionTime = param.IntentionTime;
                        insertParam.Memo = param.Memo;
                        specialid = db.Insertable(insertParam).ExecuteReturnBigIdentity();//主计划对象
                    }
                    else
                    {
                        //具体数据
                        insertParam.plantitle = param.plantitle;
                        insertParam.Memo = param.Memo;
                        insertParam.address = param.address;
                        insertParam.latitude = param.latitude;
                        insertParam.longitude = param.longitude;
                        specialid = db.Insertable(insertParam).ExecuteReturnBigIdentity();//主计划对象
                    }

                    // A null filesidlist skips linking. A non-numeric entry makes
                    // Convert.ToDecimal throw after the record is already inserted, and the catch
                    // then returns the message.
                    if(param.filesidlist != null)
                    {
                        List<REF_Specialplanrecord_Img> list = new List<REF_Specialplanrecord_Img>();
                        List<string> ImgIdlist = param.filesidlist.Split(",").ToList();
                        foreach (var x in ImgIdlist)
                        {
                            if (string.IsNullOrEmpty(x)) continue;
                            REF_Specialplanrecord_Img imgRef = new REF_Specialplanrecord_Img()
                            {
                                ImageId = Convert.ToDecimal(x), //附件ID
                                SpecialplanrecordId = specialid,
                                Type = param.IdPlanType == 226 ? 4 : 1
                            };
                            list.Add(imgRef);
                        }

                        // All link rows for the record are written in one batch insert after the
                        // loop.
                        db.Insertable(list).ExecuteCommand();
                    }

                        //消息推送的处理
                        List<decimal> ccpersonlist = new List<decimal>();
                        //发消息
                        var personUserId = User.Identity.Name;
                        // The caller's OR_Person row is read again here because the message text
                        // uses its Name. If no row matches, person is null and building the
                        // content throws.
                        var person = db.Queryable<OR_Person>().Where(x => x.PsnNum == User.Identity.Name).First();
                        // The manager is looked up through OR_PersonExtension.UserId, which is
                        // compared with the same login name used as PsnNum. The notification step
                        // needs such a row for the caller.
                        var managerUserId = db
                        .Queryable<OR_PersonExtension>()
                        .First(f => f.UserId == personUserId)
                        .ManagerUserid;
                        string mangerUser = managerUserId;
                        string title = "非拜访";
                        string content = "员工：" + person.Name + "于" + planDate + "提交了非拜访记录，点击查看详情进行查看。";
                        // The link in the message opens the mobile detail page for this record by
                        // its new id, for example "...Mobile_sd/#/feivisitDetail?id=57".
                        string messageUrl = AllCore.IPPortAddress + "Mobile_sd/#/feivisitDetail?id=" + specialid;


                        // The message goes to the manager's DingTalk user id under the
                        // application's agent id, with a fresh access token and a "查看详情" action
                        // pointing at messageUrl.
                        var result = DingTalks.SendInformation(AllCore.agentId, mangerUser, title, content, "查看详情", messageUrl, AccessToken.GetAccessToken());

                        // An Errcode of 0 counts as delivered. A failed push is only logged, and
                        // the record is still saved and the request still succeeds.
                        if (result.Errcode == 0)
                        {
                            HH.Project.Utils.Log.LogHelper.WriteLog(person.Name + "提交的非拜访，推送直属主管：" + mangerUser + "消息成功！", "OP");
                        }
                        else
                        {
                            HH.Project.Utils.Log.LogHelper.WriteLog("result.Errcode：" + result.Errcode + "|" + result.ErrCode + "|" + result.Body, "OP");
                            HH.Project.Utils.Log.LogHelper.WriteLog(person.Name + "提交的非拜访，推送直属主管：" + mangerUser + "消息失败：：" + result.ErrMsg, "OP");
                        }
                        //存储主送
                        decimal id = db.Queryable<OR_Person>().Where(x => x.PsnNum == mangerUser).First()?.Id ?? 0;
                        ccpersonlist.Add(id);
                        //消息推送的处理_避免查询多余的计划
                        WP_SpecialPlanRecord _specialplan = db.Queryable<WP_SpecialPlanRecord>().First(f => f.Id == specialid);
                        // The list holds only the manager id and is wrapped in commas on both
                        // sides, so manager 57 gives ",57," and every id is enclosed by
                        // separators.
                        _specialplan.CcIdStr = "," + string.Join(",", ccpersonlist) + ",";
                        // The record is read back by its identity and rewritten so that the copy
                        // receiving CcIdStr holds every column already inserted.
                        db.Updateable(_specialplan).ExecuteCommand();

                   
                }
                
                // All three paths end with the same success text, including the 102 to 104 path
                // that skipped linking and notification.
                return ResultData.Success("添加非拜访成功!");

            }
            catch (Exception ex)
            {
                HH.Project.Utils.Log.LogHelper.WriteLog(ex.Message, "添加非拜访!");
                return ex.Message;
            }
        }

        /// <summary>
        /// Shared by SignInSpecialPlan and SignOutSpecialPlan. The location fields go to the in* or
        /// out* columns depending on the endpoint.
        /// </summary>
        public class SignInSpecialPlanReq
        {
            public decimal specialid { get; set; } //非拜访ID
            //非拜访具体数据
            public string address { get; set; }//地点描述
            public string longitude { get; set; }//地理坐标经度
            public string latitude { get; set; } //地理坐标纬度
        }

        /// <summary>
        /// 非拜访签入
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("SignInSpecialPlan")]
        public object SignInSpecialPlan([FromForm] SignInSpecialPlanReq param)
        {
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                // When no record has this id, temobj is null and the IdPerson access below throws,
                // which the catch turns into the message text.
                var temobj = db.Queryable<WP_SpecialPlanRecord>().Where(x => x.Id == param.specialid).First();
                // Only the record's owner or an administrator, as reported by
                // DataControlMethod.GetIsAdmin, may sign in. GetIdPerson runs a person query on
                // each call.
                if (temobj.IdPerson != GetIdPerson() && !DataControlMethod.GetIsAdmin(GetIdPerson()))
                {
                    return ResultData.Fail("无权操作他人的非拜访!");
                }
                temobj.inlatitude = param.latitude;
                temobj.inlongitude = param.longitude;
                temobj.inaddress = param.address;
                temobj.insigndatetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                // VisitState moves to 2 and the update is saved before any file is read, so the
                // sign-in stays recorded even if the attachment step below fails.
                temobj.VisitState = 2;
                db.Updateable(temobj).ExecuteCommand();
                //*******************附件处理*************************************

                var file = Request.Form.Files[0];
                // The file name is built from the login name, the record id and the day, so a
                // second sign-in file for the same record on the same day with the same extension
                // maps to the same path.
                var name = "非拜访附件[会议活动培训签入]-[" + User.Identity.Name + "]-非拜访ID[" + param.specialid +
                           "]-[" + DateTime.Now.ToString("yyyy-MM-dd") + "]";

                string newFileType = Path.GetExtension(file.FileName);
                //文件大小，单位 Byte
                var attachmentsize = file.Length;
                string newFileName = name + newFileType;
                var relativePath = "/UploadFiles/NoDayVisit/" + DateTime.Now.ToString("yyyy-MM-dd");
                var basePath = $"{AppDomain.CurrentDomain.BaseDirectory}" + relativePath;
                if (!Directory.Exists(basePath))
                {
                    Directory.CreateDirectory(basePath);
                }
                string saveFilePath = $"{basePath}" + "/" + newFileName;
                // FileMode.Create replaces an existing file at that path, and `using var` keeps
                // the stream open until the method returns.
                using var fileStream = new FileStream(saveFilePath, FileMode.Create);
                file.CopyTo(fileStream);

                var filepath = relativePath + "/" + newFileName; //相对地址
                //附件信息
                BA_Attachment addAttInfo = new BA_Attachment()
                {
                    CodeBusinessType = "NoDayVisit_atta",
                    SourceId = param.specialid.ToString(),
                    FileName = newFileName,
                    FileSize = Convert.ToDecimal(attachmentsize),
                    FileSource = null,
                    FileType = newFileType.TrimStart('.'),
                    FileHash = Guid.NewGuid(),
                    FilePath = filepath
                };
                //保存附件信息
                int idAttachment = db.Insertable(addAttInfo).ExecuteReturnIdentity();
                // The link is typed 2, marking it as the sign-in file. Unlike
                // SpecialPlanUploadImg, this attachment also records the plan id in SourceId.
                REF_Specialplanrecord_Img specialplanrecord_img = new REF_Specialplanrecord_Img()
                {
                    ImageId = idAttachment,
                    SpecialplanrecordId = param.specialid,
                    Type = 2
                };
                db.Insertable(specialplanrecord_img).ExecuteCommand();


                return ResultData.Success("签入非拜访");
            }
            catch (Exception ex)
            {
                HH.Project.Utils.Log.LogHelper.WriteLog(ex.Message, "签入非拜访");
                return ex.Message;
            }
        }


        /// <summary>
        /// 非拜访签出
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("SignOutSpecialPlan")]
        public object SignOutSpecialPlan([FromForm] SignInSpecialPlanReq param)
        {
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                var temobj = db.Queryable<WP_SpecialPlanRecord>().Where(x => x.Id == param.specialid).First();
                // Same owner-or-administrator rule as sign-in. A missing record leaves temobj null
                // and throws into the catch.
                if (temobj.IdPerson != GetIdPerson() && !DataControlMethod.GetIsAdmin(GetIdPerson()))
                {
                    return ResultData.Fail("无权操作他人的非拜访!");
                }
                temobj.outlatitude = param.latitude;
                temobj.outlongitude = param.longitude;
                temobj.outaddress = param.address;
                temobj.outsigndatetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                // VisitState moves to 3 and the out* location and time are saved before the file
                // is handled, mirroring the sign-in order.
                temobj.VisitState = 3;
                db.Updateable(temobj).ExecuteCommand();
                //*******************附件处理*************************************

                var file = Request.Form.Files[0];
                var name = "非拜访附件[会议活动培训签出]-[" + User.Identity.Name + "]-非拜访ID[" + param.specialid +
                           "]-[" + DateTime.Now.ToString("yyyy-MM-dd") + "]";

                string newFileType = Path.GetExtension(file.FileName);
                //文件大小，单位 Byte
                var attachmentsize = file.Length;
                string newFileName = name + newFileType;
                HH.Project.Utils.Log.LogHelper.WriteLog(newFileName, "OP");
                var relativePath = "/UploadFiles/NoDayVisit/" + DateTime.Now.ToString("yyyy-MM-dd");
                var basePath = $"{AppDomain.CurrentDomain.BaseDirectory}" + relativePath;
                if (!Directory.Exists(basePath))
                {
                    Directory.CreateDirectory(basePath);
                }
                string saveFilePath = $"{basePath}" + "/" + newFileName;
                using var fileStream = new FileStream(saveFilePath, FileMode.Create);
                file.CopyTo(fileStream);

                var filepath = relativePath + "/" + newFileName; //相对地址
                //附件信息
                BA_Attachment addAttInfo = new BA_Attachment()
                {
                    CodeBusinessType = "NoDayVisit_atta",
                    SourceId = param.specialid.ToString(),
                    FileName = newFileName,
                    FileSize = Convert.ToDecimal(attachmentsize),
                    FileSource = null,
                    FileType = newFileType.TrimStart('.'),
                    FileHash = Guid.NewGuid(),
                    FilePath = filepath
                };
                //保存附件信息
                int idAttachment = db.Insertable(addAttInfo).ExecuteReturnIdentity();
                // The link is typed 3, marking it as the sign-out file.
                REF_Specialplanrecord_Img specialplanrecord_img = new REF_Specialplanrecord_Img()
                {
                    ImageId = idAttachment,
                    SpecialplanrecordId = param.specialid,
                    Type = 3
                };
                db.Insertable(specialplanrecord_img).ExecuteCommand();

                return ResultData.Success("签出非拜访");
            }
            catch (Exception ex)
            {
                HH.Project.Utils.Log.LogHelper.WriteLog(ex.Message, "签出非拜访");
                return ex.Message;
            }
        }


        #region 
        /// <summary>
        /// 编辑提交
        /// </summary>
        public class SubmitSpecialPlanReq
        {
            /// <summary>
            /// Id of the record to update. The remaining fields overwrite the stored ones,
            /// including with null when the form leaves them out.
            /// </summary>
            public decimal specialid { get; set; } //非拜访ID
            public string Memo { get; set; }//备注
            //非拜访具体数据
            public string plantitle { get; set; }//非拜访标题
            public string address { get; set; }//地点描述
            public string longitude { get; set; }//地理坐标经度
            public string latitude { get; set; } //地理坐标纬度
        }
        #endregion
        /// <summary>
        /// 非拜访提交
        /// </summary>
        /// <param name="specialidx"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("SubmitSpecialPlan")]
        public object SubmitSpecialPlan([FromForm] SubmitSpecialPlanReq specialidx)
        {
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                WP_SpecialPlanRecord tem = db.Queryable<WP_SpecialPlanRecord>().Where(x => x.Id == specialidx.specialid).First();
                // The ownership check runs before any file is written, so rejected callers leave
                // no files or rows behind.
                if (tem.IdPerson != GetIdPerson() && !DataControlMethod.GetIsAdmin(GetIdPerson()))
                {
                    return ResultData.Fail("无权操作他人的非拜访!");
                }
                string planDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                // Running counter appended to each generated name. Together with the 32-hex-digit
                // GUID ("N" format), this keeps the names of files in one submission distinct, for
                // example "...]1-<guid>.jpg" and "...]2-<guid>.jpg".
                int id = 1;
                // Any number of files is accepted, including none, in which case only the
                // notification and record update run.
                foreach (var file in Request.Form.Files)
                {
                    var name = "非拜访附件[普通]-[" + User.Identity.Name + "]-非拜访ID[" + specialidx.specialid + 
                        "]-[" + DateTime.Now.ToString("yyyy-MM-dd") + "]"+id + "-" + Guid.NewGuid().ToString("N");

                    string newFileType = Path.GetExtension(file.FileName);
                    //文件大小，单位 Byte
                    var attachmentsize = file.Length;
                    string newFileName = name + newFileType;
                    var relativePath = "/UploadFiles/NoDayVisit/" + DateTime.Now.ToString("yyyy-MM-dd");
                    var basePath = $"{AppDomain.CurrentDomain.BaseDirectory}" + relativePath;
                    if (!Directory.Exists(basePath))
                    {
                        Directory.CreateDirectory(basePath);
                    }
                    string saveFilePath = $"{basePath}" + "/" + newFileName;
                    // Declared inside the loop body, this `using var` stream is disposed at the
                    // end of each iteration, before the next file is opened.
                    using var fileStream = new FileStream(saveFilePath, FileMode.Create);
                    file.CopyTo(fileStream);

                    var filepath = relativePath + "/" + newFileName; //相对地址
                    //附件信息
                    BA_Attachment addAttInfo = new BA_Attachment()
                    {
                        CodeBusinessType = "NoDayVisit_atta",
                        SourceId = specialidx.specialid.ToString(),
                        FileName = newFileName,
                        FileSize = Convert.ToDecimal(attachmentsize),
                        FileSource = null,
                        FileType = newFileType.TrimStart('.'),
                        FileHash = Guid.NewGuid(),
                        FilePath = filepath
                    };
                    //保存附件信息
                    int idAttachment = db.Insertable(addAttInfo).ExecuteReturnIdentity();
                    REF_Specialplanrecord_Img specialplanrecord_img = new REF_Specialplanrecord_Img()
                    {
                        ImageId = idAttachment,
                        SpecialplanrecordId = specialidx.specialid,
                        Type = 1
                    };
                    // Each file is linked as Type 1 (ordinary) immediately after its attachment
                    // row is inserted, so a failure part-way through the loop leaves the earlier
                    // files already linked.
                    db.Insertable(specialplanrecord_img).ExecuteCommand();
                    id++;
                }

                //消息推送的处理
                List<decimal> ccpersonlist = new List<decimal>();
                //发消息
                var personUserId = User.Identity.Name;
                var person = db.Queryable<OR_Person>().Where(x => x.PsnNum == User.Identity.Name).First();
                var managerUserId = db
                .Queryable<OR_PersonExtension>()
                .First(f => f.UserId == personUserId)
                .ManagerUserid;
                string mangerUser = managerUserId;
                string title = "非拜访";
                string content = "员工：" + person.Name + "于" + planDate + "提交了非拜访记录，点击查看详情进行查看。";
                string messageUrl = AllCore.IPPortAddress + "Mobile_sd/#/feivisitDetail?id=" + specialidx.specialid;


                // Notifies the manager the same way AddSpecialPlan does, linking to this existing
                // record id. A failed push is only logged.
                var result = DingTalks.SendInformation(AllCore.agentId, mangerUser, title, content, "查看详情", messageUrl, AccessToken.GetAccessToken());

                if (result.Errcode == 0)
                {
                    HH.Project.Utils.Log.LogHelper.WriteLog(person.Name + "提交的非拜访，推送直属主管：" + mangerUser + "消息成功！", "OP");
                }
                else
                {
                    HH.Project.Utils.Log.LogHelper.WriteLog("result.Errcode：" + result.Errcode + "|" + result.ErrCode + "|" + result.Body, "OP");
                    HH.Project.Utils.Log.LogHelper.WriteLog(person.Name + "提交的非拜访，推送直属主管：" + mangerUser + "消息失败：：" + result.ErrMsg, "OP");
                }

                

                //存储主送
                decimal id1 = db.Queryable<OR_Person>().Where(x => x.PsnNum == mangerUser).First()?.Id ?? 0;
                ccpersonlist.Add(id1);


                // The record is set to VisitState 4 whatever its earlier state was. It receives
                // the manager in CcIdStr and the edited fields in one update.
                tem.VisitState = 4;
                tem.CcIdStr = "," + string.Join(",", ccpersonlist) + ",";
                tem.Memo = specialidx.Memo;
                tem.plantitle = specialidx.plantitle;
                tem.longitude = specialidx.longitude;
                tem.latitude = specialidx.latitude;
                tem.address = specialidx.address;
                db.Updateable(tem).ExecuteCommand();

                return ResultData.Success("提交非拜访成功!");
            }
            catch (Exception ex)
            {
                // This catch returns the message without writing a log entry, unlike the other
                // endpoints.
                return ex.Message;
            }
        }

        #region 非拜访列表
        /// <summary>
        /// 非拜访列表
        /// </summary>
        public class GetSpecialPlanListmodel
        {
            /// <summary>
            /// Output row shape for a plan list. The supplier and terminal fields are strings here,
            /// while the request and record store them as ids.
            /// </summary>
            public decimal id { get; set; } //计划ID,查看详情使用
            public string person { get; set; }//提交人
            public string personuserid { get; set; }//提交人userid
            public string phone { get; set; } //提交人手机
            public string time { get; set; } //签入时间
            public string address { get; set; } //地址
            public string plantype { get; set; }//计划类型
            public string memo { get; set; }//计划记录
            public string plantitle { get; set; }//计划标题
            public string TerminalSelect { get; set; }
            public string SupplierSelect { get; set; }
            public decimal? IntendedAmount { get; set; }
            public string IntentionTime { get; set; }
        }
        #endregion

        #region 非拜访详情
        /// <summary>
        /// 非拜访详情
        /// </summary>
        public class GetSpecialPlanDetailmodel
        {
            /// <summary>
            /// Returned by GetSpecialPlanDetail. For plan type 226 the time, address, title and
            /// sign-in/sign-out fields stay null; for other types the terminal, supplier, amount
            /// and intention fields stay null.
            /// </summary>
            public decimal id { get; set; }//计划ID
            public string person { get; set; }//提交人
            public string personuserid { get; set; }//提交人userid
            public string phone { get; set; } //提交人手机
            public string time { get; set; } //计划时间
            public string address { get; set; } //计划地址
            public string plantype { get; set; }//计划类型
            public string title { get; set; } //计划标题
            public string memo { get; set; } //计划备注
            /// <summary>
            /// 签入地址
            /// </summary>
            public string inaddress { get; set; }
            /// <summary>
            /// 签入时间
            /// </summary>
            public string insigndatetime { get; set; }
            /// <summary>
            /// 签出地址
            /// </summary>
            public string outaddress { get; set; }
            /// <summary>
            /// 签出时间
            /// </summary>
            public string outsigndatetime { get; set; }
            /// <summary>
            /// 附件地址
            /// </summary>
            public List<imgdata> files { get; set; }

            /// <summary>
            /// Filled only for plan type 226, with the customers' CompanyName, or "" when the id
            /// matches no customer.
            /// </summary>
            public string TerminalSelect { get; set; }
            public string SupplierSelect { get; set; }
            public decimal? IntendedAmount { get; set; }
            public string IntentionTime { get; set; }
        }
        /// <summary>
        /// One attachment entry of a detail response. The url points to the attachment service by
        /// id rather than to the stored file path.
        /// </summary>
        public class imgdata
        {
            /// <summary>
            /// AddSpecialPlan also writes the value 4 for plan type 226, which reaches this field
            /// unchanged.
            /// </summary>
            public int Type { get; set; }//默认普通	1 普通	2 会议签入 3 会议签出
            public string name { get; set; } //附件名称
            public string url { get; set; }//附件地址
        }

        /// <summary>
        /// Filter for BatchListDownload. A null or empty plantype list applies no type filter, and
        /// the date range applies only when both starttime and endtime are set.
        /// </summary>
        public class GetSpecialPlanListData
        {
            public List<decimal> plantype { get; set; }//计划类型
            public string submitperson { get; set; }//提交人Username
            public string starttime { get; set; }//时间段开始时间
            /// <summary>
            /// Both bounds are converted with SqlFunc.ToDate in the query, so they must parse as
            /// dates. Both ends are inclusive against PlanDate.
            /// </summary>
            public string endtime { get; set; }//时间段结束时间

        }

        /// <summary>
        /// Returns the caller's OR_Person id by matching the login name to PsnNum. FirstOrDefault
        /// gives 0 when no row matches, and the first id when several match.
        /// </summary>
        public decimal GetIdPerson()
        {
            SqlSugarScope db = AllCore.sqlContext;
            var dingtalkUserId = User.Identity.Name;
            List<decimal> res = db.Queryable<OR_Person>().Where(x => x.PsnNum == dingtalkUserId).Select(x => x.Id).ToList();
            return res.FirstOrDefault();
        }
        
        /// <summary>
        /// 非拜访批量下载附件
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("BatchListDownload")]
        public object BatchListDownload(GetSpecialPlanListData param)
        {

            //1.创建一个zip
            var newzipname = System.Guid.NewGuid().ToString();

            // The zip is created before the try block under /UploadFiles/zip with a GUID name, so
            // both the success and failure paths can finish and return the same file. File.Create
            // needs that folder to exist already.
            var zipoutputstream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream((System.IO.File.Create($"{AppDomain.CurrentDomain.BaseDirectory}/UploadFiles/zip/{newzipname}.zip"))); //执行对象的流
            // Deflate level 6 on SharpZipLib's 0 to 9 scale.
            zipoutputstream.SetLevel(6);//压缩级别

            try
            {



                SqlSugarScope db = AllCore.sqlContext;

                //数据权限处理**********************************************************
                decimal idperson = GetIdPerson();
                bool isadmin = DataControlMethod.GetIsAdmin(idperson);
                // Permission rules come from DataControlMethod for the caller under code 22.
                // isadmin is passed by ref and may be changed by that call before it is tested
                // below.
                var wherelist = DataControlMethod.ConvertDynamicPermissions(DataControlMethod.DynamicPermissions(User.Identity.Name, idperson, 22, this, ref isadmin));

                var list = db.Queryable<WP_SpecialPlanRecord>();
                if (!isadmin)
                {
                    list.WhereIF(wherelist.Count == 0, x => false).Where(wherelist);
                }
                List<decimal> result = new List<decimal>();
                // The submitter filter matches any person whose name contains the text. If it is
                // set but matches nobody, result is empty and no record passes the filter.
                if (!string.IsNullOrEmpty(param.submitperson))
                {
                    result = db.Queryable<OR_Person>().Where(x => x.Name.Contains(param.submitperson)).Select(x => x.Id).ToList();
                }

                // Collects only the ids of the matching records. The attachment paths are then
                // resolved in two more queries, through the link table and then BA_Attachment.
                var wpspr = list
                           .WhereIF(!string.IsNullOrEmpty(param.submitperson), x => result.Contains(x.IdPerson))
                           .WhereIF(param.plantype != null && param.plantype.Count > 0, x => param.plantype.Contains(x.IdPlanType) )//计划类型
                           .WhereIF(!string.IsNullOrEmpty(param.starttime) && !string.IsNullOrEmpty(param.endtime),
                                                                x => SqlFunc.ToDate(x.PlanDate) >= SqlFunc.ToDate(param.starttime) &&
                                                                SqlFunc.ToDate(x.PlanDate) <= SqlFunc.ToDate(param.endtime)
                                                                )
                           .Select(x=>x.Id).ToList();

                HH.Project.Utils.Log.LogHelper.WriteLog("异常***********************" + JsonConvert.SerializeObject(wpspr), "OP");


                var imgbase = db.Queryable<REF_Specialplanrecord_Img>().Where(x => wpspr.Contains(x.SpecialplanrecordId)).Select(x => x.ImageId).ToList();
                // BA_Attachment.Id is converted to decimal so it can be compared with the decimal
                // ImageId values in the link rows.
                List<string> pathlist = db.Queryable<BA_Attachment>().Where(x => imgbase.Contains(SqlFunc.ToDecimal(x.Id))).Select(x => x.FilePath).ToList();
                
                // Each listed file is added in its own try block. A missing or unreadable file is
                // logged and skipped, so the zip holds every file that could be read.
                foreach (var item in pathlist)
                {

                    try
                    {
                        HH.Project.Utils.Log.LogHelper.WriteLog("异常***********************", "OP");
                        // The stored relative path is appended to the base directory, the reverse
                        // of how the upload endpoints built it.
                        FileStream fileStream = System.IO.File.OpenRead($"{AppDomain.CurrentDomain.BaseDirectory}" + item);
                        // The whole file is read into memory before the entry is written.
                        byte[] fileBytes = new byte[fileStream.Length];
                        fileStream.Read(fileBytes, 0, fileBytes.Length);
                        // Entries are named by file name alone, with no day folder, so the zip has
                        // a flat layout.
                        string _FileName = System.IO.Path.GetFileName($"{AppDomain.CurrentDomain.BaseDirectory}" + item);
                        #region 压缩文件格式
                        var entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(_FileName);
                        entry.DateTime = DateTime.Now;
                        // The entry size is set from the source length before PutNextEntry writes
                        // the entry header.
                        entry.Size = fileStream.Length;
                        fileStream.Close();
                        zipoutputstream.PutNextEntry(entry);
                        zipoutputstream.Write(fileBytes, 0, fileBytes.Length);
                        #endregion

                        HH.Project.Utils.Log.LogHelper.WriteLog("异常***********************", "OP");
                    }
                    catch (Exception ex) { 
                        HH.Project.Utils.Log.LogHelper.WriteLog("异常"+ex.Message, "OP");
                    }
                }


                // Finish writes the zip's central directory, and Close releases the file on disk
                // so it can be reopened for reading below.
                zipoutputstream.Finish();
                zipoutputstream.Close();

                // The finished zip is reopened and handed to File(), which streams it to the
                // client as a download named "<guid>.zip". The zip file itself remains under
                // /UploadFiles/zip.
                FileStream filestream = new FileStream($"{AppDomain.CurrentDomain.BaseDirectory}/UploadFiles/zip/{newzipname}.zip", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, useAsync: true);

                return File(filestream, "application/octet-stream", System.IO.Path.GetFileName($"{AppDomain.CurrentDomain.BaseDirectory}/UploadFiles/zip/{newzipname}.zip"));



            }
            catch (Exception ex)
            {
                // On an error outside the per-file loop, the zip is still finished and returned,
                // with whatever entries were written before the failure.
                zipoutputstream.Finish();
                zipoutputstream.Close();

                FileStream filestream = new FileStream($"{AppDomain.CurrentDomain.BaseDirectory}/UploadFiles/zip/{newzipname}.zip", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, useAsync: true);

                return File(filestream, "application/octet-stream", System.IO.Path.GetFileName($"{AppDomain.CurrentDomain.BaseDirectory}/UploadFiles/zip/{newzipname}.zip"));

            }



        }

        /// <summary>
        /// 获取详情
        /// </summary>
        /// <param name="specialid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetSpecialPlanDetail")]
        public object GetSpecialPlanDetail(decimal specialid)
        {

            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                //获取非拜访数据
                var data = db.Queryable<WP_SpecialPlanRecord>().Where(x => x.Id == specialid).First();
                //通过非拜访计划，获取员工信息
                var person = db.Queryable<OR_Person>().Where(x => x.Id == data.IdPerson).First();

                //获取照片
                var imgitems = db.Queryable<REF_Specialplanrecord_Img>().Where(x => x.SpecialplanrecordId == specialid)
                      .Select(x => new
                      {
                          imageid = x.ImageId,
                          type = x.Type
                      }).ToList();
                //赋值返回实体
                GetSpecialPlanDetailmodel model = new GetSpecialPlanDetailmodel();
                // Plan type 226 gets the terminal, supplier, amount and intention fields. All
                // other types get the time, address, title and sign-in/sign-out fields. Both
                // branches resolve plantype to its BA_SysEnType name.
                if (data.IdPlanType == 226)
                {
                    model = new GetSpecialPlanDetailmodel()
                    {
                        id = data.Id,
                        person = person.Name,
                        personuserid = person.PsnNum,
                        phone = person.PsnMobilePhone,
                        plantype = db.Queryable<BA_SysEnType>().Where(x => x.Id == data.IdPlanType).First().Name,
                        IntendedAmount = data.IntendedAmount,
                        SupplierSelect = db.Queryable<CUS_Customer>().Where(x => x.Id == data.SupplierSelect).First()?.CompanyName ?? "",
                        TerminalSelect = db.Queryable<CUS_Customer>().Where(x => x.Id == data.TerminalSelect).First()?.CompanyName ?? "",
                        IntentionTime = data.IntentionTime,
                        memo = data.Memo,
                        files = new List<imgdata>()
                    };
                }
                else
                {
                    model = new GetSpecialPlanDetailmodel()
                    {
                        id = data.Id,
                        person = person.Name,
                        personuserid = person.PsnNum,
                        phone = person.PsnMobilePhone,
                        time = data.PlanDate,
                        address = data.address,
                        plantype = db.Queryable<BA_SysEnType>().Where(x => x.Id == data.IdPlanType).First().Name,
                        title = data.plantitle,
                        memo = data.Memo,
                        inaddress = data.inaddress,
                        insigndatetime = data.insigndatetime,
                        outaddress = data.outaddress,
                        outsigndatetime = data.outsigndatetime,
                        files = new List<imgdata>()
                    };

                }


                // Each link row costs one more query for the attachment's file name. Files keep
                // the Type stored on the link, so the client can tell ordinary, sign-in and
                // sign-out files apart.
                foreach (var item in imgitems)
                {
                    imgdata tem = new imgdata()
                    {
                        Type = item.type,
                        name = db.Queryable<BA_Attachment>().Where(x => x.Id == item.imageid).Select(x => x.FileName).First(),
                        url = AllCore.PicAttachmentUrl + "?IdAttachment=" + item.imageid
                    };
                    model.files.Add(tem);
                }




                return ResultData.Success(model);
            }
            catch (Exception ex)
            {
                HH.Project.Utils.Log.LogHelper.WriteLog(ex.Message, "查看非拜访详情");
                return ex.Message;
            }
        }

        /// <summary>
        /// Paged list filter. plantype, submitperson and the start/end pair follow the same form as
        /// GetSpecialPlanListData, plus a sales-person id list and page and size.
        /// </summary>
        public class GetSpecialPlanListreq
        {
            public List<decimal> plantype { get; set; }//计划类型
            public List<long> salesperson { get; set; }//销售员
            public string submitperson { get; set; }//提交人Username
            public string starttime { get; set; }//时间段开始时间
            public string endtime { get; set; }//时间段结束时间
            public int page { get; set; }//页
            public int size { get; set; }//条数
        }
        /// <summary>
        /// Paged wrapper around GetSpecialPlanListmodel rows, carrying the page and size that were
        /// requested together with the total.
        /// </summary>
        public class GetSpecialPlanListmodelpage
        {
            public int page { get; set; }//页
            public int size { get; set; }//条数
            public int total { get; set; }//总页数
            public List<GetSpecialPlanListmodel> data { get; set; }
        }
        #endregion
    }
}
