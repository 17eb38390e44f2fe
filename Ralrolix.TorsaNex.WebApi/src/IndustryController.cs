/*
 * Serves HTTP endpoints that manage industry records in SFA_Industry through the shared SqlSugar
 * context AllCore.sqlContext: a filtered paged list, details, editing, state switching and Excel
 * import. Import takes two calls with the same sheet layout. InputIndustryRepeat reports which
 * codes in the upload already exist. InputIndustryExcel then inserts rows with new codes and
 * overwrites rows whose codes exist, crediting the person found by GetIdPerson. Each endpoint
 * catches exceptions, logs them under its own log name, and returns the message.
 */
using HH.Dingtalk.Core;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos.IndustryDto;
using Ralrolix.TorsaNex.WebApi;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using SqlSugar;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;


namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// 行业控制器
    /// </summary>
    [Route("api/Industry")]
    [ApiController]
    [HHAuthIdentity]
    public class IndustryController : ControllerBase
    {
        /// <summary>
        /// 获取人员主键
        /// </summary>
        /// <returns></returns>
        public decimal GetIdPerson()
        {
            // Maps the logged-in user's identity name to OR_Person.PsnNum and returns that row's
            // Id. If no person matches, FirstOrDefault gives 0, which the import later uses as the
            // creator id.
            var context = AllCore.sqlContext;
            var name = User.Identity.Name;
            var personList = context.Ado.SqlQuery<decimal>("SELECT Id FROM  OR_Person WHERE PsnNum = @PsnNum", new { PsnNum = name });
            return personList.FirstOrDefault();
        }
        #region 行业管理
        /// <summary>
        /// 行业列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetIndustryList")]
        public object GetIndustryList(GetIndustryListParamModel model)
        {
            // Filters are applied in the database query. The type-based isUpdate flag is added
            // afterwards in memory, on the current page only.
            try
            {
                SqlSugarScope context = AllCore.sqlContext;
                // WhereIF adds each Contains filter only when its parameter has text, so sending
                // both names empty lists every industry. The boolean State becomes the display
                // text 打开 or 关闭 here, before paging.
                var listResult = context.Queryable<SFA_Industry>()
                        .WhereIF(!string.IsNullOrWhiteSpace(model.industryName), w => w.IndustryName.Contains(model.industryName))
                        .WhereIF(!string.IsNullOrWhiteSpace(model.buName), w => w.BUName.Contains(model.buName))
                        .Select(s => new GetIndustryListDataModel
                        {
                            id = s.Id,
                            industryCode = s.IndustryCode,
                            buName = s.BUName,
                            industryName = s.IndustryName,
                            memo = s.Memo,
                            firstClass = s.FirstClass,
                            secondClass = s.SecondClass,
                            thirdClass = s.ThirdClass,
                            state = s.State == true ? "打开" : "关闭",
                            idType= s.TypeId

                        });
                // Every BA_SysEnType row is loaded, so each paged row's TypeId can be resolved to
                // a type name in memory.
                var enType = context.Queryable<BA_SysEnType>().ToList();
                int totalItemCount = 0;
                // ToPageList fills totalItemCount through the ref argument with the count of all
                // matching rows, not just this page.
                var listRes = listResult.ToPageList(model.pageIndex, model.pageSize, ref totalItemCount);
                // The page count is rounded up, so 45 rows at pageSize 20 gives 45/20 = 2.25,
                // which becomes 3 pages. A pageSize of 0 makes the decimal division throw, and the
                // catch turns that into the returned message.
                int pageCount = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(totalItemCount) / Convert.ToDecimal(model.pageSize)));
                // The page is copied a second time to add isUpdate, which is false only for rows
                // whose type is named GB/T 4754-2017. First throws if a row's TypeId has no
                // BA_SysEnType entry, which sends the whole request to the catch.
                var result = new PagedList<GetIndustryListDataModel>()
                {
                    TotalItemCount = totalItemCount,
                    PageCount = pageCount,
                    PageSize = model.pageSize,
                    PageIndex = model.pageIndex,
                    DataList = listRes.Select(s => new GetIndustryListDataModel
                    {
                        id = s.id,
                        industryCode = s.industryCode,
                        buName = s.buName,
                        industryName = s.industryName,
                        memo = s.memo,
                        firstClass = s.firstClass,
                        secondClass = s.secondClass,
                        thirdClass = s.thirdClass,
                        state = s.state,
                        isUpdate= enType.First(f => f.Id == s.idType).Name != "GB/T 4754-2017"
                    }).ToList()

                };
                return ResultData.Success(result);


            }
            catch (Exception ex)
            {

                HH.Project.Utils.Log.LogHelper.WriteLog(ex.Message, "行业列表");
                // On failure the bare exception message string is returned, not a ResultData
                // wrapper, so callers see two response shapes.
                return ex.Message;
            }
        }

        /// <summary>
        /// 查询行业详情
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("IndustryDetails")]
        public object IndustryDetails(IndustryDetailsParamModel model)
        {
            try
            {
                SqlSugarScope context = AllCore.sqlContext;
                // The returned fields leave out id, buName and state, which only the list
                // supplies. If no row has the given id, reading resultData fails and the catch
                // returns the message.
                var resultData = context.Queryable<SFA_Industry>().First(f => f.Id == model.id);
                var data = new IndustryDetailsDataModel()
                {
                    industryCode = resultData.IndustryCode,
                    industryName = resultData.IndustryName,
                    memo = resultData.Memo,
                    firstClass = resultData.FirstClass,
                    secondClass = resultData.SecondClass,
                    thirdClass = resultData.ThirdClass,


                };
                return ResultData.Success(data);
            }
            catch (Exception ex)
            {

                HH.Project.Utils.Log.LogHelper.WriteLog(ex.Message, "行业详情");
                return ex.Message;
            }
        }

        /// <summary>
        /// 行业编辑
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("UpdateIndustry")]
        public object UpdateIndustry(UpdateIndustryParamModel model)
        {
            try
            {
                SqlSugarScope context = AllCore.sqlContext;
                // The missing-code and missing-name prompts come back through ResultData.Success,
                // while a malformed code comes back through ResultData.Fail. Callers must read the
                // message text to tell a prompt from a saved edit.
                if (string.IsNullOrWhiteSpace(model.industryCode))
                {
                    return ResultData.Success("请输入行业代码");
                }
                // The pattern accepts an optional minus sign, digits, any run of dots, then up to
                // three digits. For example, 01.234 and 12345 match, but A01 and 1.2.3 do not.
                Regex regex = new Regex("^(-?[0-9]*[.]*[0-9]{0,3})$");
                if (!regex.IsMatch(model.industryCode))
                {
                    return ResultData.Fail("行业代码格式输入不对，请重新输入");
                }
                if (string.IsNullOrWhiteSpace(model.industryName))
                {
                    return ResultData.Success("请输入行业名称");
                }
                // The stored row is loaded first so that columns this endpoint does not set, such
                // as BUName, State and TypeId, are written back unchanged by the full-entity
                // update.
                var resultData = context.Queryable<SFA_Industry>().First(f => f.Id == model.id);
                resultData.Id = model.id;
                resultData.IndustryCode = model.industryCode;
                resultData.IndustryName = model.industryName;
                resultData.Memo = model.memo;
                resultData.FirstClass = model.firstClass;
                resultData.SecondClass = model.secondClass;
                resultData.ThirdClass = model.thirdClass;

                // Updateable on the loaded entity updates the row by its primary key. The
                // affected-row count decides the message, and both outcomes are returned through
                // Success.
                int code = context.Updateable<SFA_Industry>(resultData).ExecuteCommand();
                if (code > 0)
                {
                    return ResultData.Success("提交成功");
                }
                else
                {
                    return ResultData.Success("提交失败");
                }

            }
            catch (Exception ex)
            {
                HH.Project.Utils.Log.LogHelper.WriteLog(ex.Message, "行业编辑");
                return ex.Message;

            }

        }

        /// <summary>
        /// 行业修改状态
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("UpdateIndustryState")]
        public object UpdateIndustryState(UpdateIndustryStateParamModel model)
        {
            try
            {
                SqlSugarScope context = AllCore.sqlContext;
                // SetColumns limits the UPDATE to the State column for the row with model.Id. A
                // missing id affects 0 rows and produces the 修改失败 message rather than an error.
                int code = context.Updateable<SFA_Industry>()
                 .SetColumns(it=>new SFA_Industry() {State= model.state }).Where(f => f.Id == model.Id).ExecuteCommand();
                if (code > 0)
                {
                    return ResultData.Success("修改成功");
                }
                else
                {
                    return ResultData.Success("修改失败");
                }

            }
            catch (Exception ex)
            {
                HH.Project.Utils.Log.LogHelper.WriteLog(ex.Message, "行业修改状态");
                return ex.Message;

            }

        }

        /// <summary>
        /// 行业列表导入 重复提示
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("InputIndustryRepeat")]
        public object InputIndustryRepeat(IFormFile file)
        {
            try
            {
                // Only a non-empty upload is processed. The numbered log lines record a timestamp
                // at each stage of the parse.
                if (file.Length > 0)
                {
                    HH.Project.Utils.Log.LogHelper.WriteLog("11：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "OP");
                    var extensionName = Path.GetExtension(file.FileName);//文件扩展名
                    // A GUID name keeps concurrent uploads from overwriting each other in the
                    // shared ImportData folder under the application base directory.
                    string newName = Guid.NewGuid().ToString() + extensionName;
                    string path = @"/ImportData";
                    string objxlspath = AppDomain.CurrentDomain.BaseDirectory + path;
                    if (!Directory.Exists(objxlspath))
                    {
                        Directory.CreateDirectory(objxlspath);
                    }
                    HH.Project.Utils.Log.LogHelper.WriteLog("22：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "OP");
                    string filePath = objxlspath + "/" + newName;
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                    {
                        file.CopyTo(fileStream);

                    }
                    HH.Project.Utils.Log.LogHelper.WriteLog("33：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "OP");
                    // The saved file is read back fully into memory, so the workbook is parsed
                    // from a MemoryStream rather than holding the file open.
                    FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    byte[] bytes = new byte[fs.Length];
                    fs.Read(bytes, 0, bytes.Length);
                    fs.Close();
                    HH.Project.Utils.Log.LogHelper.WriteLog("44：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "OP");
                    Stream stream = new MemoryStream(bytes);
                    // This registers the legacy code-page encodings that .NET Core leaves out by
                    // default, before Syncfusion opens the workbook.
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    ExcelEngine engine = new ExcelEngine();
                    IWorkbook workbook = engine.Excel.Workbooks.Open(stream);
                    IWorksheet sheet = workbook.Worksheets[0];
                    HH.Project.Utils.Log.LogHelper.WriteLog("55：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "OP");
                    List<InputIndustryExcelModel> list = new List<InputIndustryExcelModel>();
                    // Syncfusion indexes rows and columns from 1. Row 1 is treated as a header,
                    // and columns 1 to 8 are type, code, name, memo, first, second and third
                    // class, and BU name. Only type and code are trimmed.
                    for (var i = 2; i <= sheet.Rows.Length; i++)
                    {
                        HH.Project.Utils.Log.LogHelper.WriteLog("解析code：" + sheet[i, 2].DisplayText.Trim(), "OP");
                        InputIndustryExcelModel model = new InputIndustryExcelModel()
                        {
                            type = sheet[i, 1].DisplayText.TrimStart().TrimEnd(),
                            code = sheet[i, 2].DisplayText.Trim(),
                            name = sheet[i, 3].DisplayText,
                            memo = sheet[i, 4].DisplayText,
                            fisrtClass = sheet[i, 5].DisplayText,
                            secondClass = sheet[i, 6].DisplayText,
                            thirdClass = sheet[i, 7].DisplayText,
                            buName = sheet[i, 8].DisplayText,
                        };
                        // Rows whose name or type cell is empty are skipped, which also drops
                        // blank trailing rows counted in sheet.Rows.
                        if (model.name != "" && model.type != "")
                        {
                            list.Add(model);

                        }

                    }
                    HH.Project.Utils.Log.LogHelper.WriteLog("结束解析：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "OP");
                    // The temporary copy is deleted once parsing finishes, before the database is
                    // queried.
                    System.IO.File.Delete(filePath);
                    SqlSugarScope context = AllCore.sqlContext;
                    var codeData = context.Queryable<SFA_Industry>().Select(s => s.IndustryCode).ToList();
                    var codeList = list.Select(s => s.code).ToList();
                    // The matches are taken from the database code list, so a code stored twice in
                    // SFA_Industry is reported twice.
                    var updateCode = codeData.Where(w => codeList.Contains(w)).ToList();

                    if (updateCode.Count() > 0)
                    {
                        // Up to 99 existing codes are listed, joined with 、. At 100 or more, a
                        // generic prompt is returned. An empty Success message means nothing would
                        // be overwritten.
                        if (updateCode.Count()<100)
                        {
                            var updateCodeStr = string.Join("、", updateCode);
                            return ResultData.Success("行业代码：" + updateCodeStr + " 系统已存在，是否要进行覆盖导入？");

                        }
                        else
                        {
                            return ResultData.Success("较多数据系统已存在，是否要进行覆盖导入？");

                        }

                    }
                    else
                    {
                        return ResultData.Success("");
                    }

                    

                }
                else
                {
                    return ResultData.Fail("请选择要导入的Excel文件");
                }
            }
            catch (Exception ex)
            {
                HH.Project.Utils.Log.LogHelper.WriteLog(ex.ToString(), "行业列表导入 重复提示");
                return ResultData.Fail(ex.Message);
            }

        }
        /// <summary>
        /// 行业列表导入
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("InputIndustryExcel")]
        public object InputIndustryExcel(IFormFile file)
        {
            try
            {
                // Re-parses the same sheet layout as InputIndustryRepeat, then writes it. It does
                // not depend on the repeat check having been called first.
                HH.Project.Utils.Log.LogHelper.WriteLog("开始导入行业：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "OP");
                HH.Project.Utils.Log.LogHelper.WriteLog("文件大小：" + file.Length.ToString(), "OP");
                HH.Project.Utils.Log.LogHelper.WriteLog("文件名称：" + file.FileName, "OP");
                if (file.Length > 0)
                {
                    var extensionName = Path.GetExtension(file.FileName);//文件扩展名
                    string newName = Guid.NewGuid().ToString() + extensionName;
                    string path = @"/ImportData";
                    string objxlspath = AppDomain.CurrentDomain.BaseDirectory + path;
                    if (!Directory.Exists(objxlspath))
                    {
                        Directory.CreateDirectory(objxlspath);
                    }
                    string filePath = objxlspath + "/" + newName;
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                    {
                        file.CopyTo(fileStream);

                    }
                    FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    byte[] bytes = new byte[fs.Length];
                    fs.Read(bytes, 0, bytes.Length);
                    fs.Close();
                    Stream stream = new MemoryStream(bytes);
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    ExcelEngine engine = new ExcelEngine();
                    IWorkbook workbook = engine.Excel.Workbooks.Open(stream);
                    IWorksheet sheet = workbook.Worksheets[0];
                    List<InputIndustryExcelModel> list = new List<InputIndustryExcelModel>();
                    for (var i = 2; i <= sheet.Rows.Length; i++)
                    {
                        InputIndustryExcelModel model = new InputIndustryExcelModel()
                        {
                            type = sheet[i, 1].DisplayText.TrimStart().TrimEnd(),
                            code = sheet[i, 2].DisplayText.Trim(),
                            name = sheet[i, 3].DisplayText,
                            memo = sheet[i, 4].DisplayText,
                            fisrtClass = sheet[i, 5].DisplayText,
                            secondClass = sheet[i, 6].DisplayText,
                            thirdClass = sheet[i, 7].DisplayText,
                            buName = sheet[i, 8].DisplayText,
                        };
                        if (model.name != "" && model.type != "")
                        {
                            list.Add(model);
                           
                        }
                      
                    }
                    System.IO.File.Delete(objxlspath + "/" + newName);
                    SqlSugarScope context = AllCore.sqlContext;
                    var personInfo = context.Queryable<OR_Person>().ToList();
                    // Allowed industry types are the children of the BA_SysEnType entry named
                    // 行业库分类. A row's type column must equal one of those child names exactly,
                    // after trimming.
                    var industryType = context.Queryable<BA_SysEnType>().Where(w => w.Name == "行业库分类").ToList();
                    var typeId = industryType.FirstOrDefault() == null ? 0 : industryType.FirstOrDefault().Id;
                    List<GetDropDownListDataModel> typeList;
                    if (typeId != 0)
                    {
                        typeList = context.Queryable<BA_SysEnType>().Where(w => w.IdParent == typeId).Select(s => new GetDropDownListDataModel
                        {
                            Id = s.Id,
                            name = s.Name
                        }).ToList();
                    }
                    else
                    {
                        typeList = null;
                    }

                    // Every row's type is checked before anything is written. The first unknown
                    // type ends the request with Fail, and no insert or update happens.
                    foreach (var item in list)
                    {
                        if (typeList.Where(w => w.name == item.type).Count() == 0)
                        {
                            return ResultData.Fail("行业分类：" + item.type + "不存在！");
                        }

                    }
                    // The creator id is resolved once for the whole import. The Creater name
                    // lookups below use First, so if the current user has no OR_Person row the
                    // request goes to the catch, returns Fail, and skips the insert and update.
                    var idPerson = GetIdPerson();
                    var codeData = context.Queryable<SFA_Industry>().Select(s => s.IndustryCode).ToList();
                    var codeList = list.Select(s => s.code).ToList();
                    var updateCode = codeData.Where(w => codeList.Contains(w)).ToList();
                    // Rows are split by code against the codes already stored. For example, with
                    // stored A and B and uploaded B and C, C is inserted and B is overwritten. A
                    // code repeated within the sheet lands in the same group more than once.
                    var addCode = codeList.Where(w => !codeData.Contains(w)).ToList();
                    //需要添加的数据
                    var addData = list.Where(w => addCode.Contains(w.code)).ToList();
                    List<SFA_Industry> addInList = new List<SFA_Industry>();
                    foreach (var item in addData)
                    {
                        HH.Project.Utils.Log.LogHelper.WriteLog("新增一条：" + item.code, "OP");
                        // New rows are created open, with State true, and stamped with the current
                        // time and importing person. TypeId is the Id of the matching child type
                        // validated above.
                        addInList.Add(new SFA_Industry()
                        {

                            CreateTime = DateTime.Now,
                            IdCreater = idPerson,
                            Creater = personInfo.First(f => f.Id == idPerson).Name,
                            TypeId = typeList.Where(w => w.name == item.type).Select(s => s.Id).ToList().FirstOrDefault(),
                            IndustryCode = item.code,
                            IndustryName = item.name,
                            Memo = item.memo,
                            FirstClass = item.fisrtClass,
                            SecondClass = item.secondClass,
                            ThirdClass = item.thirdClass,
                            BUName = item.buName,
                            State = true

                        });

                    }

                    // A zero insert count is only logged. The import still goes on to the update
                    // step and reports success.
                    var inResult = context.Insertable<SFA_Industry>(addInList).ExecuteCommand();
                    if (inResult == 0)
                    {
                        HH.Project.Utils.Log.LogHelper.WriteLog("新增未成功！", "OP");
                    }

                    if (updateCode.Count() != 0)
                    {
                        HH.Project.Utils.Log.LogHelper.WriteLog("更新数据量：" + updateCode.Count().ToString(), "OP");
                        var upDataIn = list.Where(w => updateCode.Contains(w.code)).ToList();
                        var upDataInList = new List<SFA_Industry>();
                        // The full industry table is loaded so each uploaded code can be matched
                        // to its stored Id in memory. If a code is stored more than once, First
                        // picks one of those rows.
                        var upAllData = context.Queryable<SFA_Industry>().ToList();


                        foreach (var item in upDataIn)
                        {
                            decimal industryId = (upAllData.First(f => f.IndustryCode == item.code)).Id;

                            // The overwrite replaces every mapped column, including CreateTime and
                            // creator, and resets State to true. A row that had been switched off
                            // is reopened by re-import.
                            upDataInList.Add(new SFA_Industry()
                            {
                                Id   = industryId,
                                CreateTime = DateTime.Now,
                                IdCreater = idPerson,
                                Creater = personInfo.First(f => f.Id == idPerson).Name,
                                TypeId = typeList.Where(w => w.name == item.type).Select(s => s.Id).ToList().FirstOrDefault(),
                                IndustryCode = item.code,
                                IndustryName = item.name,
                                Memo = item.memo,
                                FirstClass = item.fisrtClass,
                                SecondClass = item.secondClass,
                                ThirdClass = item.thirdClass,
                                BUName = item.buName,
                                State = true

                            });


                        }
                        // The list update matches rows by the Id set above. A zero count is only
                        // logged, and the final message is still 导入成功.
                        var upResult = context.Updateable<SFA_Industry>(upDataInList).ExecuteCommand();
                        if (upResult == 0)
                        {
                            HH.Project.Utils.Log.LogHelper.WriteLog("覆盖未成功！", "OP");
                        }

                    }
                    HH.Project.Utils.Log.LogHelper.WriteLog("结束导入行业：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "OP");
                    return ResultData.Success("导入成功");

                }
                else
                {
                    return ResultData.Fail( "请选择要导入的Excel文件");
                }
            }
            catch (Exception ex)
            {
                // The full exception text is logged, but only its message is returned inside Fail.
                HH.Project.Utils.Log.LogHelper.WriteLog(ex.ToString(), "导入行业");
                return ResultData.Fail(ex.Message);
            }

        }
        #endregion

    }
}
