/*
 * Receives uploaded Excel workbooks through three POST actions and turns the rows of the first
 * worksheet into FU_MonthInput records saved with SqlSugar. Each action writes the upload to a
 * GUID-named file under ImportData in the application base directory. It reads that file back into
 * memory, opens it with Syncfusion XlsIO and deletes the file once the rows are read. Rows start
 * at the second line and are kept only when their customer code cell is non-blank, and customer
 * codes and staff numbers are resolved to ids through CUS_Customer and OR_Person. The two monthly
 * imports also write one FU_MonthInputLog entry after a successful insert, while the yearly import
 * expands each row into twelve monthly records.
 */
using HH.Dingtalk.Core;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.RF.Dtos;
using Ralrolix.RF.Dtos.FollowUpDto;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Text;

namespace Ralrolix.RF.WebApi
{
    public partial class FollowUpController : ControllerBase
    {

        /// <summary>
        /// Imports the template that has a stock column. Columns 1 to 12 hold SN, customerCode,
        /// customerName, month, monthPD, monthReality, stock, question, measure, finishTime, userid
        /// and person, so the person header is expected in column 12.
        /// </summary>
        [HttpPost, Route("InputMonthPD_fen")]
        public object InputMonthPD_fen(IFormFile file)
        {

            try
            {
                LogHelper.WriteLog("分销商 月度数据导入", "OP");



                // A zero-length upload skips all file and database work and falls through to the
                // final failure message.
                if (file.Length > 0)
                {
                    //依据路径，把需要的数据分割出来  2：.jpg  
                    string fileEx = Path.GetExtension(file.FileName);

                    // A fresh GUID name keeps simultaneous uploads from writing to the same file,
                    // while the uploaded file's extension is kept.
                    string filename = Guid.NewGuid() + fileEx;//Guid.NewGuid()为GUID获取的一串随机数  

                    var localFilePath = AppDomain.CurrentDomain.BaseDirectory;

                    var dockerFilePath = localFilePath + "/ImportData";


                    //如果上传文件目录不存在，那么就创建这个目录  
                    if (!Directory.Exists(dockerFilePath))
                    {
                        Directory.CreateDirectory(dockerFilePath);
                    }

                    var serverDirPath = dockerFilePath + "/" + filename;

                    using (FileStream fs = new FileStream(serverDirPath, FileMode.Create))
                    {
                        file.CopyTo(fs);
                    }


                    // Reading the saved file into a byte array lets the workbook be parsed from
                    // memory, so the disk copy can be deleted later without the workbook still
                    // depending on it.
                    FileStream Filestream = new FileStream(serverDirPath, FileMode.Open, FileAccess.Read, FileShare.Read);

                    byte[] bytes = new byte[Filestream.Length];//创建Byte数组;   

                    Filestream.Read(bytes, 0, bytes.Length);

                    Filestream.Close();

                    Stream stream = new MemoryStream(bytes);                                //文件流

                    // Makes code-page encodings available, which .NET Core does not include by
                    // default; older binary workbooks can depend on them when opened.
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                    ExcelEngine excelEngine = new ExcelEngine();
                    IWorkbook workbook = excelEngine.Excel.Workbooks.Open(stream);
                    IWorksheet worksheet = workbook.Worksheets[0];



                    #region 文件校验
                    // Cells are addressed as (row, column) starting at 1, so this reads header row
                    // 1. Both trimmed headers must match, or the request is rejected before any
                    // row is read.
                    var check1 = worksheet[1, 3].DisplayText.Trim();
                    var check2 = worksheet[1, 12].DisplayText.Trim();
                    if (check1 != "分销商名称" || check2 != "责任人")
                        return ResultData.Fail("导入模板错误，请使用页面导出的模板导入数据！");
                    #endregion


                    LogHelper.WriteLog("123", "OP");



                    //excel拼接成对象
                    List<InputMonthPD_fenModel> list = new List<InputMonthPD_fenModel>();
                    // Starts below the header and runs through the last row that Rows reports. A
                    // row whose customer code is blank, such as a trailing empty line, is dropped,
                    // while its other cells may be blank.
                    for (int i = 2; i <= worksheet.Rows.Length; i++)
                    {
                        InputMonthPD_fenModel model = new InputMonthPD_fenModel()
                        {
                            SN = worksheet[i, 1].DisplayText.Trim(),
                            customerCode = worksheet[i, 2].DisplayText.Trim(),
                            customerName = worksheet[i, 3].DisplayText.Trim(),
                            month = worksheet[i, 4].DisplayText.Trim(),
                            monthPD = worksheet[i, 5].DisplayText.Trim(),
                            monthReality = worksheet[i, 6].DisplayText.Trim(),
                            stock = worksheet[i, 7].DisplayText.Trim(),
                            question = worksheet[i, 8].DisplayText.Trim(),
                            measure = worksheet[i, 9].DisplayText.Trim(),
                            finishTime = worksheet[i, 10].DisplayText.Trim(),
                            userid = worksheet[i, 11].DisplayText.Trim(),
                            person = worksheet[i, 12].DisplayText.Trim(),
                        };
                        if (model.customerCode != "")
                            list.Add(model);
                    }


                    // Only the in-memory list is used from here on, so the temporary upload can be
                    // removed.
                    System.IO.File.Delete(serverDirPath);



                    var db = AllCore.sqlContext;

                    // The caller's id from GetIdPerson is stamped as creator on every record and
                    // on the log entry.
                    var idPerson = GetIdPerson();

                    // Falls back to an empty name when no person has that id.
                    string userName = db.Queryable<OR_Person>().First(f => f.Id == idPerson)?.Name ?? "";

                    // Loaded once so that each row's staff number is matched in memory. A number
                    // with no match stores IdPerson 0.
                    var userList = db.Queryable<OR_Person>().ToList();//系统员工名称

                    // One timestamp is shared by every record and the log entry of this import, so
                    // they all carry the same CreateTime.
                    DateTime dt = DateTime.Now;                 //导入时间


                    List<FU_MonthInput> inputList = new List<FU_MonthInput>();
                    foreach (var item in list)
                    {
                        // Each customer code is queried per row and becomes 0 when unknown. A
                        // blank amount cell stores 0, and "12.5" stores 12.5. A non-numeric cell
                        // such as "abc" makes Convert.ToDecimal throw, so the import ends in the
                        // catch block before the insert, and nothing is saved.
                        inputList.Add(new FU_MonthInput()
                        {
                            IdCreater = idPerson,
                            Creater = userName,
                            CreateTime = dt,
                            IdCustomer = db.Queryable<CUS_Customer>().First(f => f.CusCode == item.customerCode)?.Id ?? 0,
                            YearMonth = item.month,
                            MonthPD = string.IsNullOrWhiteSpace(item.monthPD) ? 0 : Convert.ToDecimal(item.monthPD),
                            MonthReality = string.IsNullOrWhiteSpace(item.monthReality) ? 0 : Convert.ToDecimal(item.monthReality),
                            Stock = string.IsNullOrWhiteSpace(item.stock) ? 0 : Convert.ToDecimal(item.stock),
                            Question = item.question,
                            Measure = item.measure,
                            FinishTime = item.finishTime,
                            IdPerson = userList.FirstOrDefault(f => f.PsnNum == item.userid)?.Id ?? 0,
                        });
                    }
                    // ExecuteCommand returns the affected row count, and the log entry is written
                    // only when that count is positive.
                    var importFlg = db.Insertable<FU_MonthInput>(inputList).ExecuteCommand();

                    if (importFlg > 0)
                    {
                        var fULogModel = new FU_MonthInputLog()
                        {
                            IdCreater = idPerson,
                            Creater = userName,
                            CreateTime = dt,
                            Type = 1,                                                   //日志类型【1经销商分销商月度填报导入】/【2经销商核实》分销商核实】
                        };
                        // The data insert and the log insert are separate commands. The monthly
                        // records stay saved even when this log insert reports zero rows, and the
                        // second message tells the user that case.
                        var logFlg = db.Insertable<FU_MonthInputLog>(fULogModel).ExecuteCommand();
                        if (logFlg > 0)
                            return ResultData.Success("导入成功！");
                        else
                            return ResultData.Fail("导入成功,但保存导入日志失败！");
                    }
                    else
                        return ResultData.Fail("导入失败！");
                }
                else
                    return ResultData.Fail("请选择要导入的Excel文件");


            }
            catch (Exception ex)
            {
                // The full exception text, with stack trace, goes to the log, while only the
                // message is returned to the caller.
                LogHelper.WriteLog(ex.ToString(), "经销商年初PD数据导入 报错");
                return ResultData.Fail(ex.Message);
            }

        }



