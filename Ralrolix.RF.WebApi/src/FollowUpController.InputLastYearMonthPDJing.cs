/*
 * Imports an uploaded Excel sheet of per-customer monthly PD values and stores them as twelve
 * monthly records per customer. The upload is saved to a temporary file under ImportData, read
 * back into memory, parsed with Syncfusion XlsIO from row 2 of the first sheet, and then deleted.
 * Each row's customer code is resolved to a customer Id, each month's column is picked by
 * reflection through MonthContrast, and all records go into FU_MonthInput in one batch insert
 * stamped with the current user. Any exception is logged and returned as a failure result.
 */
using HH.Dingtalk.Core;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.RF.Dtos.FollowUpDto;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Ralrolix.RF.WebApi
{
    public partial class FollowUpController : ControllerBase
    {

		#region  导入工商年初PD数据
		/// <summary>
		/// 导入工商年初PD数据_jing
		/// </summary>
		/// <returns></returns>
		[HttpPost]
		[Route("InputLastYearMonthPD_jing")]
		public object InputContactsExcel_(IFormFile file)
        {
			try
			{
				// A null file throws here and lands in the catch below, so it is reported with the
				// exception message rather than the "select a file" text.
				if (file.Length > 0)
				{
					//操作的文件类型
					string extension = Path.GetExtension(file.FileName);
					//生成文件名称     随机ID+扩展名
					string fileName = Guid.NewGuid().ToString() + extension;
					//文件存放路径
					string returnPath = "/ImportData";
					//最后的路径存储
					string filePath = AppDomain.CurrentDomain.BaseDirectory + returnPath;
					//判断文件路径是否存在这个文件夹
					if (!Directory.Exists(filePath)) Directory.CreateDirectory(filePath);
					//最后的路径
					string filePath2 = filePath + "/" + fileName;
					//保存文件到指定目录
					using (var stream = new FileStream(filePath2, FileMode.Create))
					{
						file.CopyTo(stream);
					}
					//将读取到的信息转换为字节数组
					FileStream fileStream = new FileStream(filePath2, FileMode.Open, FileAccess.Read, FileShare.Read);
					byte[] byteArray = new byte[fileStream.Length];
					fileStream.Read(byteArray, 0, byteArray.Length);
					fileStream.Close();
					Stream fileStreams = new MemoryStream(byteArray);
					// .NET Core has no code-page encodings by default, and this registration makes
					// them available to the Excel reader.
					Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
					ExcelEngine excelEngine = new ExcelEngine();//实例化excel引擎
					IWorkbook workbook = excelEngine.Excel.Workbooks.Open(fileStreams);//打开流里的文件
					IWorksheet workSheet = workbook.Worksheets[0];//取第一个试算表
																  //取excel里面有多少行数据 
					var Rows = new List<InputYeartStartPDModel>();
					// XlsIO cells are 1-based, so starting at 2 skips the header row; columns 1 to
					// 15 hold the code, name, year and then January to December.
					for (int i = 2; i <= workSheet.Rows.Length; i++)
					{
						var Rowzd = new InputYeartStartPDModel
						{
							customerCode = workSheet[i, 1].DisplayText.Trim(),
							customerName = workSheet[i, 2].DisplayText.Trim(),
							year = workSheet[i, 3].DisplayText.Trim(),
							JanPD = workSheet[i, 4].DisplayText.Trim(),
							FebPD = workSheet[i, 5].DisplayText.Trim(),
							MarPD = workSheet[i, 6].DisplayText.Trim(),
							AprPD = workSheet[i, 7].DisplayText.Trim(),
							MayPD = workSheet[i, 8].DisplayText.Trim(),
							JunPD = workSheet[i, 9].DisplayText.Trim(),
							JulPD = workSheet[i, 10].DisplayText.Trim(),
							AugPD = workSheet[i, 11].DisplayText.Trim(),
							SeptPD = workSheet[i, 12].DisplayText.Trim(),
							OctPD = workSheet[i, 13].DisplayText.Trim(),
							NovPD = workSheet[i, 14].DisplayText.Trim(),
							DecPD = workSheet[i, 15].DisplayText.Trim(),
						};
						// Rows with a blank customer code, such as trailing empty rows, are
						// dropped.
						if (Rowzd.customerCode != "")
						{
							Rows.Add(Rowzd);
						}
					}
					System.IO.File.Delete(filePath2);
					var sqlContext = HH.Dingtalk.Core.AllCore.sqlContext;
					var idPerson = GetIdPerson();
					var Name = sqlContext.Queryable<OR_Person>().First(f => f.Id == idPerson)?.Name ?? "";
					var idType = sqlContext.Queryable<BA_SysEnType>().First(f => f.Name == "渠道" && f.Describe == "客户类型")?.Id ?? 0;
					var Inputs = new List<FU_MonthInput>();
					foreach (var item in Rows)
					{
						
						// Taken once per customer row, so all twelve records of that row share one
						// CreateTime.
						var timezd = DateTime.Now;
						// Nothing is inserted until after this loop, so an unknown customer code
						// stops the whole import with no partial insert.
						var cusId =
						sqlContext.Queryable<CUS_Customer>().First(f => f.CusCode == item.customerCode).Id;
						for (int i = 1; i <= 12; i++)
						{
							// Every record is stamped with the row's year column. For example,
							// year 2021 and i = 3 give "2021-03", and i = 12 gives
							// "2021-12".
							var YearMonth = Convert.ToDateTime(item.year + "-" + i.ToString()).ToString("yyyy-MM");
							var monthPD = MonthContrast(YearMonth);
							// The string from MonthContrast is used as a property name of
							// InputYeartStartPDModel; a blank cell later becomes 0, while
							// non-numeric text makes Convert.ToDecimal throw and fails the import.
							var monthReality = item.GetType().GetProperty(monthPD).GetValue(item)?.ToString();
							Inputs.Add(
								new FU_MonthInput()
								{
									IdCreater = idPerson,
									Creater = Name,
									CreateTime = timezd,	
									IdCustomer= cusId,
									YearMonth = YearMonth,
									MonthReality = string.IsNullOrWhiteSpace(monthReality) ? 0 : Convert.ToDecimal(monthReality),
								}
						);
						}
					}
					// One batch insert of twelve records per kept row; a sheet with no kept rows
					// inserts 0 and returns the failure result.
					var i_items = sqlContext.Insertable(Inputs).ExecuteCommand();
					if (i_items > 0)
					{
						return ResultData.Success("导入成功！");
					}
					else
					{
						return ResultData.Fail("导入失败！");
					}
				}
				else
				{
					return ResultData.Fail("请选择要导入的Excel文件");
				}
			}
			catch (Exception ex)
			{
				// The full exception text goes to the log, while the caller only gets the message.
				LogHelper.WriteLog(ex.ToString(), "分销商年初PD数据导入 报错");
				return ResultData.Fail(ex.Message);
			}
		}
		#endregion 的导入工商年初PD数据

	}
}
