/*
 * Serves three POST endpoints that return paged lists wrapped by ResultData.Success. Two of them
 * query log tables through the shared AllCore.sqlContext for records created in a half-open time
 * window, either one calendar year or one month from a given date. They turn each row into display
 * strings and page the rows with ToPageList, which also fills in the total count; the page count
 * is then worked out by rounding the division up. The third builds a fixed set of three region
 * rows on a single page. On any exception, each endpoint logs the message under its own label and
 * returns the raw message string.
 */
using HH.Dingtalk.Core;
using HH.Project.Dtos.世达;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.RF.Dtos.FollowUpDto;
using Ralrolix.RF.WebApi;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrolix.RF.WebApi
{
    public partial class FollowUpController : ControllerBase
    {
       
        /// <summary>
        /// 年初数据导入列表
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("YearBeginList")]
        public object YearBeginList(YearBeginParamModel model)
        {
            try
            {
                var db = AllCore.sqlContext;
                // The window starts at January 1 of the given year and ends before January 1 of
                // the next, e.g. year "2022" gives start 2022-01-01 and end 2023-01-01. If the
                // year string does not parse, a FormatException is thrown and caught below.
                var startTime = Convert.ToDateTime(model.year + "-01-01");
                var endTime = Convert.ToDateTime(model.year + "-01-01").AddYears(1);
                int total = 0;
                // ToPageList sets total by ref to the count of all matching rows, not only the
                // rows on the requested page.
                var pdList = db.Queryable<FU_YearStartPDLog>().Where(w => w.CreateTime >= startTime && w.CreateTime < endTime).Select(s => new YearBeginDataModel
                {
                    inputDate = s.CreateTime.ToString("yyyy-MM-dd"),
                    year = s.CreateTime.ToString("yyyy"),
                    creater = s.Creater,
                    createTime = s.CreateTime.ToString("yyyy-MM-dd HH:mm"),
                }).ToPageList(model.pageIndex, model.pageSize, ref total);

                // Decimal division rounded up, e.g. total 45 and pageSize 20 give 2.25, so 3
                // pages; total 0 gives 0 pages. A pageSize of 0 throws DivideByZeroException,
                // which is caught below.
                var totalPage = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(total) / Convert.ToDecimal(model.pageSize)));
                var pageModel = new PagedList<YearBeginDataModel>
                {
                    TotalItemCount = total,
                    PageCount = totalPage,
                    PageSize = model.pageSize,
                    PageIndex = model.pageIndex,
                    DataList = pdList
                };


                return ResultData.Success(pageModel);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "年初数据导入列表");
                // On failure the caller gets a plain string instead of a ResultData object, so the
                // response shape differs.
                return ex.Message;
            }
        }
        /// <summary>
        /// 月度经销商数据导入列表
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("MonthBeginList")]
        public object MonthBeginList(MonthBeginParamModel model)
        {
            try
            {
                var db = AllCore.sqlContext;
                // searchDate is parsed as given, and the window runs one calendar month from that
                // moment. "2022-03-01" covers March, while a date in mid-month gives a window that
                // spans two months.
                var startTime = Convert.ToDateTime(model.searchDate);
                var endTime = Convert.ToDateTime(model.searchDate).AddMonths(1);
                int total = 0;
                // fillDate keeps only the year and month of the creation time.
                var pdList = db.Queryable<FU_MonthInputLog>().Where(w => w.CreateTime >= startTime && w.CreateTime < endTime).Select(s => new MonthBeginDataModel
                {
                    inputDate = s.CreateTime.ToString("yyyy-MM-dd"),
                    fillDate = s.CreateTime.ToString("yyyy-MM"),
                    creater = s.Creater,
                    createTime = s.CreateTime.ToString("yyyy-MM-dd HH:mm"),
                }).ToPageList(model.pageIndex, model.pageSize, ref total);

                // Same rounded-up page count as in YearBeginList, with the same result when
                // pageSize is 0.
                var totalPage = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(total) / Convert.ToDecimal(model.pageSize)));
                var pageModel = new PagedList<MonthBeginDataModel>
                {
                    TotalItemCount = total,
                    PageCount = totalPage,
                    PageSize = model.pageSize,
                    PageIndex = model.pageIndex,
                    DataList = pdList
                };


                return ResultData.Success(pageModel);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "月度经销商数据导入列表");
                return ex.Message;
            }
        }
        /// <summary>
        /// 大区全维度跟进表
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("RegionAllList")]
        public object RegionAllList(RegionAllParamModel model)
        {
            try
            {
                    // The rows are built in memory with no database query, and only region and
                    // fillDate are set.
                    var getList = new List<RegionAllDataModel>();
                    getList.Add(new RegionAllDataModel()
                    {
                        region = "东区",
                        fillDate = "2021-12"
                    });
                    getList.Add(new RegionAllDataModel()
                    {
                        region = "南区",
                        fillDate = "2021-12"
                    });
                    getList.Add(new RegionAllDataModel()
                    {
                        region = "北区",
                        fillDate = "2021-12"
                    });

                    // TotalItemCount and PageCount are fixed to match the three rows. The page
                    // index and size are copied from the request but do not slice DataList.
                    var pageModel = new PagedList<RegionAllDataModel>
                    {
                        TotalItemCount = 3,
                        PageCount = 1,
                        PageSize = model.pageSize,
                        PageIndex = model.pageIndex,
                        DataList = getList
                    };
              
                

                return ResultData.Success(pageModel);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "大区汇总跟进表导出及查看");
                return ex.Message;
            }
        }
    }
}
