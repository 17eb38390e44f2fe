/*
 * Defines the rows for a workbench statistics export. Sheet1, a SheetAbs subclass, carries a list
 * of Item records, and its SetData override hands each record to the inherited InsertListRow in
 * enumeration order. The caller fills ListData before SetData runs. Item keeps visit and form
 * counts as int and both amounts as decimal.
 */
using HH.Project.Utils.ExportExcel.ExportExcelCore;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ralrolix.TorsaNex.WebApi.Template_Models
{
    /// <summary>
    /// 获取工作台统计借口
    /// </summary>
    public class AppHomeExportModel
    {

        /// <summary>
        /// Nested in an otherwise empty outer class, so the sheet type is referred to as
        /// AppHomeExportModel.Sheet1.
        /// </summary>
        public class Sheet1 : SheetAbs
        {
            public IList<Item> ListData { get; set; }

            public override void SetData()
            {
                // Count() throws ArgumentNullException if ListData was never assigned; an empty
                // list skips InsertList and adds nothing.
                if (ListData.Count() > 0)
                    InsertList(ListData);
            }

            public override void SetData2(int a)
            {
            }

            public void InsertList(IList<Item> Lists)
            {
                foreach (var Item in Lists)
                {
                    // The three trailing arguments are always passed as null, so only the item
                    // itself reaches the base method.
                    InsertListRow(Item, null, null, null);
                }
            }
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
                /// 拜访-终端
                /// </summary>
                public int VisitZD { get; set; }
                /// <summary>
                /// 拜访-渠道
                /// </summary>
                public int VisitQD { get; set; }
                /// <summary>
                /// 待处理表单
                /// </summary>
                public int VisitUnapproved { get; set; }
                /// <summary>
                /// 待审批表单
                /// </summary>
                public int VisitReviewed { get; set; }
                /// <summary>
                /// 总金额
                /// </summary>
                public decimal Money { get; set; }
                /// <summary>
                /// 终端总金额
                /// </summary>
                public decimal ApprovalMoney { get; set; }
            }
        }
    }
}
