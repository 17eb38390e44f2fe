using HH.Project.Utils.ExportExcel.ExportExcelCore;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ralrolix.TorsaNex.WebApi.Template_Models
{
    /// <summary>
    /// 模板导出终端客户
    /// </summary>
    public class Template_Customer_zhong
    {

        /// <summary>
        /// Terminal customer template sheet. It shares its first thirteen fields with the channel
        /// and distributor templates and adds terminal-specific ones.
        /// </summary>
        public class Sheet1 : SheetAbs
        {
            /// <summary>
            /// Must be assigned before SetData runs. A null list makes the LINQ Count() call throw
            /// ArgumentNullException.
            /// </summary>
            public IList<Item> ListData { get; set; }

            /// <summary>
            /// An empty list produces a sheet with no data rows.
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
            /// Writes one row per terminal, in list order, with the three extra InsertListRow
            /// arguments left null.
            /// </summary>
            public void InsertList(IList<Item> Lists)
            {
                foreach (var Item in Lists)
                {
                    InsertListRow(Item, null, null, null);
                }
            }
            /// <summary>
            /// Every field is a string. GoodsTypeId holds several codes with the separator on both
            /// ends, e.g. ";01;02;", so that each code can be matched whole. Both Scale and
            /// CustomerSize describe terminal size: Scale is tied to flag=29 and CustomerSize has
            /// no flag. Purchase amounts are text, so they are written without numeric conversion.
            /// </summary>
            public class Item
            {
                /// <summary>
                /// 用于对应 后续流程关联终端用，编辑规则为： 批量新增关联子项的数据模板 ，同一批次数据如果有电话则以后面的电话为准（溢出电话全部舍弃）
                /// </summary>
                public string SN { get; set; }
                /// <summary>
                /// 可忽略。创建客户时为了避免同名客户，若没有，则以“一键操作” 以机构缩写模糊匹配规则生成，若想要自己定义，则可以添加客户编号；（编辑后不会回填customer_code，以导出数据中填写customer_code信息为准）
                /// </summary>
                public string code { get; set; }
                /// <summary>
                /// 终端客户名称，必填，
                /// </summary>
                public string name { get; set; }
                /// <summary>
                /// 终端负责人。一键操作：内部关系不指在此值，只有当职能为““商务之后用于销售分配 只为BO，运营赋权额AM时，需要将客户信息移交给AM负责，则选择商务账号，（默认与导入的人一致，且禁止修改，之后用于销售分配），若找对应的联系人信息则先去【联系人】；
                /// </summary>
                public string sales { get; set; }
                /// <summary>
                /// 客户账号，可包含小数点，有机构权限时，可填写，为其他事业部，
                /// </summary>
                public string bu { get; set; }
                /// <summary>
                /// 大区；非必填，选择地区，用于标签模糊匹配，前后忽略最后一个地区进行不同名称转换，若无则不填
                /// </summary>
                public string area { get; set; }
                /// <summary>
                /// 省；选填，导出的后续可能为空，尽量同一个数据模板进行导出，否则可能出现空值现象；选择 标准 省级相应名称；
                /// </summary>
                public string province { get; set; }
                /// <summary>
                /// 地区；选填，导出的后续可能为空，尽量同一个数据模板进行导出，否则可能出现空值现象，选择标准 地区；
                /// </summary>
                public string city { get; set; }
                /// <summary>
                /// 终端电话，非必填 填写格式如下为符合导入格式，可按格式一键导出后保存数据 多号码以英文逗号分隔 特殊备注 order by phone=17 型则为安卓优先ucdesk对接顺序， 此项由研发后台操作与线上该功能使用一致， 默认异常 不是0开头的座机号则后台统一加电话格式
                /// </summary>
                public string phone { get; set; }
                /// <summary>
                /// 终端地址；选填，产生的标签规则通用内核对其，若不填写，则默认不在所在地；
                /// </summary>
                public string address { get; set; }
                /// <summary>
                /// 终端邮编，非必填
                /// </summary>
                public string zipCode { get; set; }
                /// <summary>
                /// 属性 非必填 flag=7
                /// </summary>
                public string nature { get; set; }
                /// <summary>
                /// 建店时间，非必填 格式为2020-3-05，
                /// </summary>
                public string createTime { get; set; }
                /// <summary>
                /// 终端规模，非必填 flag=29
                /// </summary>
                public string Scale { get; set; }
                /// <summary>
                /// 年采购量，非必填
                /// </summary>
                public string AnnualPurchasingVolum { get; set; }
                /// <summary>
                /// 竞争品牌，非必填
                /// </summary>
                public string TeminalCompetingGoods { get; set; }
                /// <summary>
                /// 采购品类编码，非必填 多个由英文半角;分割，避免错误分割，前后后都添加 分隔符 e.g. ;01;02; flag=77
                /// </summary>
                public string GoodsTypeId { get; set; }
                /// <summary>
                /// 终端采购金额，非必填
                /// </summary>
                public string GoodsAmount { get; set; }
                /// <summary>
                /// 所属行业编码，非必填 flag=28
                /// </summary>
                public string Industry { get; set; }
                /// <summary>
                /// 需求产品类型编码，非必填 flag=79
                /// </summary>
                public string ProductDemand { get; set; }
                /// <summary>
                /// 品牌选择，非必填 flag=30
                /// </summary>
                public string Brand { get; set; }
                /// <summary>
                /// 类型选择，非必填 flag=31
                /// </summary>
                public string Type { get; set; }
                /// <summary>
                /// 终端等级，非必填 flag=12
                /// </summary>
                public string TeminalLevel { get; set; }
                /// <summary>
                /// 信息来源，非必填
                /// </summary>
                public string InfomationSource { get; set; }
                /// <summary>
                /// 客户所属类型，非必填 flag=78
                /// </summary>
                public string customerType { get; set; }
                /// <summary>
                /// 终端备注，非必填
                /// </summary>
                public string Memo { get; set; }
                /// <summary>
                /// 客户运营阶段，编辑规则请丰富 非必填 flag=14
                /// </summary>
                public string visitStage { get; set; }
                /// <summary>
                /// 客户访问类型，编辑规则请丰富 非必填 flag=15
                /// </summary>
                public string visitStatus { get; set; }
                /// <summary>
                /// 终端规模，非必填
                /// </summary>
                public string CustomerSize { get; set; }
                /// <summary>
                /// 招投标月份，非必填
                /// </summary>
                public string BiddingMonth { get; set; }
                /// <summary>
                /// 招投标方式，非必填 flag=33
                /// </summary>
                public string BiddingForm { get; set; }
                /// <summary>
                /// 是否有平台，非必填 flag=16
                /// </summary>
                public string PlatForm { get; set; }
                /// <summary>
                /// 现有分销商，非必填
                /// </summary>
                public string Supplier { get; set; }
                /// <summary>
                /// 状态，非必填 只能填写 （监管权限者，“启用”，“启用员工” 不可填写） flag=1 联动审批状态
                /// </summary>
                public string states { get; set; }
            }
        }
    }
}
