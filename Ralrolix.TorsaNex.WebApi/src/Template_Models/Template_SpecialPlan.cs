/*
 * Models the special plan export. Sheet1 extends SheetAbs, takes its rows from ListData, and
 * SetData forwards each Item to the inherited InsertListRow one at a time. ListData needs a value
 * before SetData, because Count() on a null list throws ArgumentNullException; an empty list adds
 * nothing. Item holds a plan with its owner, its check-in and check-out details and its target
 * customers.
 */
using HH.Project.Utils.ExportExcel.ExportExcelCore;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ralrolix.TorsaNex.WebApi.Template_Models
{
    /// <summary>
    /// Only a container for the nested Sheet1, which is addressed as Template_SpecialPlan.Sheet1.
    /// </summary>
    public class Template_SpecialPlan
    {

        public class Sheet1 : SheetAbs
        {
            /// <summary>
            /// Must be set before SetData; only its count and its items are read.
            /// </summary>
            public IList<Item> ListData { get; set; }

            public override void SetData()
            {
                // The check avoids calling InsertList for an empty list; with one or more items,
                // every item is forwarded.
                if (ListData.Count() > 0)
                    InsertList(ListData);
            }

            /// <summary>
            /// Empty override: any a is ignored and nothing is written.
            /// </summary>
            public override void SetData2(int a)
            {
            }

            /// <summary>
            /// Callers may pass any list directly; nothing here filters null entries, so each
            /// element, null or not, reaches InsertListRow.
            /// </summary>
            public void InsertList(IList<Item> Lists)
            {
                foreach (var Item in Lists)
                {
                    InsertListRow(Item, null, null, null);
                }
            }
            /// <summary>
            /// IntendedAmount is the only Nullable&lt;decimal&gt;, so a plan with no amount keeps
            /// null instead of 0. Coordinates, times and dates are strings; a longitude, for
            /// example, arrives as text exactly as set and is not checked or rounded here.
            /// </summary>
            public class Item
            {
                /// <summary>
                /// 负责人
                /// </summary>
                public string Name { get; set; }
                /// <summary>
                /// 负责人手机号
                /// </summary>
                public string PsnMobilePhone { get; set; }
                /// <summary>
                /// 计划日期
                /// </summary>
                public string PlanDate { get; set; }
                /// <summary>
                /// 计划类型
                /// </summary>
                public string plantype { get; set; }
                /// <summary>
                /// 备注
                /// </summary>
                public string Memo { get; set; }
                /// <summary>
                /// 计划标题
                /// </summary>
                public string plantitle { get; set; }
                /// <summary>
                /// 打卡地址
                /// </summary>
                public string address { get; set; }
                /// <summary>
                /// 打卡经度
                /// </summary>
                public string longitude { get; set; }
                /// <summary>
                /// 打卡纬度
                /// </summary>
                public string latitude { get; set; }
                /// <summary>
                /// 上班打卡地址
                /// </summary>
                public string inaddress { get; set; }
                /// <summary>
                /// 上班打卡经度
                /// </summary>
                public string inlongitude { get; set; }
                /// <summary>
                /// 上班打卡纬度
                /// </summary>
                public string inlatitude { get; set; }
                /// <summary>
                /// 上班打卡时间
                /// </summary>
                public string insigndatetime { get; set; }
                /// <summary>
                /// 下班打卡地址
                /// </summary>
                public string outaddress { get; set; }
                /// <summary>
                /// 下班打卡经度
                /// </summary>
                public string outlongitude { get; set; }
                /// <summary>
                /// 下班打卡纬度
                /// </summary>
                public string outlatitude { get; set; }
                /// <summary>
                /// 下班打卡时间
                /// </summary>
                public string outsigndatetime { get; set; }
                /// <summary>
                /// 目标终端
                /// </summary>
                public string TerminalSelect { get; set; }
                /// <summary>
                /// 目标渠道
                /// </summary>
                public string SupplierSelect { get; set; }
                /// <summary>
                /// 意向金额（万）
                /// </summary>
                public Nullable<decimal> IntendedAmount { get; set; }
                /// <summary>
                /// 预计成交时间
                /// </summary>
                public string IntentionTime { get; set; }
            }
        }
    }
}
