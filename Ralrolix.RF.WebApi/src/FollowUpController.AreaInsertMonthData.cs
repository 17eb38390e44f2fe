/*
 * Sets one month's value on a follow-up area row, chosen by a month number from 1 to 12, and logs
 * the assignment under the "OP" category. The single private helper tests the number against each
 * month in turn with separate if checks and writes to the matching month field.
 */
using Microsoft.AspNetCore.Mvc;
using HH.Project.Utils.Log;

namespace Ralrolix.RF.WebApi
{
    /// <summary>
    /// 跟进
    /// </summary>
    public partial class FollowUpController : ControllerBase
    {


        #region Helper

        /// <summary>
        /// 根据使用区域月份的现状插入对应的月份数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="val"></param>
        /// <param name="i"></param>
        private void AreaInsertMonthData(Template_Models.Template_FollowUpForm_Area.Sheet1.Item data, string val, int i)
        {
            // Each month uses its own if, not else-if; since i equals at most one value, one field
            // at most is set. For example, i = 3 with val "5" sets data.Mar to "5".
            if (i == 1)
            {
                data.Jan = val;
                // The log line joins the customer name, a colon, the month number, 月份 and the
                // value, so i = 1 with val "5" logs CustomerName followed by ":1月份5".
                LogHelper.WriteLog(data.CustomerName + ":" + i.ToString() + "月份" + val, "OP");
            }
            if (i == 2)
            {
                data.Feb = val;
                LogHelper.WriteLog(data.CustomerName + ":" + i.ToString() + "月份" + val, "OP");
            }
            if (i == 3)
            {
                data.Mar = val;
                LogHelper.WriteLog(data.CustomerName + ":" + i.ToString() + "月份" + val, "OP");
            }
            if (i == 4)
            {
                data.Apr = val;
                LogHelper.WriteLog(data.CustomerName + ":" + i.ToString() + "月份" + val, "OP");
            }
            if (i == 5)
            {
                data.May = val;
                LogHelper.WriteLog(data.CustomerName + ":" + i.ToString() + "月份" + val, "OP");
            }
            if (i == 6)
            {
                data.Jun = val;
                LogHelper.WriteLog(data.CustomerName + ":" + i.ToString() + "月份" + val, "OP");
            }
            if (i == 7)
            {
                data.Jul = val;
                LogHelper.WriteLog(data.CustomerName + ":" + i.ToString() + "月份" + val, "OP");
            }
            if (i == 8)
            {
                data.Aug = val;
                LogHelper.WriteLog(data.CustomerName + ":" + i.ToString() + "月份" + val, "OP");
            }
            if (i == 9)
            {
                data.Sep = val;
                LogHelper.WriteLog(data.CustomerName + ":" + i.ToString() + "月份" + val, "OP");
            }
            if (i == 10)
            {
                data.Oct = val;
                LogHelper.WriteLog(data.CustomerName + ":" + i.ToString() + "月份" + val, "OP");
            }
            if (i == 11)
            {
                data.Nov = val;
                LogHelper.WriteLog(data.CustomerName + ":" + i.ToString() + "月份" + val, "OP");
            }
            if (i == 12)
            {
                // December is the last case. An i of 0, 13 or below 1 matches no branch, so the
                // row is left unchanged and nothing is logged.
                data.Dec = val;
                LogHelper.WriteLog(data.CustomerName + ":" + i.ToString() + "月份" + val, "OP");
            }
        }
        #endregion
    }
}
