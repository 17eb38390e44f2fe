/*
 * Describes one sheet of an export built on SheetAbs. The caller sets Year, Month, Area and
 * ListData, then SetData passes the header fields to ReplaceSheetData and writes one row per Item.
 * For a non-empty list it then runs SetRowMargeFollowUp and a CustomerName grouping call. Both of
 * those calls come after the rows are inserted. Item holds a customer name, a type, YTD, twelve
 * monthly values and a Total, all as strings.
 */
using HH.Project.Utils.ExportExcel.ExportExcelCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrolix.RF.WebApi.Template_Models
{
    public class Template_FollowUpForm_Area
    {
        /// <summary>
        /// 用于外部调用的类
        /// 用于赋值工作表sheet
        /// </summary>
        public class Sheet1 : SheetAbs
        {
            public string Year { get; set; }
            public string Month { get; set; }
            public string Area { get; set; }

            /// <summary>
            /// Must be set before SetData runs, because Count() on a null list throws
            /// ArgumentNullException.
            /// </summary>
            public IList<Item> ListData { get; set; }

            public override void SetData()
            {
                //注意:Sheetdata()方法中的this关键字不可省略
                ReplaceSheetData<Sheet1>(this);
                // With an empty list no rows are inserted and both grouping calls are skipped,
                // unlike the National and fen sheets, which call SetRowMargeByGroup regardless.
                if (ListData.Count() > 0)
                {
                    InsertList(ListData);
                    SetRowMargeFollowUp();
                    SetRowMargeByGroup(new string[] { "CustomerName" }, "CustomerName");
                }


            }
            public override void SetData2(int a)
            {

            }
            /// <summary>
            /// 插入一行或多行display列表数据
            /// </summary>
            /// <param name="Lists"></param>
            public void InsertList(IList<Item> Lists)
            {

                // Rows go to InsertListRow one at a time in the list's order, and a null argument
                // throws at the foreach.
                foreach (Item r in Lists)
                {
                    base.InsertListRow(r);
                }
            }

            public class Item
            {
                public string SN { get; set; }

                public string CustomerName { get; set; }

                public string Type { get; set; }
                public string YTD { get; set; }
                public string Jan { get; set; }
                public string Feb { get; set; }
                public string Mar { get; set; }
                public string Apr { get; set; }
                public string May { get; set; }
                public string Jun { get; set; }
                public string Jul { get; set; }
                public string Aug { get; set; }
                public string Sep { get; set; }
                public string Oct { get; set; }
                public string Nov { get; set; }
                public string Dec { get; set; }
                public string Total { get; set; }
            }
        }

    }
}
