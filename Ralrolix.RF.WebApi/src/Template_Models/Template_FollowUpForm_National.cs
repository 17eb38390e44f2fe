/*
 * Describes one sheet of an export built on SheetAbs, with header values Year and Month and a list
 * of Item rows. Each Item holds a customer, a type, YTD, twelve month columns and a Total. SetData
 * first hands the header fields to ReplaceSheetData, then inserts each Item. It then calls
 * SetRowMargeByGroup for SN and afterwards for CustomerName.
 */
using HH.Project.Utils.ExportExcel.ExportExcelCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrolix.RF.WebApi.Template_Models
{
    public class Template_FollowUpForm_National
    {
        /// <summary>
        /// 用于外部调用的类
        /// 用于赋值工作表sheet
        /// </summary>
        public class Sheet1 : SheetAbs
        {
            public string Year { get; set; }
            public string Month { get; set; }

            public IList<Item> ListData { get; set; }

            public override void SetData()
            {
                //注意:Sheetdata()方法中的this关键字不可省略
                ReplaceSheetData<Sheet1>(this);
                // A null ListData throws here from Count(), while an empty list simply writes no
                // rows.
                if (ListData.Count() > 0)
                {
                    InsertList(ListData);
                }
                // Runs even when ListData is empty, unlike the Area sheet. SN is handled before
                // CustomerName, and each call is keyed on a single column.
                SetRowMargeByGroup(new string[] { "SN" }, "SN");
                SetRowMargeByGroup(new string[] { "CustomerName" }, "CustomerName");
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

                // Each Item is passed to InsertListRow in list order.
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
