/*
 * Describes the customer contact export template. Sheet1, derived from SheetAbs, holds ListData,
 * and its SetData override passes every Item to the inherited InsertListRow in enumeration order.
 * ListData has to be assigned before SetData, and an empty list leaves the sheet without data
 * rows. Item lists the template columns, one property each.
 */
using HH.Project.Utils.ExportExcel.ExportExcelCore;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ralrolix.TorsaNex.WebApi.Template_Models
{
    /// <summary>
    /// 模板导出客户主联系人
    /// </summary>
    public class Template_Contacts
    {

        public class Sheet1 : SheetAbs
        {
            public IList<Item> ListData { get; set; }

            public override void SetData()
            {
                if (ListData.Count() > 0)
                    InsertList(ListData);
            }

            /// <summary>
            /// The override has an empty body, so the value of a has no effect on this sheet.
            /// </summary>
            public override void SetData2(int a)
            {
            }

            /// <summary>
            /// Public, so callers can also add a list other than ListData; each call passes its
            /// items on again, with no check for duplicates.
            /// </summary>
            public void InsertList(IList<Item> Lists)
            {
                foreach (var Item in Lists)
                {
                    // Null fills the three remaining parameters of the base method on every row.
                    InsertListRow(Item, null, null, null);
                }
            }
            /// <summary>
            /// ID is a non-nullable decimal, so a contact built without it carries 0 rather than
            /// null. Every other property is a string, so codes, phone numbers and ;01;02; style
            /// lists stay as text with no parsing here.
            /// </summary>
            public class Item
            {
                /// <summary>
                /// ID非必填，若系统已存在此联系人，则用ID定位联系人
                /// </summary>
                public decimal ID { get; set; }
                /// <summary>
                /// 用于对应 终端/渠道上传模板上的编号列"[序号]*"，用于批量新增终端/渠道关联联系人
                /// </summary>
                public string SN { get; set; }
                /// <summary>
                /// 客户名称； 若设置了ID，则此字段非必填 若设置了SN而没有填写ID，则此字段同样不需要填写(以异常 导出的形式返回当行数据展示表头为“*客户名称")；
                /// </summary>
                public string PUName { get; set; }
                /// <summary>
                /// 企业，必填。 终端/渠道类型，只能填写其中一种或者组合，多个由英文半角;分割，避免错误分割，前后后都添加 分隔符 e.g. ;01;02;
                /// </summary>
                public string company { get; set; }
                /// <summary>
                /// 姓名，必填。
                /// </summary>
                public string name { get; set; }
                /// <summary>
                /// 科室类型编码，非必填，固定几种科室类型，flag=17
                /// </summary>
                public string deptType { get; set; }
                /// <summary>
                /// 科室类型， 非必填，当科室类型名在flag=17类型中不存在，则该类型名会直接添加，备注“未定义科室”为 科室类型说明；
                /// </summary>
                public string deptDescribe { get; set; }
                /// <summary>
                /// 职务类型编码，非必填，flag=18
                /// </summary>
                public string PositionType { get; set; }
                /// <summary>
                /// 职务类型， 非必填，当类型名在flag=18中不存在，则该类型名会直接添加备注为“未定义职务”为 类型说明；
                /// </summary>
                public string PositionDescribe { get; set; }
                /// <summary>
                /// 家庭电话，非必填
                /// </summary>
                public string Landline { get; set; }
                /// <summary>
                /// 联系电话，非必填
                /// </summary>
                public string phone { get; set; }
                /// <summary>
                /// 电子邮箱，选填
                /// </summary>
                public string Mail { get; set; }
                /// <summary>
                /// 关联项目名称，非必填，根据项目名称是否重复反馈错误信息， 若有名称一样的多个项目，需要在模板列编辑项目id（字数限制1000）
                /// </summary>
                public string project { get; set; }
            }
        }
    }
}
