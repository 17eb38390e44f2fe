/*
 * Maps a month number from 1 to 12 onto the matching month column of a follow-up row item. It can
 * write one string value into that column, or sum that column across a list of rows as decimals.
 * Both helpers use the same numbering, so a value written by InsertMonthData for month i is read
 * back by GetTotalData for that same i. Month numbers outside 1 to 12 match no branch.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrolix.RF.WebApi
{
    public partial class FollowUpController : ControllerBase
    {
        #region 图表底部查询接口
        /// <summary>
        /// Each check is independent, so one branch runs for any i from 1 to 12. For any other i
        /// the item is left unchanged; for example, i = 13 writes nothing.
        /// </summary>
        void InsertMonthData(Template_Models.Template_FollowUpForm_fen.Sheet1.Item data, string val, int i)
        {
            if (i == 1)
            {
                data.Jan = val;
            }
            if (i == 2)
            {
                data.Feb = val;
            }
            if (i == 3)
            {
                data.Mar = val;
            }
            if (i == 4)
            {
                data.Apr = val;
            }
            if (i == 5)
            {
                data.May = val;
            }
            if (i == 6)
            {
                data.Jun = val;
            }
            if (i == 7)
            {
                data.Jul = val;
            }
            if (i == 8)
            {
                data.Aug = val;
            }
            if (i == 9)
            {
                data.Sep = val;
            }
            if (i == 10)
            {
                data.Oct = val;
            }
            if (i == 11)
            {
                data.Nov = val;
            }
            if (i == 12)
            {
                data.Dec = val;
            }
        }
        decimal GetTotalData(List<Template_Models.Template_FollowUpForm_fen.Sheet1.Item> dataPD, int i)
        {
            // Starting at zero means an i outside 1 to 12 returns 0 without reading any row. An
            // empty list also sums to 0.
            decimal result1 = 0;
            if (i == 1)
            {
                // Convert.ToDecimal parses each month string with the current culture. A null
                // string counts as 0, while non-numeric text throws a FormatException. For
                // example, with a dot as the decimal separator, "1.5" and "2" sum to 3.5.
                result1 = dataPD.Sum(s => Convert.ToDecimal(s.Jan));
            }
            if (i == 2)
            {
                result1 = dataPD.Sum(s => Convert.ToDecimal(s.Feb));
            }
            if (i == 3)
            {
                result1 = dataPD.Sum(s => Convert.ToDecimal(s.Mar));
            }
            if (i == 4)
            {
                result1 = dataPD.Sum(s => Convert.ToDecimal(s.Apr));
            }
            if (i == 5)
            {
                result1 = dataPD.Sum(s => Convert.ToDecimal(s.May));
            }
            if (i == 6)
            {
                result1 = dataPD.Sum(s => Convert.ToDecimal(s.Jun));
            }
            if (i == 7)
            {
                result1 = dataPD.Sum(s => Convert.ToDecimal(s.Jul));
            }
            if (i == 8)
            {
                result1 = dataPD.Sum(s => Convert.ToDecimal(s.Aug));
            }
            if (i == 9)
            {
                result1 = dataPD.Sum(s => Convert.ToDecimal(s.Sep));
            }
            if (i == 10)
            {
                result1 = dataPD.Sum(s => Convert.ToDecimal(s.Oct));
            }
            if (i == 11)
            {
                result1 = dataPD.Sum(s => Convert.ToDecimal(s.Nov));
            }
            if (i == 12)
            {
                result1 = dataPD.Sum(s => Convert.ToDecimal(s.Dec));
            }
            return result1;
        }
        #endregion
    }
}
