/*
 * Serves HTTP endpoints for sales orders and their attached files: creating and editing order
 * rows, uploading, deleting and downloading single attachments, and packing many attachments into
 * one zip. Each request maps the signed-in account name to an OR_Person id through GetIdPerson.
 * The per-order endpoints then pass that id and the order id to CanOperateOrder, which admits
 * admins, the order's salesmanagersetid or refsalesmangerpersonid, or orders inside data
 * permission form 20. Attachments are BA_Attachment rows tagged "SalesOrder" whose SourceId holds
 * the order id as a string and whose FilePath is relative to the application base directory, where
 * the bytes are stored. Most endpoints log a caught exception and return its message as a bare
 * string; the two zip endpoints wrap it in ResultData.Fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HH.Dingtalk.Core;
using HH.Project.Data;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils.Log;
using ICSharpCode.SharpZipLib.Zip;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.RF.Dtos.SalesUploadDto;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
namespace Ralrolix.RF.WebApi
{
    /// <summary>
    /// 销售顾问订单上传相关操作
    /// </summary>
    [Route("api/SalesUpload")]
    [ApiController]
    [HHAuthIdentity]
    public class SalesUploadController : ControllerBase
    {
        //登录人的人员Id
        public decimal GetIdPerson()
        {
            //获取当前使用数据库对象
            var dbContext = AllCore.sqlContext;
            //以OA帐号赋值给HRM的工号
            var p = User.Identity.Name;
            //获取其人员id
            return dbContext.Ado.SqlQuery<decimal>("SELECT Id FROM  OR_Person WHERE PsnNum = @PsnNum", new { PsnNum = p }).FirstOrDefault();
        }

        //登录人可否操作该单据：管理员(含数据权限为全部数据)、单据的销售顾问或销售人员、或数据权限(表单20)内的单据
        private bool CanOperateOrder(decimal personid, string orderid)
        {
            var dbContext = AllCore.sqlContext;
            // The admin flag is the starting value only, because the permission call below takes
            // it by ref and may change it.
            bool IsAdmin = DataControlMethod.GetIsAdmin(personid);
            // Builds SqlSugar conditional models from the caller's data permissions for form 20;
            // an empty list means no permission scope applies to this person.
            var conditionalModels = DataControlMethod.ConvertDynamicPermissions(DataControlMethod.DynamicPermissions(User.Identity.Name, personid, 20, this, ref IsAdmin));
            // The id is compared as a string, the same form attachments keep in SourceId; a null
            // orderid, passed when an attachment lookup finds nothing, matches no row.
            var list = dbContext.Queryable<SU_OrderUpload>().Where(a => SqlSugar.SqlFunc.ToString(a.Id) == orderid);
            // Clone keeps the ownership filter off list, since SqlSugar queryables are changed in
            // place and list is reused for the permission count. Access is granted to admins, to
            // the order's salesmanagersetid or refsalesmangerpersonid, or when conditions exist
            // and the order passes them; with zero conditions a non-admin who is neither person is
            // refused.
            return IsAdmin || list.Clone().Where(a => a.salesmanagersetid == personid || a.refsalesmangerpersonid == personid).Count() > 0 || (conditionalModels.Count > 0 && list.Where(conditionalModels).Count() > 0);
        }

        /// <summary>
        /// 根据销售顾问获取其管理的销售人员列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("GetSalesConfigPersonlist")]
        public object GetSalesConfigPersonlist(decimal? personid)
        {
            try
            {
                //获取当前使用数据库对象
                var dbContext = AllCore.sqlContext;
                //获取当前登录人的Id
                decimal idperson = GetIdPerson();



                // A missing personid means the caller's own id; a different id is accepted only
                // from admins, and an id equal to the caller's goes to the else branch.
                if (personid == null)
                {
                    idperson = GetIdPerson();
                }
                //非管理员只可查询本人管理的人员
                else if (personid != idperson && !DataControlMethod.GetIsAdmin(idperson))
                {
                    return ResultData.Fail("无权查询他人管理的人员!");
                }
                else
                {
                    // From here idperson is either the caller or the person an admin asked about.
                    idperson = Convert.ToDecimal(personid);
                }

                //先获取当前登陆人是否为配置的销售顾问【如果存在则查其管理的人员】,如果不是配置的销售顾问则查询其【是否为行政管理，如果是则查询公司内所有人员】
                //销售顾问配置信息
                var salesconfig = dbContext.Queryable<SalesManagerSet>().Where(x => x.SalesAdviser == idperson).Where(x => x.Enable == true).First();
                // An enabled SalesManagerSet row with this person as SalesAdviser marks a
                // configured adviser; only the first such row is used.
                if (salesconfig != null)
                {
                    // The left join keeps assigned people whose OR_Person row is missing, with a
                    // null name.
                    var personlist = dbContext.Queryable<Ref_SalesManger_Person>()
                                             .LeftJoin<OR_Person>((a, b) => a.PersonId == b.Id)
                                             .Where(a => a.SalesManagerId == salesconfig.Id)
                                             .Select((a, b) => new
                                             {
                                                 id = a.PersonId,
                                                 name = b.Name
                                             }).ToList();

                    //已绑定的销售顾问上传管理人员
                    return ResultData.Success(personlist);
                }
                else
                {
                    //我先判断是否为行政管理级别账号，如果是则不进行任何限制查询公司全部人员
                    bool IsAdmin = DataControlMethod.GetIsAdmin(idperson);
                    // Admins without an adviser configuration get every OR_Person row with no
                    // filter.
                    if (IsAdmin)
                    {
                        //行政管理级别账号，如果是则不进行任何限制查询公司全部人员
                        var personlist = dbContext.Queryable<OR_Person>()
                                             .Select(x => new
                                             {
                                                 id = x.Id,
                                                 name = x.Name
                                             }).ToList();
                        return ResultData.Success(personlist);
                    }
                    else
                    {
                        // This unconfigured non-admin case still reports success, carrying a
                        // message string as its data instead of a list, so callers must check the
                        // data's type.
                        return ResultData.Success("当前登陆人尚未配置顾问管理人员!");
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "根据销售顾问获取其管理的销售人员列表");
                // The exception message is returned as a plain string, not wrapped in ResultData.
                return e.Message;
            }
        }
        /// <summary>
        /// 上传单个文件
        /// </summary>
        /// <param name="param"></param>
        /// <param name="picFile"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("UpLoadSalesFile")]
        public object UpLoadSalesFile([FromForm] UpLoadSalesFileModel param, IFormFile picFile)
        {
            try
            {
                //获取当前使用数据库对象
                var dbContext = AllCore.sqlContext;
                //只可上传本人可操作的单据的附件
                if (!CanOperateOrder(GetIdPerson(), param.OrderUploadid.ToString()))
                {
                    return ResultData.Fail("无权操作该单据!");
                }
                List<string> filenamelist = new List<string>();
                // Prefix shared by all files of this SalesName, order and Time; attachment names
                // containing it decide the next sequence number.
                var NAME = "[" + param.SalesName + "]-订单ID[" + param.OrderUploadid + "]-[" + param.Time + "]-";
                //获取每个订单下上传文件的名称，查询最后一次序号进行+1
                filenamelist = dbContext.Queryable<BA_Attachment>().Where(x => x.FileName.Contains(NAME)).Select(x => x.FileName).ToList();
                //上传文件的次数
                int num = 0;
                // Each name minus the prefix and extension must be an integer, otherwise
                // Convert.ToInt32 throws and the catch returns its message. Example: stored names
                // ending in "1.jpg" and "3.png" leave 1 and 3, num ends at 3 and the new file is
                // numbered 4; with no earlier files num becomes 1.
                foreach (var item in filenamelist)
                {
                    var n = Convert.ToInt32(Path.GetFileNameWithoutExtension(item.Replace(NAME, "")));
                    if (n >= num)
                    {
                        num = n;
                    }
                }
                num = num + 1;
                //获取扩展名
                string extension = Path.GetExtension(picFile.FileName);
                //获取大小
                long fileSize = picFile.Length;
                //文件名
                string filename = "[" + param.SalesName + "]-订单ID[" + param.OrderUploadid + "]-[" + param.Time + "]-" + num + extension;
                //相对路径
                string localpath = @"/UploadFiles/SalesOrder/" + DateTime.Now.ToString("yyyy-MM-dd");
                //这个是绝对路径
                var filepath = AppDomain.CurrentDomain.BaseDirectory + localpath;

                LogHelper.WriteLog(filepath, "OP");
                //不存在则创建
                if (!Directory.Exists(filepath))
                {
                    Directory.CreateDirectory(filepath);
                }
                //文件的完整目录
                string filFullUrl = filepath + "/" + filename;
                //文件必须位于当天的上传目录内
                string folderFullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(filepath));
                // Resolving the full path collapses any ".." or separators that SalesName or Time
                // placed in the file name.
                string fileFullPath = Path.GetFullPath(Path.Combine(folderFullPath, filename));
                // Unless the resolved file sits directly in the day folder, compared ordinally,
                // the upload is refused before anything is written.
                if (!string.Equals(Path.GetDirectoryName(fileFullPath), folderFullPath, StringComparison.Ordinal))
                {
                    return ResultData.Fail("上传失败");
                }
                //创建本地文件写入文件对象
                using (var stream = new FileStream(filFullUrl, FileMode.Create))
                {
                    // FileMode.Create replaces a file of the same name. An upload whose name has
                    // no extension makes extension.Substring(1) throw after this write, and the
                    // catch returns the message.
                    picFile.CopyTo(stream);
                }
                //保存路径相对
                string saveurl = localpath + "/" + filename;

                //插入文件表数据
                BA_Attachment baAttachment = new BA_Attachment()
                {
                    CodeBusinessType = "SalesOrder",
                    SourceId = param.OrderUploadid.ToString(),
                    FileName = filename,
                    FileSize = Convert.ToDecimal(fileSize),
                    FileSource = null,
                    FileType = extension.Substring(1),
                    FileHash = Guid.NewGuid(),
                    FilePath = saveurl
                };
                //1、插入成功了
                var result = dbContext.Insertable(baAttachment).ExecuteReturnIdentity();
                // ExecuteReturnIdentity yields the new attachment id; a non-positive value is
                // reported as failure while the written file stays on disk.
                if (result > 0)
                {
                    // The new attachment id and stored name are returned; the delete and download
                    // endpoints look files up by this id.
                    return ResultData.Success(new { result, filename });
                }
                else
                {
                    return ResultData.Fail("上传失败");
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "上传数据");
                return e.Message;
            }
        }
        /// <summary>
        /// 根据附件的Id附件对应的单据删除图片文件（单个删除）
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("DeleteSalesUploadAttach")]
        public object DeleteSalesUploadAttach(decimal attachmentid)
        {
            try
            {
                //获取当前使用数据库对象
                var dbContext = AllCore.sqlContext;
                //只可删除本人可操作的单据的附件
                if (!CanOperateOrder(GetIdPerson(), dbContext.Queryable<BA_Attachment>().Where(x => x.Id == attachmentid && x.CodeBusinessType == "SalesOrder").First()?.SourceId))
                {
                    // For non-admins a missing id or a non-SalesOrder attachment fails here, since
                    // its null SourceId matches no order.
                    return ResultData.Fail("无权操作该单据!");
                }

                // Admins pass the check even for such ids; this second lookup has no SalesOrder
                // filter, and when no row exists First yields null so reading FilePath throws into
                // the catch.
                var filepath = dbContext.Queryable<BA_Attachment>().Where(x => x.Id == attachmentid).First().FilePath;
                //拼接结果
                filepath = AppDomain.CurrentDomain.BaseDirectory + filepath;
                //检查文件是否存在
                if (System.IO.File.Exists(filepath))
                {
                    // The file is removed before its row, so if the row delete then fails the
                    // record remains and a later call finds the file absent.
                    System.IO.File.Delete(filepath);
                    bool deleteresult = dbContext.Deleteable<BA_Attachment>().Where(x => x.Id == attachmentid).ExecuteCommand() > 0 ? true : false;
                    //删除文件列表数据操作
                    if (deleteresult)
                    {
                        return ResultData.Success("删除附件成功!");
                    }
                    else
                    {
                        return ResultData.Fail("删除附件数据失败");
                    }
                }
                else
                {
                    // A row whose file is absent is left in place and reported as abnormal data.
                    return ResultData.Fail("附件数据异常!");
                }

            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "附件删除");
                return e.Message;
            }

        }

        /// <summary>
        /// 新增保存
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("AddSalesUpload")]
        public object AddSalesUpload(AddSalesUploadModel model)
        {
            try
            {
                //获取当前使用数据库对象
                var dbContext = AllCore.sqlContext;

                // ordermoney, refsalesmangerpersonid and time come from the request; createtime
                // and salesmanagersetid are set on the server, the latter to the caller.
                SU_OrderUpload orderupload = new SU_OrderUpload();

                orderupload.ordermoney = model.ordermoney;
                orderupload.refsalesmangerpersonid = model.refsalesmangerpersonid;
                orderupload.time = model.time;
                //当前服务器时间
                orderupload.createtime = DateTime.Now;//当前服务器时间
                //销售顾问id
                decimal saleadviseid = GetIdPerson();
                //理应在添加时候进行赋值
                orderupload.salesmanagersetid = saleadviseid;
                //新增
                long result = dbContext.Insertable(orderupload).ExecuteReturnBigIdentity();
                //1、插入成功了
                if (result > 0)
                {
                    // The new order id is returned; the upload endpoint expects this id as
                    // OrderUploadid.
                    return ResultData.Success(result);
                }
                else
                {
                    return ResultData.Fail("新增失败");
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "销售顾问订单上传新增");
                return e.Message;
            }
        }



        /// <summary>
        /// 附件文件一个个下载（根据附件的Id查找、效率高）  这个相对路径
        /// </summary>
        /// <param name="attachmentid">附件Id</param>
        /// <returns></returns>
        [HttpGet]
        [Route("SalesFileSingleDownLoad")]
        public object SalesFileSingleDownLoad(decimal attachmentid)
        {
            try
            {
                //获取当前使用数据库对象
                var dbContext = AllCore.sqlContext;
                //获取网站的根目录地址object
                var root = AppDomain.CurrentDomain.BaseDirectory;
                //只可下载本人可操作的单据的附件
                if (!CanOperateOrder(GetIdPerson(), dbContext.Queryable<BA_Attachment>().Where(x => x.Id == attachmentid && x.CodeBusinessType == "SalesOrder").First()?.SourceId))
                {
                    // As in deletion, non-admins fail here for a missing or non-SalesOrder
                    // attachment id, while admins pass and a missing row makes reading FilePath
                    // throw into the catch.
                    return ResultData.Fail("无权操作该单据!");
                }
                //文件的地址
                var filepath = root + dbContext.Queryable<BA_Attachment>().Where(x => x.Id == attachmentid).First().FilePath;
                //检查文件是否存在
                if (!System.IO.File.Exists(filepath))
                {
                    // A missing file yields an empty response rather than a ResultData failure.
                    return new EmptyResult();
                }
                //获取文件名
                string filename = Path.GetFileName(filepath);
                //创建本地文件写入文件对象
                FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, true);
                // The stream, opened for async I/O, is handed to the FileStreamResult, which
                // disposes it after sending; the stored name with its sequence number becomes the
                // download name.
                return File(fs, "application/octet-stream", filename);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "销售顾问订单上传附件下载[单个]");
                return e.Message;
            }
        }
        /// <summary>
        /// 是否可以新增的网状图
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("CanBeAdd")]
        public object CanBeAdd()
        {
            try
            {
                //获取当前使用数据库对象
                var dbContext = AllCore.sqlContext;
                //获取当前登录人的Id
                decimal personid = GetIdPerson();
                // Adding is allowed for admins and for anyone with an enabled SalesManagerSet row,
                // the same adviser test GetSalesConfigPersonlist uses; everyone else gets success
                // with false.
                bool IsAdmin = DataControlMethod.GetIsAdmin(personid);
                //行政管理员
                if (IsAdmin)
                {
                    return ResultData.Success(true);
                }
                else
                {
                    var personinfo = dbContext.Queryable<HH.Project.Dtos.世达.SalesManagerSet>().Where(x => x.SalesAdviser == personid).Where(x => x.Enable == true).First();
                    //已配置的销售顾问
                    if (personinfo != null)
                    {
                        return ResultData.Success(true);
                    }
                    else
                    {
                        return ResultData.Success(false);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "获取当前登录人是否可新增");
                return e.Message;
            }

        }
        /// <summary>
        /// 根据Id查询一条销售顾问订单上传
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("SelectSingleSalesUpload")]
        public object SelectSingleSalesUpload(long salesorderid)
        {
            try
            {
                //获取当前使用数据库对象
                var dbContext = AllCore.sqlContext;
                //只可查看本人可操作的单据
                if (!CanOperateOrder(GetIdPerson(), salesorderid.ToString()))
                {
                    return ResultData.Fail("无权操作该单据!");
                }

                // Joins OR_Person twice, b for refsalesmangerpersonid and c for salesmanagersetid,
                // and joins the order's SalesOrder attachments. Several attachments give one row
                // each and First keeps just one, so attachmentid and attachmentname describe a
                // single file; with none they are null. salesmanagersetid and salemanagerid carry
                // the same column.
                var list = dbContext.Queryable<SU_OrderUpload>()
                                      .LeftJoin<OR_Person>((a, b) => a.refsalesmangerpersonid == b.Id)
                                      .LeftJoin<OR_Person>((a, b, c) => a.salesmanagersetid == c.Id)
                                      .LeftJoin<BA_Attachment>((a, b, c, d) => SqlSugar.SqlFunc.ToString(a.Id) == d.SourceId && d.CodeBusinessType == "SalesOrder")
                                      .Where(a => a.Id == salesorderid)
                                      .Select((a, b, c, d) => new
                                      {
                                          id = a.Id,
                                          ordermoney = a.ordermoney,//订单金额
                                          time = a.time,//销货日期
                                          salesmanagersetid = a.salesmanagersetid,//销售顾问
                                          salesname = c.Name,//销售顾问姓名
                                          salesid = a.refsalesmangerpersonid,//销售人员Id
                                          salemanagername = b.Name,//销售人员姓名
                                          salemanagerid = a.salesmanagersetid,//销售顾问Id
                                          attachmentid = d.Id,//附件Id
                                          attachmentname = d.FileName,//附件名称
                                          uploadtime = a.createtime.ToString("yyyy-MM-dd HH:mm:ss")//上传时间
                                      }).First();

                // An admin asking for an id with no order gets success with null data.
                return ResultData.Success(list);

            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "销售顾问订单上传单个查询");
                return e.Message;

            }

        }
        /// <summary>
        /// 修改保存
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("EditSalesUpload")]
        public object EditSalesUpload(SU_OrderUpload model)
        {
            try
            {
                //获取当前使用数据库对象
                var dbContext = AllCore.sqlContext;
                //只可修改本人可操作的单据
                if (!CanOperateOrder(GetIdPerson(), model.Id.ToString()))
                {
                    return ResultData.Fail("无权操作该单据!");
                }

                // Updateable matches the row by primary key and UpdateColumns writes only
                // ordermoney, refsalesmangerpersonid, salesmanagersetid and time, so createtime
                // and any other field sent by the client never reach the database.
                model.createtime = Convert.ToDateTime(model.createtime);
                //修改
                bool updateresult = dbContext.Updateable(model)
                                  .UpdateColumns(it => new {it.ordermoney, it.refsalesmangerpersonid,it.salesmanagersetid,it.time }).ExecuteCommand() > 0 ? true : false;
                //1、修改成功了
                if (updateresult)
                {
                    return ResultData.Success("修改成功!");
                }
                else
                {
                    // Zero affected rows, for example an id with no order, are reported as
                    // failure.
                    return ResultData.Fail("修改失败!");
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "销售顾问订单上传修改");
                return e.Message;
            }

        }

        /// <summary>
        /// 文件一个个下载（全部查找、效率低）  这个相对路径
        /// </summary>
        /// <param name="model">查询条件</param>
        /// <returns></returns>
        [HttpPost]
        [Route("SalesFileBatchDownLoad")]
        public object SalesFileBatchDownLoad(GetSalesUploadListModel model)
        {
            //设置文件格式
            Encoding gbk = Encoding.GetEncoding("gbk");
            // Sets SharpZipLib's process-wide default code page to GBK, so entry names with
            // Chinese characters are encoded in that code page for every archive built afterwards.
            ZipConstants.DefaultCodePage = gbk.CodePage;
            //获得一个随机编码用于文件命名
            var filename = Guid.NewGuid().ToString();
            //拿到文件流
            FileStream fileStream = System.IO.File.Create(AppDomain.CurrentDomain.BaseDirectory + "/UploadFiles/zip/" + filename + ".zip");
            //声明一个zip输出流对象
            ZipOutputStream zipStream = new ZipOutputStream(fileStream);
            // The GUID-named archive under UploadFiles/zip is created before the try, so a failure
            // creating it is not handled by this method's catch. Level 6 is a middle setting on
            // SharpZipLib's 0 to 9 scale.
            zipStream.SetLevel(6);
            try
            {
                // 获取当前使用数据库对象
                var dbContext = AllCore.sqlContext;
                //获取当前登录人的Id
                decimal personid = GetIdPerson();
                bool IsAdmin = DataControlMethod.GetIsAdmin(personid);
                // Same permission sources as CanOperateOrder, applied to a whole order query
                // instead of one order.
                var conditionalModels = DataControlMethod.ConvertDynamicPermissions(DataControlMethod.DynamicPermissions(User.Identity.Name, personid, 20, this, ref IsAdmin));
                var list = dbContext.Queryable<SU_OrderUpload>();

                //将条件说以后放入到这里即可
                if (!IsAdmin)
                {
                    // The queryable is narrowed in place: a non-admin with no permission
                    // conditions gets an always-false filter and thus no orders, otherwise only
                    // orders passing the conditions remain. Unlike CanOperateOrder, being the
                    // order's adviser or salesperson does not by itself include an order here.
                    list.WhereIF(conditionalModels.Count == 0, x => false).Where(conditionalModels);
                }

                //获取销售人员Id【员工姓名根据员工和员工姓名匹配/模糊查询】
                List<decimal> perssonidlist = dbContext.Queryable<OR_Person>().WhereIF(!string.IsNullOrEmpty(model.value) && model.value != "null", x => x.Name.Contains(model.value)).Select(X => X.Id).ToList();

                //查找出上传文件列表数据()
                List<string> orderidlist = list
                                        .WhereIF(!string.IsNullOrEmpty(model.value) && model.value != "null", a => perssonidlist.Contains(a.salesmanagersetid))
                                        .WhereIF(!string.IsNullOrEmpty(model.starttime) && !string.IsNullOrEmpty(model.endtime), a => Convert.ToDateTime(a.time) >= Convert.ToDateTime(model.starttime) && Convert.ToDateTime(a.time) <= Convert.ToDateTime(model.endtime))
                                        .WhereIF(model.saleid != null && model.saleid.Count > 0, a => model.saleid.Contains(a.refsalesmangerpersonid))
                                        .Select(a => SqlSugar.SqlFunc.ToString(a.Id)).ToList();
                //查找附件集合对象
                List<string> filepathlist = dbContext.Queryable<BA_Attachment>().Where(x => orderidlist.Contains(x.SourceId) && x.CodeBusinessType == "SalesOrder").Select(x => x.FilePath).ToList();
                // Orders were kept when salesmanagersetid is among those people, when time lies in
                // the inclusive starttime to endtime range if both are given, and when
                // refsalesmangerpersonid is in a non-empty saleid list. Each file is read whole
                // into memory with one Read call and becomes an entry named by its stored file
                // name and stamped with the current time; a missing file throws into the catch.
                foreach (string s in filepathlist)
                {
                    // 创建当前文件对象
                    FileStream fs = System.IO.File.OpenRead(AppDomain.CurrentDomain.BaseDirectory + s);
                    // 创建字节数组，用于暂存文件流
                    byte[] buffer = new byte[fs.Length];
                    // 将文件流读入到字节数组中
                    fs.Read(buffer, 0, buffer.Length);
                    //文件名
                    var fileshortname = Path.GetFileName(AppDomain.CurrentDomain.BaseDirectory + s);
                    // 创建Zip条目
                    ZipEntry entry = new ZipEntry(fileshortname);
                    // 设置条目信息
                    // 最后修改时间为当前时间
                    entry.DateTime = DateTime.Now;
                    // 文件大小
                    entry.Size = fs.Length;
                    // Size is taken from the source file before it is closed, and the entry is
                    // written from the buffer afterwards.
                    fs.Close();
                    // 将条目添加到Zip中
                    zipStream.PutNextEntry(entry);
                    // 写数据
                    zipStream.Write(buffer, 0, buffer.Length);
                }
                // Finish writes the zip central directory, and Close also closes the underlying
                // file stream, so the archive can be reopened for reading below.
                zipStream.Finish();
                zipStream.Close();
                //获取该文件名
                var shortname = Path.GetFileName(AppDomain.CurrentDomain.BaseDirectory + "/UploadFiles/zip/" + filename + ".zip");

                FileStream fs1 = new FileStream(AppDomain.CurrentDomain.BaseDirectory + "/UploadFiles/zip/" + filename + ".zip",
                FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, true);
                // The archive is streamed back under its GUID name and remains in the zip folder
                // after the response.
                return File(fs1, "application/octet-stream", shortname);
            }
            catch (Exception e)
            {
                // Closing releases the archive's file handle; errors here are returned through
                // ResultData.Fail rather than as a bare string.
                zipStream.Close();
                LogHelper.WriteLog(e.Message, "销售顾问订单上传附件批量下载");
                return ResultData.Fail(e.Message);


            }

        }
        /// <summary>
        /// 文件一个个下载（全部查找、效率低）  这个相对路径
        /// </summary>
        /// <param name="idlist">选中的单据Id</param>
        /// <returns></returns>
        [HttpPost]
        [Route("SalesFileBatchDownLoadSelected")]
        public object SalesFileBatchDownLoadSelected(selected idlist)
        {
            //设置文件格式
            Encoding gbk = Encoding.GetEncoding("gbk");
            // Same GBK code page and GUID-named archive setup as SalesFileBatchDownLoad, with the
            // archive again created outside the try.
            ZipConstants.DefaultCodePage = gbk.CodePage;
            //获得一个随机编码用于文件命名
            var filename = Guid.NewGuid().ToString();
            //拿到文件流
            FileStream fileStream = System.IO.File.Create(AppDomain.CurrentDomain.BaseDirectory + "/UploadFiles/zip/" + filename + ".zip");
            //声明一个zip输出流对象
            ZipOutputStream zipStream = new ZipOutputStream(fileStream);
            zipStream.SetLevel(6);
            try
            {
                // 获取当前使用数据库对象
                var dbContext = AllCore.sqlContext;
                //获取当前登录人的Id
                decimal personid = GetIdPerson();
                // Admins keep every requested id; for others each id goes through CanOperateOrder,
                // costing several queries per id, and ids it refuses are dropped silently.
                bool IsAdmin = DataControlMethod.GetIsAdmin(personid);
                //非管理员只下载本人可操作的单据
                idlist.idlist = idlist.idlist.Where(x => IsAdmin || CanOperateOrder(personid, x.ToString())).ToList();

                //查找附件集合对象
                List<string> filepathlist = dbContext.Queryable<BA_Attachment>().Where(x => idlist.idlist.Contains(Convert.ToInt64(x.SourceId)) && x.CodeBusinessType == "SalesOrder").Select(x => x.FilePath).ToList();
                // SourceId is converted to Int64 inside the query to match the kept ids; only
                // SalesOrder attachments of those orders are packed, each read whole and added as
                // in the filtered batch download.
                foreach (string s in filepathlist)
                {
                    // 创建当前文件对象
                    FileStream fs = System.IO.File.OpenRead(AppDomain.CurrentDomain.BaseDirectory + s);
                    // 创建字节数组，用于暂存文件流
                    byte[] buffer = new byte[fs.Length];
                    // 将文件流读入到字节数组中
                    fs.Read(buffer, 0, buffer.Length);
                    //文件名
                    var fileshortname = Path.GetFileName(AppDomain.CurrentDomain.BaseDirectory + s);
                    // 创建Zip条目
                    ZipEntry entry = new ZipEntry(fileshortname);
                    // 设置条目信息
                    // 最后修改时间为当前时间
                    entry.DateTime = DateTime.Now;
                    // 文件大小
                    entry.Size = fs.Length;
                    fs.Close();
                    // 将条目添加到Zip中
                    zipStream.PutNextEntry(entry);
                    // 写数据
                    zipStream.Write(buffer, 0, buffer.Length);
                }
                // Finish writes the central directory and Close releases the file so it can be
                // reopened for the response.
                zipStream.Finish();
                zipStream.Close();
                //获取该文件名
                var shortname = Path.GetFileName(AppDomain.CurrentDomain.BaseDirectory + "/UploadFiles/zip/" + filename + ".zip");

                FileStream fs1 = new FileStream(AppDomain.CurrentDomain.BaseDirectory + "/UploadFiles/zip/" + filename + ".zip",
                FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, true);
                // The archive is returned under its GUID name and stays in the zip folder
                // afterwards.
                return File(fs1, "application/octet-stream", shortname);
            }
            catch (Exception e)
            {
                // Closing releases the archive's file handle before the failure is logged and
                // returned through ResultData.Fail.
                zipStream.Close();
                LogHelper.WriteLog(e.Message, "销售顾问订单上传附件批量下载[选中]");
                return ResultData.Fail(e.Message);


            }

        }
    }
}