        /// <summary>
        /// Follows the same flow as the stock-column import, for the template without a stock
        /// column. The question through person cells sit one column further left, so the person
        /// header is checked at column 11 and Stock is never set.
        /// </summary>
        [HttpPost, Route("InputMonthPD_jing")]
        public object InputMonthPD_jing(IFormFile file)
        {
            try
            {


                if (file.Length > 0)
                {
                    //依据路径，把需要的数据分割出来  2：.jpg  
                    string fileEx = Path.GetExtension(file.FileName);

                    string filename = Guid.NewGuid() + fileEx;//Guid.NewGuid()为GUID获取的一串随机数  

                    var localFilePath = AppDomain.CurrentDomain.BaseDirectory;

                    var dockerFilePath = localFilePath + "/ImportData";


                    //如果上传文件目录不存在，那么就创建这个目录  
                    if (!Directory.Exists(dockerFilePath))
                    {
                        Directory.CreateDirectory(dockerFilePath);
                    }

                    var serverDirPath = dockerFilePath + "/" + filename;

                    using (FileStream fs = new FileStream(serverDirPath, FileMode.Create))
                    {
                        file.CopyTo(fs);
                    }


                    FileStream Filestream = new FileStream(serverDirPath, FileMode.Open, FileAccess.Read, FileShare.Read);

                    byte[] bytes = new byte[Filestream.Length];//创建Byte数组;   

                    Filestream.Read(bytes, 0, bytes.Length);

                    Filestream.Close();

                    Stream stream = new MemoryStream(bytes);                                //文件流

                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                    ExcelEngine excelEngine = new ExcelEngine();
                    IWorkbook workbook = excelEngine.Excel.Workbooks.Open(stream);
                    IWorksheet worksheet = workbook.Worksheets[0];



                    #region 文件校验
                    var check1 = worksheet[1, 3].DisplayText.Trim();
                    var check2 = worksheet[1, 11].DisplayText.Trim();
                    // Both headers must match. On a mismatch the rejection is also written to the
                    // log before the failure message is returned.
                    if (check1 != "经销商名称" || check2 != "责任人")
                    {
                        LogHelper.WriteLog("导入模板错误", "OP");
                        return ResultData.Fail("导入模板错误，请使用页面导出的模板导入数据！");
                    }


                    #endregion




                    //excel拼接成对象
                    List<InputMonthPDModel> list = new List<InputMonthPDModel>();
                    // Uses the same row rules as the other monthly import: data from row 2 on, and
                    // rows without a customer code are dropped.
                    for (int i = 2; i <= worksheet.Rows.Length; i++)
                    {
                        InputMonthPDModel model = new InputMonthPDModel()
                        {
                            SN = worksheet[i, 1].DisplayText.Trim(),
                            customerCode = worksheet[i, 2].DisplayText.Trim(),
                            customerName = worksheet[i, 3].DisplayText.Trim(),
                            month = worksheet[i, 4].DisplayText.Trim(),
                            monthPD = worksheet[i, 5].DisplayText.Trim(),
                            monthReality = worksheet[i, 6].DisplayText.Trim(),
                            question = worksheet[i, 7].DisplayText.Trim(),
                            measure = worksheet[i, 8].DisplayText.Trim(),
                            finishTime = worksheet[i, 9].DisplayText.Trim(),
                            userid = worksheet[i, 10].DisplayText.Trim(),
                            person = worksheet[i, 11].DisplayText.Trim(),
                        };
                        if (model.customerCode != "")
                            list.Add(model);
                    }


                    System.IO.File.Delete(serverDirPath);

                    var db = AllCore.sqlContext;

                    var idPerson = GetIdPerson();

                    string userName = db.Queryable<OR_Person>().First(f => f.Id == idPerson)?.Name ?? "";

                    var userList = db.Queryable<OR_Person>().ToList();//系统员工名称

                    DateTime dt = DateTime.Now;                 //导入时间


                    List<FU_MonthInput> inputList = new List<FU_MonthInput>();
                    foreach (var item in list)
                    {
                        // Mapping and defaults match the other monthly import: an unknown customer
                        // or staff number gives 0, a blank amount gives 0, and a non-numeric
                        // amount throws into the catch block.
                        inputList.Add(new FU_MonthInput()
                        {
                            IdCreater = idPerson,
                            Creater = userName,
                            CreateTime = dt,

                            IdCustomer = db.Queryable<CUS_Customer>().First(f => f.CusCode == item.customerCode)?.Id ?? 0,
                            YearMonth = item.month,
                            MonthPD = string.IsNullOrWhiteSpace(item.monthPD) ? 0 : Convert.ToDecimal(item.monthPD),
                            MonthReality = string.IsNullOrWhiteSpace(item.monthReality) ? 0 : Convert.ToDecimal(item.monthReality),
                            Question = item.question,
                            Measure = item.measure,
                            FinishTime = item.finishTime,
                            IdPerson = userList.FirstOrDefault(f => f.PsnNum == item.userid)?.Id ?? 0,
                        });
                    }
                    LogHelper.WriteLog("44", "OP");
                    var importFlg = db.Insertable<FU_MonthInput>(inputList).ExecuteCommand();

                    if (importFlg > 0)
                    {
                        var fULogModel = new FU_MonthInputLog()
                        {
                            IdCreater = idPerson,
                            Creater = userName,
                            CreateTime = dt,
                            Type = 2,                                                   //日志类型【1经销商分销商月度填报导入】/【2经销商核实》分销商核实】
                        };
                        var logFlg = db.Insertable<FU_MonthInputLog>(fULogModel).ExecuteCommand();
                        // A zero count here means the monthly records were already saved and only
                        // the log entry is missing.
                        if (logFlg > 0)
                            return ResultData.Success("导入成功！");
                        else
                            return ResultData.Fail("导入成功，保存导入日志失败！");
                    }
                    else
                        return ResultData.Fail("导入失败！");
                }
                else
                    return ResultData.Fail("请选择要导入的Excel文件");


            }
            catch (Exception ex)
            {
                // Logs the full exception and returns only its message, as the other imports do.
                LogHelper.WriteLog(ex.ToString(), "经销商年初PD数据导入 报错");
                return ResultData.Fail(ex.Message);
            }

        }






