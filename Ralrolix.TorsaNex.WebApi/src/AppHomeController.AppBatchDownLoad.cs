/*
 * Builds a zip of the current year's sales-order attachments for one person or that person's team
 * and returns it as a file download. The target person comes from the employee number in code,
 * after a CanViewPerson check, or else from the current user. An admin's team is every person;
 * anyone else's team comes from GetProjectLeaderNum. The matching orders are joined to their
 * SalesOrder attachments, and each file is copied into a GUID-named zip under UploadFiles/zip,
 * which is then reopened and streamed back. ChangeStr strips "NaN" from a string.
 */
using HH.Dingtalk.Core;
using HH.Project.Data;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Controllers;
using SqlSugar;

using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Mvc.Filters;

using Newtonsoft.Json;
using HH.Project.Utils.Log;
using ICSharpCode.SharpZipLib.Zip;


using Microsoft.AspNetCore.Mvc;

namespace Ralrolix.TorsaNex.WebApi
{
    public partial class AppHomeController : ControllerBase
    {



        /// <summary>
        /// App批量下载附件
        /// </summary>
        /// <param name="isteam">是否为团队,为团队：传y，不是团队：传n</param>
        /// <param name="code">
        /// 工号
        /// </param>
        [HttpGet("AppBatchDownLoad")]
        public object AppBatchDownLoad(string isteam, string code)
        {
            // The GBK code page set here makes SharpZipLib encode entry names in GBK so Chinese
            // file names survive. ZipConstants.DefaultCodePage is static, so this affects every
            // zip written in the process.
            Encoding thisEnCoding = Encoding.GetEncoding("gbk");
            ICSharpCode.SharpZipLib.Zip.ZipConstants.DefaultCodePage = thisEnCoding.CodePage;

            // A new GUID per request gives each download its own archive file, so concurrent calls
            // do not write to the same zip.
            string zipFileId = Guid.NewGuid().ToString();
            FileStream ZipFileStream = System.IO.File.Create(AppDomain.CurrentDomain.BaseDirectory + "/UploadFiles/zip/" + zipFileId + ".zip");


            // By default the zip stream owns ZipFileStream, so closing _ZipOutputStream on each
            // exit path also releases the file handle.
            ZipOutputStream _ZipOutputStream = new ZipOutputStream(ZipFileStream);
            _ZipOutputStream.SetLevel(6);//设置压缩级别
            try
            {
                var db = AllCore.sqlContext;

                var basicSUOrder = db.Queryable<HH.Project.Dtos.世达.SU_OrderUpload>();

                decimal personid = 0m;
                // The literal string "null" is treated the same as a missing code.
                if (!string.IsNullOrEmpty(code) && code != "null")
                {
                    // An unknown employee number leaves personid at 0, and that 0 is what
                    // CanViewPerson receives.
                    personid = db.Queryable<OR_Person>().Where(x => x.PsnNum == code).First()?.Id ?? 0;
                    //非管理员只可下载本人及所带人员的附件
                    if (!CanViewPerson(personid))
                    {
                        _ZipOutputStream.Close();
                        return ResultData.Fail("无权下载该人员的附件!");
                    }
                }
                else
                {
                    // When no code is given, the current user's own id is used and no permission
                    // check is made.
                    personid = GetIdPerson();//获取当前用户的id
                }

                LogHelper.WriteLog(personid.ToString(), "OP");

                //当前登录人是否为管理员
                List<decimal> personlist = new List<decimal>();
                // Admin status is checked for the resolved person, which is not always the
                // logged-in user.
                var isadmin = HH.Project.Data.DataControlMethod.GetIsAdmin(personid);
                if (isadmin)
                {
                    personlist = db.Queryable<OR_Person>().Select(x => x.Id).ToList();
                }
                else
                {
                    personlist = HH.Project.Data.DataControlMethod.GetProjectLeaderNum(personid);
                }

                ISugarQueryable<HH.Project.Dtos.世达.SU_OrderUpload> requestOrders = null;
                //判断是不是团队
                if (isteam.ToLower() == "y")
                {
                    requestOrders = basicSUOrder.Where(x => personlist.Contains(x.refsalesmangerpersonid));
                }
                else
                {
                    requestOrders = basicSUOrder.Where(x => x.refsalesmangerpersonid == personid);
                }

                // The order's time is formatted as a four-digit year and compared with the current
                // year, so only this year's orders are kept.
                var orderids = requestOrders.Where(x=>(SqlFunc.ToDate(x.time).ToString("yyyy"))== DateTime.Now.ToString("yyyy")).Select(x => x.Id).ToList();

                // The left join to BA_Attachment yields a null FilePath for an order without
                // attachments and one row per attachment for an order with several.
                var list = db.Queryable<SU_OrderUpload>().LeftJoin<OR_Person>((a, b) => a.refsalesmangerpersonid == b.Id)
                                                         .LeftJoin<OR_Person>((a, b, c) => a.salesmanagersetid == c.Id)
                                                         .LeftJoin<BA_Attachment>((a, b, c, d) => SqlFunc.ToString(a.Id) == d.SourceId && d.CodeBusinessType == "SalesOrder")
                                                         .Where(a => orderids.Contains(a.Id))
                                                         .Select((a, b, c, d) => d.FilePath).ToList();

                foreach (var itemfile in list)
                {
                    //没有附件的订单
                    if (itemfile == null)
                    {
                        continue;
                    }
                    // FilePath is stored relative to the application base directory.
                    FileStream file = System.IO.File.OpenRead(AppDomain.CurrentDomain.BaseDirectory + itemfile);
                    byte[] buffer = new byte[file.Length];
                    file.Read(buffer, 0, buffer.Length);
                    // Only the bare file name is used as the entry name, so the archive has no
                    // folders.
                    string name = Path.GetFileName(AppDomain.CurrentDomain.BaseDirectory + itemfile);
                    var entry = new ZipEntry(name)
                    {
                        DateTime = DateTime.Now,
                        Size = file.Length,
                    };
                    file.Close();
                    _ZipOutputStream.PutNextEntry(entry);
                    _ZipOutputStream.Write(buffer, 0, buffer.Length);
                }
                // Finish writes the zip's central directory, and it must run before the file is
                // reopened, or the download would not be a readable archive.
                _ZipOutputStream.Finish();
                _ZipOutputStream.Close();


                var name1 = Path.GetFileName(AppDomain.CurrentDomain.BaseDirectory + "/UploadFiles/zip/" + zipFileId + ".zip");
                FileStream file1 = new FileStream(AppDomain.CurrentDomain.BaseDirectory + "/UploadFiles/zip/" + zipFileId + ".zip", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, true);

                // The FileStreamResult disposes file1 once the response has been sent.
                return File(file1, "application/octet-stream", name1);

            }
            catch (Exception ex)
            {
                // On failure the stream is closed, and the exception message is logged and also
                // returned to the caller.
                _ZipOutputStream.Close();

                LogHelper.WriteLog(ex.Message, "App批量下载附件");
                return ResultData.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Every occurrence is removed, for example "12NaN" becomes "12".
        /// </summary>
        private string ChangeStr(string value)
        {
            if (value.Contains("NaN"))
            {
                return value.Replace("NaN", "");
            }
            return value;
        }
    }
}
