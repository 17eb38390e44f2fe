/*
 * Imports and exports yearly per-month PD figures for customers through Excel files. The two
 * upload actions differ only in the customer type name they look up, their error log label and the
 * log Type (1 or 2). Each saves the workbook, reads its first sheet into InputYeartStartPDModel
 * rows, then inserts FU_YearStartPD rows and one FU_YearStartPDLog row. The download action lists
 * customers of one type and business division and fills a month template with each customer's
 * stored figure for that month. GetIdPerson supplies the caller's person id to all three actions,
 * and MonthContrast supplies the property name that the export reads by reflection.
 */
using HH.Dingtalk.Core;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils;
using HH.Project.Utils.ExportExcel;
using HH.Project.Utils.ExportExcel.ExportExcelCore;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.RF.Dtos.FollowUpDto;
using Ralrolix.RF.WebApi.Template_Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Ralrolix.RF.WebApi
{

    [Route("api/FollowUp")]
    [ApiController]
    [HHAuthIdentity]
    public partial class FollowUpController : ControllerBase
    {
        /// <summary>
        /// Maps the signed-in identity name to an OR_Person id by matching PsnNum. If no person
        /// matches, FirstOrDefault on the empty list gives decimal 0, so callers go on with id 0
        /// rather than failing.
        /// </summary>
        public decimal GetIdPerson()
        {
            // Every action in this controller uses this same shared context object rather than
            // opening its own.
            var db = AllCore.sqlContext;
            //根据Token获取DingingID
            var dingtalkUserId = User.Identity.Name;
            // PsnNum is not assumed unique: all matching ids are fetched and only the first one is
            // kept.
            var idPersonList = db.Queryable<OR_Person>().Where(x => x.PsnNum == dingtalkUserId).Select(x => x.Id).ToList();
            return idPersonList.FirstOrDefault();
        }

        /// <summary>
        /// 月份匹配
        /// </summary>
        /// <param name="yearMonth">年月</param>
        /// <returns></returns>
        private string MonthContrast(string yearMonth)
        {
            // Stays empty if the input has no "-01" to "-12" part, and the caller then gets an
            // empty property name back.
            string MonthPD = "";

            // The checks run in sequence without else, so a later match overwrites an earlier one.
            // Example: "2021-03" matches only "-03" and yields "MarPD".
            if (yearMonth.Contains("-01"))
            {
                MonthPD = "JanPD";
            }
            if (yearMonth.Contains("-02"))
            {
                MonthPD = "FebPD";
            }
            if (yearMonth.Contains("-03"))
            {
                MonthPD = "MarPD";
            }
            if (yearMonth.Contains("-04"))
            {
                MonthPD = "AprPD";
            }
            if (yearMonth.Contains("-05"))
            {
                MonthPD = "MayPD";
            }
            if (yearMonth.Contains("-06"))
            {
                MonthPD = "JunPD";
            }
            if (yearMonth.Contains("-07"))
            {
                MonthPD = "JulPD";
            }
            if (yearMonth.Contains("-08"))
            {
                MonthPD = "AugPD";
            }
            if (yearMonth.Contains("-09"))
            {
                // The September name is "SeptPD", not "SepPD", because the result must equal the
                // FU_YearStartPD property name that the export reads by reflection.
                MonthPD = "SeptPD";
            }
            if (yearMonth.Contains("-10"))
            {
                MonthPD = "OctPD";
            }
            if (yearMonth.Contains("-11"))
            {
                MonthPD = "NovPD";
            }
            if (yearMonth.Contains("-12"))
            {
                MonthPD = "DecPD";
            }

            // Callers pass a string already formatted as yyyy-MM, so one of the twelve branches
            // always matches for them.
            return MonthPD;
        }
        /// <summary>
        /// 月份匹配 new
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> NewMonthContrast()
        {
            // Builds a new map on each call, keyed only by the twelve months of 2021, from
            // "yyyy-MM" to a short month name.
            Dictionary<string, string> MnthDic = new Dictionary<string, string>();
            MnthDic.Add("2021-01", "Jan");
            MnthDic.Add("2021-02", "Feb");
            MnthDic.Add("2021-03", "Mar");
            MnthDic.Add("2021-04", "Apr");
            MnthDic.Add("2021-05", "May");
            MnthDic.Add("2021-06", "Jun");
            MnthDic.Add("2021-07", "Jul");
            MnthDic.Add("2021-08", "Aug");
            // The month names keep the same "Sept" spelling as the PD property names.
            MnthDic.Add("2021-09", "Sept");
            MnthDic.Add("2021-10", "Oct");
            MnthDic.Add("2021-11", "Nov");
            MnthDic.Add("2021-12", "Dec");
            return MnthDic;
        }


        #region 分销商 && 经销商 排名
        /// <summary>
        /// 导入_年度排名_分销商
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("InputYearMonthPD_fen")]
        public object InputYearMonthPD_fen(IFormFile file)
        {
            // Any exception in parsing, converting or inserting is caught below, logged with its
            // full text and returned as a failure result carrying its message.
            try
            {
                //判断文件大小
                if (file.Length > 0)
                {
                    // The stored copy keeps the uploaded extension but gets a new GUID name, so
                    // uploads with the same name cannot overwrite each other.
                    string expName = Path.GetExtension(file.FileName);
                    //新建文件名
                    string newFileName = Guid.NewGuid().ToString() + expName;
                    var uploadDir = "/ImportData";    //设置文件上传的目录
                    // The folder sits under the application base directory and is created on first
                    // use.
                    var filePath = AppDomain.CurrentDomain.BaseDirectory + uploadDir;
                    if (!Directory.Exists(filePath)) //如果该路径不存在目录
                    {
                        Directory.CreateDirectory(filePath);
                    }
                    string path = filePath + "/" + newFileName;   //新建文件路径
                    using (FileStream fs = new FileStream(path, FileMode.Create))
                    {
                        file.CopyTo(fs);//保存文件到目录
                    }
                    // The saved copy is read fully into memory so the workbook can be parsed from
                    // a MemoryStream once the file handle is closed.
                    FileStream inputStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                    byte[] buffer = new byte[inputStream.Length];
                    inputStream.Read(buffer, 0, buffer.Length);
                    inputStream.Close();
                    MemoryStream stream = new MemoryStream(buffer);
                    // Registers the .NET code-page encodings, which are not available by default,
                    // before the spreadsheet engine opens the workbook.
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    ExcelEngine excelEngine = new ExcelEngine();
                    //打开Excel
                    IWorkbook workbook = excelEngine.Excel.Workbooks.Open(stream);
                    //取出第一个工作表页
                    IWorksheet sheet1 = workbook.Worksheets[0];
                    //新建一个列表对象存储导入的数据
                    var List = new List<InputYeartStartPDModel>();
                    //遍历表中所有的行，将导入的数据进行存储
                    for (int i = 2; i <= sheet1.Rows.Length; i++)
                    {
                        var model = new InputYeartStartPDModel()
                        {
                            customerCode = sheet1[i, 1].DisplayText.Trim(),
                            customerName = sheet1[i, 2].DisplayText.Trim(),
                            year = sheet1[i, 3].DisplayText.Trim(),
                            JanPD = sheet1[i, 4].DisplayText.Trim(),
                            FebPD = sheet1[i, 5].DisplayText.Trim(),
                            MarPD = sheet1[i, 6].DisplayText.Trim(),
                            AprPD = sheet1[i, 7].DisplayText.Trim(),
                            MayPD = sheet1[i, 8].DisplayText.Trim(),
                            JunPD = sheet1[i, 9].DisplayText.Trim(),
                            JulPD = sheet1[i, 10].DisplayText.Trim(),
                            AugPD = sheet1[i, 11].DisplayText.Trim(),
                            SeptPD = sheet1[i, 12].DisplayText.Trim(),
                            OctPD = sheet1[i, 13].DisplayText.Trim(),
                            NovPD = sheet1[i, 14].DisplayText.Trim(),
                            DecPD = sheet1[i, 15].DisplayText.Trim(),
                        };
                        // Rows with a blank customer code are skipped, which drops trailing empty
                        // rows. Any other blank cell is kept and handled later.
                        if (model.customerCode != "")
                        {
                            List.Add(model);
                        }
                    }
                    //文件上传成功后删除文件及数据
                    System.IO.File.Delete(path);
                    #region 基础数据 增加操作人、操作时间、字典表查询
                    var db = AllCore.sqlContext;
                    // Creator id and name come from the caller's identity. An unknown caller gives
                    // id 0 and an empty name, and the import still continues.
                    var idPerson = this.GetIdPerson();
                    var Create = db.Queryable<OR_Person>().First(f => f.Id == idPerson)?.Name ?? "";
                    // The customer type id for this endpoint comes from the dictionary entry named
                    // "分销/直供" with description "客户类型". It is 0m if that entry is missing.
                    var FXSType = db.Queryable<BA_SysEnType>().First(f => f.Name == "分销/直供" && f.Describe == "客户类型")?.Id ?? 0m;
                    // One timestamp is taken and shared by all data rows and the log row of this
                    // import.
                    DateTime CreateTime = DateTime.Now;
                    #endregion

                    var FU_YearStartPDs = new List<FU_YearStartPD>();
                    foreach (var item in List)
                    {
                        FU_YearStartPDs.Add(new FU_YearStartPD()
                        {
                            IdCreater = idPerson,
                            Creater = Create,
                            CreateTime = CreateTime,
                            IdCustomer = db.Queryable<CUS_Customer>().First(f => f.CusCode == item.customerCode).Id,
                            CustomerCode = item.customerCode,
                            CustomerName = item.customerName,
                            CustomerTypeId = FXSType,
                            Year = Convert.ToDecimal(item.year),
                            JanPD = string.IsNullOrWhiteSpace(item.JanPD) ? 0 : Convert.ToDecimal(item.JanPD),
                            FebPD = string.IsNullOrWhiteSpace(item.FebPD) ? 0 : Convert.ToDecimal(item.FebPD),
                            MarPD = string.IsNullOrWhiteSpace(item.MarPD) ? 0 : Convert.ToDecimal(item.MarPD),
                            AprPD = string.IsNullOrWhiteSpace(item.AprPD) ? 0 : Convert.ToDecimal(item.AprPD),
                            MayPD = string.IsNullOrWhiteSpace(item.MayPD) ? 0 : Convert.ToDecimal(item.MayPD),
                            JunPD = string.IsNullOrWhiteSpace(item.JunPD) ? 0 : Convert.ToDecimal(item.JunPD),
                            JulPD = string.IsNullOrWhiteSpace(item.JulPD) ? 0 : Convert.ToDecimal(item.JulPD),
                            AugPD = string.IsNullOrWhiteSpace(item.AugPD) ? 0 : Convert.ToDecimal(item.AugPD),
                            SeptPD = string.IsNullOrWhiteSpace(item.SeptPD) ? 0 : Convert.ToDecimal(item.SeptPD),
                            OctPD = string.IsNullOrWhiteSpace(item.OctPD) ? 0 : Convert.ToDecimal(item.OctPD),
                            NovPD = string.IsNullOrWhiteSpace(item.NovPD) ? 0 : Convert.ToDecimal(item.NovPD),
                            DecPD = string.IsNullOrWhiteSpace(item.DecPD) ? 0 : Convert.ToDecimal(item.DecPD),
                        });
                    }
                    // All rows go in as one batch insert. The returned affected count is the only
                    // measure of success.
                    var InsertNum = db.Insertable(FU_YearStartPDs).ExecuteCommand();
                    if (InsertNum > 0)     //导入成功
                    {
                        var FU_YearStartPDLog = new FU_YearStartPDLog()
                        {
                            IdCreater = idPerson,
                            Creater = Create,
                            CreateTime = CreateTime,
                            Type = 1
                        };
                        int RES = db.Insertable(FU_YearStartPDLog).ExecuteCommand();
                        if (RES > 0)
                        {
                            return ResultData.Success("导入成功！");
                        }
                        else
                        {
                            // The data rows are already inserted at this point, so a retry after
                            // this message would insert them a second time.
                            return ResultData.Fail($"导入成功,但保存导入日志失败！");
                        }
                    }
                    else
                    {
                        return ResultData.Fail($"导入失败！");
                    }
                }
                else
                {
                    return ResultData.Fail("请选择要导入的Excel文件");
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.ToString(), "分销商年初PD数据导入 报错");
                return ResultData.Fail(ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// 导入_年度排名_经销商
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("InputYearMonthPD_jing")]
        public object InputYearMonthPD_jing(IFormFile file)
        {
            // Same flow as InputYearMonthPD_fen. Only the customer type lookup, the log Type and
            // the error log label differ.
            try
            {
                //判断文件大小
                if (file.Length > 0)
                {
                    string expName = Path.GetExtension(file.FileName);
                    //新建文件名
                    string newFileName = Guid.NewGuid().ToString() + expName;
                    var uploadDir = "/ImportData";    //设置文件上传的目录
                    var filePath = AppDomain.CurrentDomain.BaseDirectory + uploadDir;
                    if (!Directory.Exists(filePath)) //如果该路径不存在目录
                    {
                        Directory.CreateDirectory(filePath);
                    }
                    string path = filePath + "/" + newFileName;   //新建文件路径
                    using (FileStream fs = new FileStream(path, FileMode.Create))
                    {
                        file.CopyTo(fs);//保存文件到目录
                    }
                    // As in the distributor import, the saved file is read back fully into memory
                    // before the workbook is opened.
                    FileStream inputStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                    byte[] buffer = new byte[inputStream.Length];
                    inputStream.Read(buffer, 0, buffer.Length);
                    inputStream.Close();
                    MemoryStream stream = new MemoryStream(buffer);
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    ExcelEngine excelEngine = new ExcelEngine();
                    //打开Excel
                    IWorkbook workbook = excelEngine.Excel.Workbooks.Open(stream);
                    //取出第一个工作表页
                    IWorksheet sheet1 = workbook.Worksheets[0];
                    //新建一个列表对象存储导入的数据
                    var List = new List<InputYeartStartPDModel>();
                    //遍历表中所有的行，将导入的数据进行存储
                    for (int i = 2; i <= sheet1.Rows.Length; i++)
                    {
                        var model = new InputYeartStartPDModel()
                        {
                            customerCode = sheet1[i, 1].DisplayText.Trim(),
                            customerName = sheet1[i, 2].DisplayText.Trim(),
                            year = sheet1[i, 3].DisplayText.Trim(),
                            JanPD = sheet1[i, 4].DisplayText.Trim(),
                            FebPD = sheet1[i, 5].DisplayText.Trim(),
                            MarPD = sheet1[i, 6].DisplayText.Trim(),
                            AprPD = sheet1[i, 7].DisplayText.Trim(),
                            MayPD = sheet1[i, 8].DisplayText.Trim(),
                            JunPD = sheet1[i, 9].DisplayText.Trim(),
                            JulPD = sheet1[i, 10].DisplayText.Trim(),
                            AugPD = sheet1[i, 11].DisplayText.Trim(),
                            SeptPD = sheet1[i, 12].DisplayText.Trim(),
                            OctPD = sheet1[i, 13].DisplayText.Trim(),
                            NovPD = sheet1[i, 14].DisplayText.Trim(),
                            DecPD = sheet1[i, 15].DisplayText.Trim(),
                        };
                        if (model.customerCode != "")
                        {
                            List.Add(model);
                        }
                    }
                    //文件上传成功后删除文件及数据
                    System.IO.File.Delete(path);
                    #region 基础数据 增加操作人、操作时间、字典表
                    var db = AllCore.sqlContext;
                    var idPerson = this.GetIdPerson();
                    var Create = db.Queryable<OR_Person>().First(f => f.Id == idPerson)?.Name ?? "";
                    // The customer type here is the "渠道" dictionary entry. It is 0m if that entry
                    // is missing.
                    var Type = db.Queryable<BA_SysEnType>().First(f => f.Name == "渠道" && f.Describe == "客户类型")?.Id ?? 0m;
                    DateTime CreateTime = DateTime.Now;
                    #endregion
                    var FU_YearStartPDs = new List<FU_YearStartPD>();
                    foreach (var item in List)
                    {
                        FU_YearStartPDs.Add(new FU_YearStartPD()
                        {
                            IdCreater = idPerson,
                            Creater = Create,
                            CreateTime = CreateTime,
                            IdCustomer = db.Queryable<CUS_Customer>().First(f => f.CusCode == item.customerCode).Id,
                            CustomerCode = item.customerCode,
                            CustomerName = item.customerName,
                            CustomerTypeId = Type,
                            Year = Convert.ToDecimal(item.year),
                            JanPD = string.IsNullOrWhiteSpace(item.JanPD) ? 0 : Convert.ToDecimal(item.JanPD),
                            FebPD = string.IsNullOrWhiteSpace(item.FebPD) ? 0 : Convert.ToDecimal(item.FebPD),
                            MarPD = string.IsNullOrWhiteSpace(item.MarPD) ? 0 : Convert.ToDecimal(item.MarPD),
                            AprPD = string.IsNullOrWhiteSpace(item.AprPD) ? 0 : Convert.ToDecimal(item.AprPD),
                            MayPD = string.IsNullOrWhiteSpace(item.MayPD) ? 0 : Convert.ToDecimal(item.MayPD),
                            JunPD = string.IsNullOrWhiteSpace(item.JunPD) ? 0 : Convert.ToDecimal(item.JunPD),
                            JulPD = string.IsNullOrWhiteSpace(item.JulPD) ? 0 : Convert.ToDecimal(item.JulPD),
                            AugPD = string.IsNullOrWhiteSpace(item.AugPD) ? 0 : Convert.ToDecimal(item.AugPD),
                            SeptPD = string.IsNullOrWhiteSpace(item.SeptPD) ? 0 : Convert.ToDecimal(item.SeptPD),
                            OctPD = string.IsNullOrWhiteSpace(item.OctPD) ? 0 : Convert.ToDecimal(item.OctPD),
                            NovPD = string.IsNullOrWhiteSpace(item.NovPD) ? 0 : Convert.ToDecimal(item.NovPD),
                            DecPD = string.IsNullOrWhiteSpace(item.DecPD) ? 0 : Convert.ToDecimal(item.DecPD),
                        });
                    }
                    // Nothing is inserted when any row fails earlier, because the batch insert
                    // only runs after every row has been built.
                    var InsertNum = db.Insertable(FU_YearStartPDs).ExecuteCommand();
                    if (InsertNum > 0)     //导入成功
                    {
                        var FU_YearStartPDLog = new FU_YearStartPDLog()
                        {
                            IdCreater = idPerson,
                            Creater = Create,
                            CreateTime = CreateTime,
                            Type = 2
                        };
                        int RES = db.Insertable(FU_YearStartPDLog).ExecuteCommand();
                        if (RES > 0)
                        {
                            return ResultData.Success("导入成功！");
                        }
                        else
                        {
                            return ResultData.Fail($"导入成功,但保存导入日志失败！");
                        }
                    }
                    else
                    {
                        return ResultData.Fail($"导入失败！");
                    }
                }
                else
                {
                    return ResultData.Fail("请选择要导入的Excel文件");
                }
            }
            catch (Exception ex)
            {
                // The full exception text goes to the log, while the caller gets only the message.
                LogHelper.WriteLog(ex.ToString(), "经销商年初PD数据导入 报错");
                return ResultData.Fail(ex.Message);
            }
        }


        #region 增加月度导入模板
        /// <summary>
        /// 模板导出
        /// </summary>
        /// <param name="month">日期 (默认当前月份)</param>
        /// <param name="buId">当前登录人所属事业部ID</param>
        /// <param name="type">事业部 1 分销/直供  2渠道</param>
        [HttpGet]
        [Route("ExportMonthInputTemplate")]
        public object ExportMonthInputTemplate(string month, string buId, string type)
        {
            try
            {
                // Normalises any parseable date to yyyy-MM, so "2021-3-15" becomes "2021-03". A
                // value that cannot be parsed, or a missing one, throws into the catch.
                month = Convert.ToDateTime(month).ToString("yyyy-MM");
                var db = AllCore.sqlContext;
                #region 获取登录人ID
                // The caller's person id is looked up here but not used further in this action.
                var idPerson = this.GetIdPerson();
                #endregion
                // Every stored year-start row is loaded once and then searched in memory for each
                // customer, instead of running one query per customer.
                var yearStartPDList = db.Queryable<FU_YearStartPD>().ToList();
                // Only "1" and "2" map to a type name. Any other value gives an empty name, and
                // the template file name below is also empty.
                var typeName = type == "1" ? "分销/直供" : type == "2" ? "渠道" : "";
                var idType = db.Queryable<BA_SysEnType>().First(f => f.Name == typeName && f.Describe == "客户类型")?.Id ?? 0m;
                // Customers are selected by type id and by business division, where buId is
                // converted to a decimal for the comparison.
                var RelationIDs = db.Queryable<CUS_Customer>().Where(w => w.CustomerTypeId == idType && w.BusinessDivision == Convert.ToDecimal(buId)).Select(s => s.Id).ToList();

                // Example: "2021-03" gives "MarPD", the FU_YearStartPD property read below for
                // every customer.
                string MonthPD = MonthContrast(month);
                var listData = new List<Template_MonthInput.Sheet1.Item>();
                foreach (var item in RelationIDs)
                {
                    var idcust = item;
                    var Customer = db.Queryable<CUS_Customer>().First(f => f.Id == idcust);
                    // Matches on customer id and on the year of the requested month. If several
                    // rows match, for example from repeated imports, the first one found wins.
                    var yearStartPD = yearStartPDList.FirstOrDefault(f => f.IdCustomer == idcust && f.Year == Convert.ToDateTime(month).Year);

                    listData.Add(new Template_MonthInput.Sheet1.Item()
                    {
                        customerCode = Customer?.CusCode ?? "",
                        customerName = Customer?.CompanyName ?? "",
                        month = month,
                        monthPD = yearStartPD == null ? "" : yearStartPD.GetType().GetProperty(MonthPD).GetValue(yearStartPD)?.ToString(),
                        shiji = "",
                        stock = typeName == "分销/直供" ? "" : null,
                        wenti = "",
                        duiche = "",
                        time = "",
                        person = ""
                    });
                }
                // Serial numbers are assigned after the list is complete, so they run 1 to N in
                // customer-id query order.
                for (int i = 0; i < listData.Count; i++)
                {
                    listData[i].SN = (i + 1).ToString();
                }
                var sheet = new Template_MonthInput.Sheet1() { ListData = listData };
                string Type = type == "1" ? "分销商" : type == "2" ? "经销商" : "";
                // The template file is picked by type and loaded from Template_Files under the
                // application base directory.
                string Template = type == "1" ? "Template_MonthInput_Fen.xlsx" : type == "2" ? "Template_MonthInput_Jing.xlsx" : "";
                #region 模板渲染
                // The download file name and the sheet name both combine the type label and the
                // month, for example "分销商月度导入模板_2021-03.xlsx".
                var export = new ExportExcelAbs($"{Type}月度导入模板_{month}.xlsx", $"{AppDomain.CurrentDomain.BaseDirectory}Template_Files/{Template}");
                export.AddSheet<Template_MonthInput.Sheet1>(sheet, $"{Type}月度导入模板_{month}");
                var stream = export.ExportExcel();
                // The workbook is returned as a generic binary download rather than as a
                // ResultData object.
                return File(stream, "application/octet-stream", $"{Type}月度导入模板_{month}.xlsx");
                #endregion
            }
            catch (Exception ex)
            {
                // Unlike the import actions, only the exception message is logged here, not the
                // full stack trace.
                LogHelper.WriteLog(ex.Message, "导出 月度导入模板");
                return AppBase.Dtos.ResDtos.ResultData.Fail(ex.Message);
            }
        }
        #endregion

    }
}
