/*
 * Describes one sheet of an export built on SheetAbs, with header values Year, Month and BuName
 * and a list of Item rows. SetData passes the header fields to ReplaceSheetData and inserts each
 * Item in order. It then makes one SetRowMargeByGroup call with six column names and CustomerName
 * as the key. Besides the monthly string columns, Item carries the extra columns wenti, duiche,
 * time and person plus a decimal idCustomer.
 */
using HH.Project.Utils.ExportExcel.ExportExcelCore;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Ralrolix.RF.WebApi.Template_Models
{
    public class Template_FollowUpForm_fen
    {
        /// <summary>
        /// 用于外部调用的类
        /// 用于赋值工作表sheet
        /// </summary>
        public class Sheet1 : SheetAbs
        {
            public string Year { get; set; }
            public string Month { get; set; }
            public string BuName { get; set; }

            public IList<Item> ListData { get; set; }

            public override void SetData()
            {
                //注意:Sheetdata()方法中的this关键字不可省略
                ReplaceSheetData<Sheet1>(this);
                // ListData must be non-null because Count() throws on null. An empty list inserts
                // nothing, but the grouping call below still runs.
                if (ListData.Count() > 0)
                {
                    InsertList(ListData);
                }
                // All six listed columns go in a single call with CustomerName as the second
                // argument, rather than one call per column as in the National sheet.
                SetRowMargeByGroup(new string[] { "SN", "CustomerName", "wenti", "duiche", "time", "person" }, "CustomerName");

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

                foreach (Item r in Lists)
                {
                    base.InsertListRow(r);
                }
            }

            public class Item
            {
                public string SN { get; set; }
                /// <summary>
                /// The only non-string property, and it is not among the column names given to
                /// SetRowMargeByGroup.
                /// </summary>
                public decimal idCustomer { get; set; }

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
                public string  wenti {get;set;}
                public string  duiche {get;set;}
                public string  time {get;set;}
                public string  person {get;set;}
            }
        }

    }
}