        /// <summary>
        /// Imports one row per customer with a year and twelve monthly values, and stores each
        /// month as a separate FU_MonthInput that carries MonthReality only. Unlike the monthly
        /// imports, it checks no header row and writes no log entry. The Route attribute, not the
        /// method name, sets the URL.
        /// </summary>
        [HttpPost, Route("InputLastYearMonthPD_fen")]
        public object InputContactsExcel_fen(IFormFile file)
        {
            try
            {
                if (file.Length > 0)
                {
                    //依据路径，把需要的数据分割出来  2：.jpg  
                    string fileEx = Path.GetExtension(file.FileName);

                    string filename = Guid.NewGuid() + fileEx;//Guid.NewGuid()为GUID获取的一串随机数  

                    var localFilePath = AppDomain.CurrentDomain.BaseDirectory;

                    var dockerFilePath = localFilePath + "/ImportData";

                    //如果上传文件目录不存在，那么就创建这个目录  
                    if (!Directory.Exists(dockerFilePath))
                    {
                        Directory.CreateDirectory(dockerFilePath);
                    }

                    var serverDirPath = dockerFilePath + "/" + filename;

                    using (FileStream fs = new FileStream(serverDirPath, FileMode.Create))
                    {
                        file.CopyTo(fs);
                    }


                    FileStream Filestream = new FileStream(serverDirPath, FileMode.Open, FileAccess.Read, FileShare.Read);

                    byte[] bytes = new byte[Filestream.Length];//创建Byte数组;   

                    Filestream.Read(bytes, 0, bytes.Length);

                    Filestream.Close();

                    Stream stream = new MemoryStream(bytes);                                //文件流

                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                    ExcelEngine excelEngine = new ExcelEngine();
                    IWorkbook workbook = excelEngine.Excel.Workbooks.Open(stream);
                    IWorksheet worksheet = workbook.Worksheets[0];


                    //excel拼接成对象
                    List<InputYeartStartPDModel> list = new List<InputYeartStartPDModel>();
                    // Columns 1 to 3 are customer code, name and year, and columns 4 to 15 hold
                    // January through December, read into JanPD to DecPD.
                    for (int i = 2; i <= worksheet.Rows.Length; i++)
                    {
                        InputYeartStartPDModel model = new InputYeartStartPDModel()
                        {
                            customerCode = worksheet[i, 1].DisplayText.Trim(),
                            customerName = worksheet[i, 2].DisplayText.Trim(),
                            year = worksheet[i, 3].DisplayText.Trim(),
                            JanPD = worksheet[i, 4].DisplayText.Trim(),
                            FebPD = worksheet[i, 5].DisplayText.Trim(),
                            MarPD = worksheet[i, 6].DisplayText.Trim(),
                            AprPD = worksheet[i, 7].DisplayText.Trim(),
                            MayPD = worksheet[i, 8].DisplayText.Trim(),
                            JunPD = worksheet[i, 9].DisplayText.Trim(),
                            JulPD = worksheet[i, 10].DisplayText.Trim(),
                            AugPD = worksheet[i, 11].DisplayText.Trim(),
                            SeptPD = worksheet[i, 12].DisplayText.Trim(),
                            OctPD = worksheet[i, 13].DisplayText.Trim(),
                            NovPD = worksheet[i, 14].DisplayText.Trim(),
                            DecPD = worksheet[i, 15].DisplayText.Trim(),
                        };
                        if (model.customerCode != "")
                            list.Add(model);
                    }


                    System.IO.File.Delete(serverDirPath);


                    var db = AllCore.sqlContext;

                    var idPerson = GetIdPerson();

                    string userName = db.Queryable<OR_Person>().First(f => f.Id == idPerson)?.Name ?? "";



                    decimal idDFXZKH = db.Queryable<BA_SysEnType>().First(f => f.Name == "分销/直供" && f.Describe == "客户类型")?.Id ?? 0;
                    List<FU_MonthInput> modelList = new List<FU_MonthInput>();
                    foreach (var item in list)
                    {
                        // Taken once per customer row, so a row's twelve records share one
                        // CreateTime, while different rows may differ.
                        DateTime dt = DateTime.Now;
                        // There is no 0 fallback here. If First yields no customer for the code,
                        // reading Id throws and the whole import ends in the catch block; since
                        // the insert runs only after the loop, nothing is saved.
                        var idCustomer = db.Queryable<CUS_Customer>()
                            .First(f => f.CusCode == item.customerCode).Id;
                        // Each kept row becomes twelve records, so 5 rows give 60 records in a
                        // single batch. A year cell that does not form a date makes
                        // Convert.ToDateTime throw and stops the import.
                        for (int i = 1; i <= 12; i++)
                        {
                            // Each month is built from the row's year column. For example, year
                            // 2021 and i = 3 give "2021-3", which parses as the first of March and
                            // formats to "2021-03".
                            var yearMonth = Convert.ToDateTime(item.year + "-" + i.ToString()).ToString("yyyy-MM");
                            // The returned string is used as a property name of the row model, so
                            // it must be one of JanPD to DecPD for the month. For "2021-03" it
                            // would need to be MarPD to pick column 6.
                            var monthPD = MonthContrast(yearMonth);
                            // Reads the chosen month's text by reflection. A name that matches no
                            // property makes GetProperty return null, so GetValue throws and the
                            // import fails in the catch block.
                            var monthReality = item.GetType().GetProperty(monthPD).GetValue(item)?.ToString();

                            // MonthPD is left unset, and a blank month cell stores MonthReality 0.
                            modelList.Add(
                            new FU_MonthInput()
                            {
                                IdCreater = idPerson,
                                Creater = userName,
                                CreateTime = dt,
                                IdCustomer = idCustomer,
                                YearMonth = yearMonth,
                                MonthReality = string.IsNullOrWhiteSpace(monthReality) ? 0 : Convert.ToDecimal(monthReality),
                            }
                            );
                        }
                    }

                    // A single batch insert runs after all rows are expanded, and a positive
                    // affected count is reported as success.
                    var importFlg = db.Insertable<FU_MonthInput>(modelList).ExecuteCommand();

                    if (importFlg > 0)
                        return ResultData.Success("导入成功！");
                    else
                        return ResultData.Fail("导入失败！");
                }
                else
                    return ResultData.Fail("请选择要导入的Excel文件");


            }
            catch (Exception ex)
            {
                // Logs the full exception and returns only its message to the caller.
                LogHelper.WriteLog(ex.ToString(), "分销商年初PD数据导入 报错");
                return ResultData.Fail(ex.Message);
            }

        }
    }
}
