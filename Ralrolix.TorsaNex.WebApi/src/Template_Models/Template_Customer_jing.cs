using HH.Project.Utils.ExportExcel.ExportExcelCore;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ralrolix.TorsaNex.WebApi.Template_Models
{
    /// <summary>
    /// 模板导出渠道（经销商）客户
    /// </summary>
    public class Template_Customer_jing
    {

        /// <summary>
        /// Distributor customer template sheet. It shares its first thirteen fields with the other
        /// customer templates and adds distributor-specific ones.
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
            /// Writes one row per distributor, in list order, with the three extra InsertListRow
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
            /// All fields are strings, including the amounts, discount and signing date, so no
            /// numeric or date conversion happens here. Blank or non-numeric text passes through as
            /// is. The status field is named enable here, whereas the terminal and channel
            /// templates call it states. Coded fields use the flag lists named in their comments,
            /// for example Level uses flag=75 and DistributorType uses flag=32.
            /// </summary>
            public class Item
            {
                /// <summary>
                /// 用于对应 后续流程关联渠道用，编辑规则为： 批量新增关联子项的数据模板 ，同一批次数据如果有电话则以后面的电话为准（溢出电话全部舍弃）
                /// </summary>
                public string SN { get; set; }
                /// <summary>
                /// 可忽略。创建客户时为了避免同名客户，若没有，则以“一键操作” 以机构缩写模糊匹配规则生成，若想要自己定义，则可以添加客户编号；（编辑后不会回填customer_code，以导出数据中填写customer_code信息为准）
                /// </summary>
                public string code { get; set; }
                /// <summary>
                /// 渠道客户名称，必填，
                /// </summary>
                public string name { get; set; }
                /// <summary>
                /// 渠道负责人。一键操作：内部关系不指在此值，只有当职能为““商务之后用于销售分配 只为BO，运营赋权额AM时，需要将客户信息移交给AM负责，则选择商务账号，（默认与导入的人一致，且禁止修改，之后用于销售分配），若找对应的联系人信息则先去【联系人】；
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
                /// 渠道电话，非必填 填写格式如下为符合导入格式，可按格式一键导出后保存数据 多号码以英文逗号分隔 特殊备注 order by phone=17 型则为安卓优先ucdesk对接顺序， 此项由研发后台操作与线上该功能使用一致， 默认异常 不是0开头的座机号则后台统一加电话格式
                /// </summary>
                public string phone { get; set; }
                /// <summary>
                /// 渠道地址；选填，产生的标签规则通用内核对其，若不填写，则默认不在所在地；
                /// </summary>
                public string address { get; set; }
                /// <summary>
                /// 渠道邮编，非必填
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
                /// 柜台货架编号
                /// </summary>
                public string DisplayRackNumber { get; set; }
                /// <summary>
                /// 所属分销商，非必填 填写框架体系客户对应dealer 字段
                /// </summary>
                public string fenCustomer { get; set; }
                /// <summary>
                /// 注册资本，非必填
                /// </summary>
                public string RegisteredCapital { get; set; }
                /// <summary>
                /// 经销商类型，非必填 flag=32
                /// </summary>
                public string DistributorType { get; set; }
                /// <summary>
                /// 法人，非必填
                /// </summary>
                public string LegalPerson { get; set; }
                /// <summary>
                /// 株洲负责人，非必填
                /// </summary>
                public string BusinessOwner { get; set; }
                /// <summary>
                /// 竞争品牌，非必填
                /// </summary>
                public string CompetingGoods { get; set; }
                /// <summary>
                /// 价格折扣，非必填
                /// </summary>
                public string PriceDiscount { get; set; }
                /// <summary>
                /// 首次采购额，非必填
                /// </summary>
                public string FirstPurchaseAmount { get; set; }
                /// <summary>
                /// 月年累计采购额，非必填
                /// </summary>
                public string EndYearPurchaseAmount { get; set; }
                /// <summary>
                /// 签订时间，非必填
                /// </summary>
                public string SigningDate { get; set; }
                /// <summary>
                /// 客户能力判断，非必填
                /// </summary>
                public string CustomerAbility { get; set; }
                /// <summary>
                /// 客户等级，非必填 flag=75
                /// </summary>
                public string Level { get; set; }
                /// <summary>
                /// 客户类别，非必填 flag=3
                /// </summary>
                public string BusinessType { get; set; }
                /// <summary>
                /// 经营备注，非必填
                /// </summary>
                public string BusinessMemo { get; set; }
                /// <summary>
                /// 客户所属类型，非必填 flag=76
                /// </summary>
                public string customerType { get; set; }
                /// <summary>
                /// 客户运营阶段，编辑规则请丰富 非必填 flag=14
                /// </summary>
                public string visitStage { get; set; }
                /// <summary>
                /// 客户访问类型，编辑规则请丰富 非必填 flag=15
                /// </summary>
                public string visitStatus { get; set; }
                /// <summary>
                /// 档案编号，非必填
                /// </summary>
                public string MicrofilmId { get; set; }
                /// <summary>
                /// 状态，非必填 只能填写 （监管权限者，“启用”，“启用员工” 不可填写） flag=1 联动审批状态
                /// </summary>
                public string enable { get; set; }
            }
        }
    }
}
