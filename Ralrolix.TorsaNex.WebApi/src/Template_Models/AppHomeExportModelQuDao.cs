using HH.Project.Utils.ExportExcel.ExportExcelCore;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ralrolix.TorsaNex.WebApi.Template_Models
{
    /// <summary>
    /// 获取工作台统计借口
    /// </summary>
    public class AppHomeExportModelQuDao
    {

        /// <summary>
        /// Per-channel sheet. Unlike the dashboard sheet it carries only the channel visit count,
        /// and every category column is a string.
        /// </summary>
        public class Sheet1 : SheetAbs
        {
            /// <summary>
            /// Must be assigned before SetData runs. A null list makes the LINQ Count() call throw
            /// ArgumentNullException.
            /// </summary>
            public IList<Item> ListData { get; set; }

            /// <summary>
            /// Rows are written only when the list has at least one record, so an empty list leaves
            /// the sheet without data rows.
            /// </summary>
            public override void SetData()
            {
                if (ListData.Count() > 0)
                    InsertList(ListData);
            }

            /// <summary>
            /// Does nothing for this sheet. It exists only to satisfy the SheetAbs override.
            /// </summary>
            public override void SetData2(int a)
            {
            }

            /// <summary>
            /// Writes the records one by one in list order, passing null for the three extra
            /// InsertListRow arguments.
            /// </summary>
            public void InsertList(IList<Item> Lists)
            {
                foreach (var Item in Lists)
                {
                    InsertListRow(Item, null, null, null);
                }
            }
            /// <summary>
            /// Apart from Bu, Type, Sales and Date, the category columns are strings rather than
            /// numbers, so a cell can hold an empty value as well as a count.
            /// </summary>
            public class Item
            {
                /// <summary>
                /// 事业部
                /// </summary>
                public string Bu { get; set; }
                /// <summary>
                /// 类型
                /// </summary>
                public string Type { get; set; }
                /// <summary>
                /// 销售
                /// </summary>
                public string Sales { get; set; }
                /// <summary>
                /// 时间
                /// </summary>
                public string Date { get; set; }
                /// <summary>
                /// 拜访-渠道
                /// </summary>
                public int VisitQD { get; set; }
                /// <summary>
                /// 州际 1
                /// </summary>
                public string A { get; set; }
                /// <summary>
                /// 州际 2
                /// </summary>
                public string B { get; set; }
                /// <summary>
                /// 州际 3
                /// </summary>
                public string C { get; set; }
                /// <summary>
                /// 州际 其他
                /// </summary>
                public string OtherWJ { get; set; }
                /// <summary>
                /// 连锁 A 知名
                /// </summary>
                public string YB { get; set; }
                /// <summary>
                /// 连锁 B 外资
                /// </summary>
                public string BW { get; set; }
                /// <summary>
                /// 连锁 C 区域
                /// </summary>
                public string QW { get; set; }
                /// <summary>
                /// 连锁 其他
                /// </summary>
                public string OtherLB { get; set; }
                /// <summary>
                /// 单体 KA
                /// </summary>
                public string KA { get; set; }
                /// <summary>
                /// 单体 非KA
                /// </summary>
                public string FKA { get; set; }
                /// <summary>
                /// 单体 其他品牌
                /// </summary>
                public string OtherQBPT { get; set; }
            }
        }
    }
}
