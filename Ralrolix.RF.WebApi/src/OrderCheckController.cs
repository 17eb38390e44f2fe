/*
 * Exposes two authenticated POST endpoints under api/OrderCheck that answer list queries with
 * paged results. Each action ignores any filter fields, builds a fixed in-memory list of three
 * rows, and wraps it in a PagedList whose totals are set by hand while page size and index are
 * copied from the request. The PagedList is returned through ResultData.Success. Any exception is
 * logged under a per-action label and its message is returned as a bare string instead of a
 * ResultData envelope, so callers get two different response shapes.
 */
using HH.Project.Utils.Log;
using Ralrolix.RF.Dtos.OrderCheckDto;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Ralrolix.RF.WebApi
{
    /// <summary>
    /// 订单核报
    /// </summary>
    [Route("api/OrderCheck")]
    [ApiController]
    [HHAuthIdentity]
    public class OrderCheckController : ControllerBase
    {
        #region 报告期
        /// <summary>
        /// 销售业绩明细表列表（国内及合资）
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("SalesPerformanceList")]
        public object SalesPerformanceList(SalesPerformanceParamModel model)
        
        {
            // If model were null, reading model.pageSize below would throw a
            // NullReferenceException, which this block catches and turns into the string response.
            try
            {
                // The three rows are fixed literals. All amount and quota fields are strings, not
                // numbers, so clients get text and must parse it themselves.
                List<SalesPerformanceDataModel> models = new List<SalesPerformanceDataModel>();
                SalesPerformanceDataModel dataModel = new SalesPerformanceDataModel();
                dataModel.state = "已成交";
                dataModel.salesName = "张三";
                dataModel.customerName = "张四";
                dataModel.orderAmount = "20";
                dataModel.dealer = "王老二";
                dataModel.dealerQuta = "50";
                dataModel.confirmSales = "30";
                models.Add(dataModel);
                SalesPerformanceDataModel dataModel11 = new SalesPerformanceDataModel();
                dataModel11.state = "已成交";
                dataModel11.salesName = "王五";
                dataModel11.customerName = "王六";
                dataModel11.orderAmount = "40";
                dataModel11.dealer = "刘老七";
                dataModel11.dealerQuta = "60";
                dataModel11.confirmSales = "50";
                models.Add(dataModel11);
                SalesPerformanceDataModel dataModel12 = new SalesPerformanceDataModel();
                dataModel12.state = "已成交";
                dataModel12.salesName = "李四";
                dataModel12.customerName = "李五";
                dataModel12.orderAmount = "50";
                dataModel12.dealer = "张老八";
                dataModel12.dealerQuta = "80";
                dataModel12.confirmSales = "30";
                models.Add(dataModel12);
                // TotalItemCount and PageCount are set by hand to match the three rows on one
                // page. They must be changed along with the row count, because nothing here
                // derives them from models.Count.
                PagedList<SalesPerformanceDataModel> pagedList = new PagedList<SalesPerformanceDataModel>();
                pagedList.TotalItemCount = 3;
                pagedList.PageCount = 1;
                // Page size and index are only echoed back and never used to slice the list. For
                // example, pageSize 2 with pageIndex 5 still returns all three rows, labelled as
                // page 5 of size 2.
                pagedList.PageSize = model.pageSize;
                pagedList.PageIndex = model.pageIndex;
                pagedList.DataList = models;
                // ResultData.Success wraps the paged list, giving the success response a different
                // shape from the catch branch.
                return ResultData.Success(pagedList);
            }
            catch (Exception ex)
            {
                // The action label is passed as the second argument so log entries from this
                // endpoint can be told apart from the other one.
                LogHelper.WriteLog(ex.Message, "销售业绩明细表列表");
                // Only the exception message goes back to the caller, as a plain string; the stack
                // trace and exception type are dropped.
                return ex.Message;
            }
        }

        /// <summary>
        /// 订单核报列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("OrderVerificationList")]
        public object OrderVerificationList(OrderVerificationParamModel model)

        {
            // Follows the same pattern as SalesPerformanceList, with extra per-row fields:
            // confirmation date, order balance, confirmation flag, reason and postponed months.
            try
            {
                // The dates in confirmDate are ISO-formatted strings, not DateTime values, so any
                // sorting by them is a text comparison.
                List<OrderVerificationDataModel> models = new List<OrderVerificationDataModel>();
                OrderVerificationDataModel dataModel = new OrderVerificationDataModel();
                dataModel.state = "已成交";
                dataModel.confirmDate = "2021-12-14";
                dataModel.salesName = "张三";
                dataModel.customerName = "张四";
                dataModel.orderAmount = "20";
                dataModel.dealer = "王老二";
                dataModel.dealerQuta = "50";
                dataModel.orderBalance = "30";
                dataModel.isConfirm = "是";
                dataModel.reason = "疫情";
                dataModel.postponedMonth = "2";
                models.Add(dataModel);
                OrderVerificationDataModel dataModel11 = new OrderVerificationDataModel();
                dataModel11.state = "已成交";
                dataModel11.confirmDate = "2021-12-13";
                dataModel11.salesName = "张老二";
                dataModel11.customerName = "张老四";
                dataModel11.orderAmount = "40";
                dataModel11.dealer = "王老五";
                dataModel11.dealerQuta = "80";
                dataModel11.orderBalance = "40";
                dataModel11.isConfirm = "是";
                dataModel11.reason = "疫情";
                dataModel11.postponedMonth = "3";
                models.Add(dataModel11);
                OrderVerificationDataModel dataModel12 = new OrderVerificationDataModel();
                dataModel12.state = "已成交";
                dataModel12.confirmDate = "2021-12-12";
                dataModel12.salesName = "王大";
                dataModel12.customerName = "王二";
                dataModel12.orderAmount = "80";
                dataModel12.dealer = "刘六";
                dataModel12.dealerQuta = "50";
                dataModel12.orderBalance = "30";
                dataModel12.isConfirm = "是";
                dataModel12.reason = "疫情";
                dataModel12.postponedMonth = "5";
                models.Add(dataModel12);
                // As above, a total of 3 and a page count of 1 are fixed and have to match the
                // number of rows added.
                PagedList<OrderVerificationDataModel> pagedList = new PagedList<OrderVerificationDataModel>();
                pagedList.TotalItemCount = 3;
                pagedList.PageCount = 1;
                // The request's pageSize and pageIndex are returned unchanged and do not select a
                // subset of rows.
                pagedList.PageSize = model.pageSize;
                pagedList.PageIndex = model.pageIndex;
                pagedList.DataList = models;
                return ResultData.Success(pagedList);
            }
            catch (Exception ex)
            {
                // On failure, the log entry is tagged with this action's own label, and the caller
                // again receives only the raw message string.
                LogHelper.WriteLog(ex.Message, "订单核报列表");
                return ex.Message;
            }
        }
        #endregion 报告期
    }
}
