/*
 * Shapes the project list export. Sheet1 inherits from SheetAbs, receives its rows through
 * ListData, and its SetData override walks that list and hands each Item to the inherited
 * InsertListRow. ListData must be set before SetData is called, since a null list makes Count()
 * throw ArgumentNullException, while an empty one simply adds no rows. Item carries the project's
 * names, people, stage and cause texts as strings alongside three decimal ids.
 */
using HH.Project.Utils.ExportExcel.ExportExcelCore;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ralrolix.TorsaNex.WebApi.Template_Models
{
    /// <summary>
    /// Holds no members of its own; it only scopes the nested Sheet1, so the name
    /// Template_ProjectList.Sheet1 does not clash with the other templates' Sheet1 types.
    /// </summary>
    public class Template_ProjectList
    {

        public class Sheet1 : SheetAbs
        {
            /// <summary>
            /// A settable list of Item; SetData reads it, so it needs a value before that call.
            /// </summary>
            public IList<Item> ListData { get; set; }

            /// <summary>
            /// Work happens only when the list has at least one entry; InsertList then does the
            /// iterating.
            /// </summary>
            public override void SetData()
            {
                if (ListData.Count() > 0)
                    InsertList(ListData);
            }

            /// <summary>
            /// Left with an empty body, so whatever value a takes, this sheet adds nothing through
            /// it.
            /// </summary>
            public override void SetData2(int a)
            {
            }

            public void InsertList(IList<Item> Lists)
            {
                foreach (var Item in Lists)
                {
                    // The order of items in the list is the order they are handed over; for
                    // example, a list of three projects yields three calls, first to last.
                    InsertListRow(Item, null, null, null);
                }
            }
            /// <summary>
            /// targetAmount, possibility and both timestamps are strings, so any formatting of
            /// money, rates or dates has to happen before the item is built. idStage, buId and
            /// idProject are non-nullable decimals and read 0 when left unset.
            /// </summary>
            public class Item
            {
                /// <summary>
                /// 序号
                /// </summary>
                public string sn { get; set; }
                /// <summary>
                /// 项目名称
                /// </summary>
                public string projectName { get; set; }
                /// <summary>
                /// 项目负责人
                /// </summary>
                public string projectLeader { get; set; }
                /// <summary>
                /// 事业部
                /// </summary>
                public string buName { get; set; }
                /// <summary>
                /// 终端
                /// </summary>
                public string zhongCustomerName { get; set; }
                /// <summary>
                /// 终端等级
                /// </summary>
                public string zhongLevel { get; set; }
                /// <summary>
                /// 终端销售
                /// </summary>
                public string zhongSales { get; set; }
                /// <summary>
                /// 渠道销售
                /// </summary>
                public string qudaoSales { get; set; }
                /// <summary>
                /// 目标金额
                /// </summary>
                public string targetAmount { get; set; }
                /// <summary>
                /// 赢率
                /// </summary>
                public string possibility { get; set; }
                /// <summary>
                /// 阶段
                /// </summary>
                public string projectStage { get; set; }
                /// <summary>
                /// 项目类型
                /// </summary>
                public string projectType { get; set; }
                /// <summary>
                /// 项目成员
                /// </summary>
                public string projectPersonStr { get; set; }
                /// <summary>
                /// 合作方式
                /// </summary>
                public string cooperationMode { get; set; }
                /// <summary>
                /// 渠道
                /// </summary>
                public string qudaoCustomerName { get; set; }
                /// <summary>
                /// 关键需求
                /// </summary>
                public string keyDemand { get; set; }
                /// <summary>
                /// 关键因素
                /// </summary>
                public string keyFactor { get; set; }
                /// <summary>
                /// 成功原因
                /// </summary>
                public string successCause { get; set; }
                /// <summary>
                /// 暂停原因
                /// </summary>
                public string pauseCause { get; set; }
                /// <summary>
                /// 失败原因
                /// </summary>
                public string failCause { get; set; }
                /// <summary>
                /// 进展情况
                /// </summary>
                public string stageProgress { get; set; }
                /// <summary>
                /// 阶段流程id
                /// </summary>
                public decimal idStage { get; set; }
                /// <summary>
                /// 事业部id
                /// </summary>
                public decimal buId { get; set; }
                /// <summary>
                /// 项目id
                /// </summary>
                public decimal idProject { get; set; }
                /// <summary>
                /// 创建时间
                /// </summary>
                public string createdata { get; set; }
                /// <summary>
                /// 修改时间
                /// </summary>
                public string updatedata { get; set; }
            }
        }
    }
}
