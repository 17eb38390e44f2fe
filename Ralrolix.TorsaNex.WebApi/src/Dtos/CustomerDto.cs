/*
 * Holds the request and response shapes for customer records. They cover dropdown and fuzzy-search
 * queries for business units, regions, industries, product demands, customers and people, and
 * lookups of SAP details and existing company data. Picture upload and delete, add requests for
 * the distribution/direct-supply, channel and terminal kinds, and one merged edit request are also
 * here. Then come state change, delete and duplicate rows, spreadsheet import rows for the three
 * customer kinds and for contacts, and product trial list, detail and update shapes. Non-nullable
 * ids bind as 0 when omitted, and every import column is a string.
 */
using System.Collections.Generic;

namespace Ralrolix.TorsaNex.Dtos.CustomerDto
{
    /// <summary>
    /// 下拉列表
    /// </summary>
    public class GetDropDownListDataModel
    {
        /// <summary>
        /// This type has the same name as the dropdown item in the ContactsDto namespace, so a file
        /// importing both namespaces must qualify which one it means.
        /// </summary>
        public decimal Id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// 事业部Id 请求参数
    /// </summary>
    public class getIdParamModel
    {
        /// <summary>
        /// BUid is a non-nullable decimal, so a request that omits it binds 0 rather than null, and
        /// a check for a missing unit has to test for 0.
        /// </summary>
        public decimal BUid { get; set; }
    }

    /// <summary>
    /// 城市下拉 请求参数
    /// </summary>
    public class GetCityParamModel
    {
        public decimal idProvince { get; set; }
    }

    /// <summary>
    /// 多省份城市下拉 请求参数
    /// </summary>
    public class GetCityToProvinceParamModel
    {
        /// <summary>
        /// This takes several province ids at once, unlike GetCityParamModel's single id. The list
        /// has no initializer, so it is null when omitted, and duplicates are kept.
        /// </summary>
        public List<decimal> idProvince { get; set; }
    }

    /// <summary>
    /// 地区下拉 请求参数
    /// </summary>
    public class GetAreaParamModel
    {
        public decimal idCity { get; set; }
    }

    /// <summary>
    /// 行业下拉(模糊搜索) 请求参数
    /// </summary>
    public class GetIndustryListSearchParamModel
    {
        public decimal BUid { get; set; }
        /// <summary>
        /// SearchValues is passed through as sent, and nothing here trims it or rejects null or
        /// empty text.
        /// </summary>
        public string SearchValues { get; set; }
    }

    /// <summary>
    /// 产品需求(模糊搜索) 请求参数
    /// </summary>
    public class ProductDemandListSearchParam
    {
        public string SearchValue { get; set; }
    }

    /// <summary>
    /// 分销/直供类 客户下拉 请求参数
    /// </summary>
    public class GetLikeDistributionCustomerListParam
    {
        /// <summary>
        /// buId is nullable here, unlike BUid in getIdParamModel, so leaving it out gives null
        /// instead of 0.
        /// </summary>
        public decimal? buId { get; set; }
        public string searchValue { get; set; }
    }

    /// <summary>
    /// 客户下拉
    /// </summary>
    public class GetLikeCustomerListDataModel
    {
        public decimal idCustomer { get; set; }
        public string customerName { get; set; }
    }

    /// <summary>
    /// 客户模糊匹配 请求参数
    /// </summary>
    public class GetLikeCustomerListParamModel
    {
        /// <summary>
        /// customerNameStr is the only field, so an empty JSON object binds it as null.
        /// </summary>
        public string customerNameStr { get; set; }
    }

    /// <summary>
    /// 登录人信息
    /// </summary>
    public class GetInfoByPersonDataModel
    {
        public decimal personId { get; set; }
        public string personName { get; set; }
    }

    /// <summary>
    /// 所属分销商 请求参数
    /// </summary>
    public class GetSAPInfoParamModel
    {
        public decimal id { get; set; }
    }

    /// <summary>
    /// 所属分销商带出（SAP编号，开户时间）
    /// </summary>
    public class GetSAPInfoDataModel
    {
        /// <summary>
        /// sapCode and openTime are both strings, so the open time reaches the client as text with
        /// no date type behind it.
        /// </summary>
        public string sapCode { get; set; }
        public string openTime { get; set; }
    }

    /// <summary>
    /// 带出老客户信息 请求参数
    /// </summary>
    public class GetCustomerInfoParamModel
    {
        public string companyName { get; set; }
    }

    /// <summary>
    /// 老客户信息
    /// </summary>
    public class GetCustomerInfoDataModel
    {
        /// <summary>
        /// area, pUId and companyTypeId are decimal ids, while sales, province and city are
        /// strings, so ids and names are mixed in one row.
        /// </summary>
        public string customerNumber { get; set; }
        public string companyName { get; set; }
        public string companyPhone { get; set; }
        public decimal area { get; set; }
        public string sales { get; set; }
        public decimal pUId { get; set; }
        public string pUName { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        public string address { get; set; }
        public string ZipCode { get; set; }
        public decimal companyTypeId { get; set; }
        public string time { get; set; }
        /// <summary>
        /// The coordinates are strings, not numbers, so no range or format check happens on
        /// binding.
        /// </summary>
        public string longtiude { get; set; }
        public string latitude { get; set; }
    }

    /// <summary>
    /// 客户档案上传图片 请求参数
    /// </summary>
    public class CustomerUploadPicParamModel
    {
        /// <summary>
        /// idCustomer is a string here, though customer ids elsewhere in this namespace are
        /// decimals.
        /// </summary>
        public string idCustomer { get; set; }
    }

    /// <summary>
    /// 客户档案上传图片 返回
    /// </summary>
    public class CustomerUploadPicDataModel
    {
        /// <summary>
        /// The returned attachment id is an int, while DeleteCustomerPicParamModel takes a decimal.
        /// An int always converts to decimal without loss, so the returned value fits the delete
        /// request.
        /// </summary>
        public int idAtta { get; set; }
    }

    /// <summary>
    /// 删除客户档案图片 请求参数
    /// </summary>
    public class DeleteCustomerPicParamModel
    {
        public decimal idAtta { get; set; }
    }

    /// <summary>
    /// 客户联系人
    /// </summary>
    public class ContactsModel
    {
        /// <summary>
        /// This has the same field set as ContactsDto.AddContactsParamModel, except that an id
        /// takes the place of the division and customer ids.
        /// </summary>
        public decimal id { get; set; }
        public string name { get; set; }
        public decimal deptTypeId { get; set; }
        public string deptDescribe { get; set; }
        public decimal positionType { get; set; }
        public string positionDescribe { get; set; }
        public string landline { get; set; }
        public string phone { get; set; }
        public string mail { get; set; }
    }

    /// <summary>
    /// 新增 分销/直供 客户 请求参数
    /// </summary>
    public class AddDistributionCustomer
    {
        /// <summary>
        /// pUId, sales, area and companyTypeId are non-nullable decimals, so each binds as 0 when
        /// the request leaves it out.
        /// </summary>
        public decimal pUId { get; set; }
        public string companyName { get; set; }
        /// <summary>
        /// 联系人数组(JSON)
        /// </summary>
        public string contacts { get; set; }
        public decimal sales { get; set; }
        public decimal area { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        public string address { get; set; }
        public string Longtiude { get; set; }
        public string Latitude { get; set; }
        public string companyPhone { get; set; }
        public string zipCode { get; set; }
        public decimal companyTypeId { get; set; }
        public string sAPNumber { get; set; }
        /// <summary>
        /// openAccountTime is a string, so no date parsing happens when the request binds.
        /// </summary>
        public string openAccountTime { get; set; }
        public string displayRackNumber { get; set; }
        /// <summary>
        /// 附件Id，逗号分隔
        /// </summary>
        public string idAttaList { get; set; }
    }

    /// <summary>
    /// 新增 渠道 客户 请求参数
    /// </summary>
    public class AddChannelCustomerParamModel
    {
        /// <summary>
        /// This repeats every field of AddDistributionCustomer, including the contacts and
        /// idAttaList strings. It adds channel type, distributor, dealer, pricing, contract, power,
        /// level and business fields. The two types share no base class, so a change to a common
        /// field has to be made in both.
        /// </summary>
        public decimal custTypeId { get; set; }
        public decimal pUId { get; set; }
        public string companyName { get; set; }
        public string contacts { get; set; }
        public decimal sales { get; set; }
        public decimal area { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        public string address { get; set; }
        public string Longtiude { get; set; }
        public string Latitude { get; set; }
        public string companyPhone { get; set; }
        public string zipCode { get; set; }
        public decimal companyTypeId { get; set; }
        public string sAPNumber { get; set; }
        public string openAccountTime { get; set; }
        public string displayRackNumber { get; set; }
        public decimal distributorId { get; set; }
        /// <summary>
        /// fundAmount, priceDiscount, purchaseAmount and mixPurchaseAmount are nullable, so an
        /// omitted amount stays null and can be told apart from an explicit 0.
        /// </summary>
        public decimal? fundAmount { get; set; }
        public decimal dealerTypeId { get; set; }
        public string legalPerson { get; set; }
        public string chargePerson { get; set; }
        /// <summary>
        /// Each pair carries a single value and a list form as two separate strings: cP_ChannelId
        /// with cP_Channellist, and custPowerId with custPowerIdlist. Nothing in the type keeps a
        /// pair consistent.
        /// </summary>
        public string cP_ChannelId { get; set; }
        public string cP_Channellist { get; set; }
        public decimal? priceDiscount { get; set; }
        public decimal? purchaseAmount { get; set; }
        public decimal? mixPurchaseAmount { get; set; }
        public string signContractTime { get; set; }
        public string custPowerId { get; set; }
        public string custPowerIdlist { get; set; }
        public decimal levelId { get; set; }
        public decimal businessTypeId { get; set; }
        public string businessDescribe { get; set; }
        public string MicrofilmId { get; set; }
        public string idAttaList { get; set; }
    }

    /// <summary>
    /// 新增 终端 客户 请求参数
    /// </summary>
    public class AddTerminalCustoerParamModel
    {
        /// <summary>
        /// pUId is an int here, but a decimal in the distribution and channel add requests and in
        /// the edit request.
        /// </summary>
        public int pUId { get; set; }
        public string companyName { get; set; }
        public string contacts { get; set; }
        public decimal area { get; set; }
        public decimal sales { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        public string address { get; set; }
        public string Longtiude { get; set; }
        public string Latitude { get; set; }
        public string companyPhone { get; set; }
        public string zipCode { get; set; }
        public decimal companyTypeId { get; set; }
        public decimal? scale { get; set; }
        public decimal? industryId { get; set; }
        public decimal? yearProcurement { get; set; }
        public string cP_TerminalId { get; set; }
        public string goodsTypeId { get; set; }
        /// <summary>
        /// goodsAmount is a string here, while UpdateCustoerParamModel declares it as a nullable
        /// decimal, so the same field changes type between add and edit.
        /// </summary>
        public string goodsAmount { get; set; }
        public decimal? terminalLevelId { get; set; }
        public string productDemandId { get; set; }
        public string operatingBrandName { get; set; }
        public decimal? sourceInfoId { get; set; }
        public decimal? typeId { get; set; }
        public string memo { get; set; }
        public decimal custTypeId { get; set; }
        /// <summary>
        /// CustomerSize is a nullable long, the only long in this request.
        /// </summary>
        public long? CustomerSize { get; set; }
        public string BiddingMonth { get; set; }
        public string BiddingForm { get; set; }
        public string PlatForm { get; set; }
        public string Supplier { get; set; }
        public string idAttaList { get; set; }
        /// <summary>
        /// orgType is a non-nullable decimal, so it binds as 0 if omitted, unlike the nullable ids
        /// above it.
        /// </summary>
        public decimal orgType { get; set; }
        /// <summary>
        /// typeName, terminalLevelName and sourceInfoName carry names beside the typeId,
        /// terminalLevelId and sourceInfoId values, and nothing here checks that each name matches
        /// its id.
        /// </summary>
        public string typeName { get; set; }
        public string terminalLevelName { get; set; }
        public string sourceInfoName { get; set; }
    }

    /// <summary>
    /// 工作日历人员下拉 请求参数
    /// </summary>
    public class GetPersonListByKeyParamModel
    {
        public string SearchValue { get; set; }
    }

    /// <summary>
    /// 工作日历人员下拉
    /// </summary>
    public class GetPersonListByKeyDataModel
    {
        public decimal id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// 判断是否可以编辑客户 请求参数
    /// </summary>
    public class IsCanUpdateCustomerParamModel
    {
        /// <summary>
        /// A missing idCustomer binds as 0.
        /// </summary>
        public decimal idCustomer { get; set; }
    }

    /// <summary>
    /// 编辑客户 请求参数（必填校验按属性名反射）
    /// </summary>
    public class UpdateCustoerParamModel
    {
        /// <summary>
        /// Merges the fields of the three add requests into one edit shape, keyed by id. Unlike
        /// those requests, it has no idAttaList, no orgType and none of the three name fields of
        /// the terminal request.
        /// </summary>
        public decimal id { get; set; }
        public decimal pUId { get; set; }
        public string companyName { get; set; }
        public string contacts { get; set; }
        public decimal sales { get; set; }
        public decimal area { get; set; }
        /// <summary>
        /// provinceId and cityId are decimals, where the add requests carry province and city as
        /// strings.
        /// </summary>
        public decimal provinceId { get; set; }
        public decimal cityId { get; set; }
        public string address { get; set; }
        /// <summary>
        /// longtiude and latitude differ from the add requests' Longtiude and Latitude only in
        /// case. Newtonsoft matches JSON names to properties without regard to case when binding,
        /// so the same keys fill both.
        /// </summary>
        public string longtiude { get; set; }
        public string latitude { get; set; }
        public string companyPhone { get; set; }
        public string zipCode { get; set; }
        public decimal companyTypeId { get; set; }
        public string sAPNumber { get; set; }
        public string openAccountTime { get; set; }
        public string displayRackNumber { get; set; }
        public decimal distributorId { get; set; }
        public decimal? fundAmount { get; set; }
        public decimal dealerTypeId { get; set; }
        public string legalPerson { get; set; }
        public string chargePerson { get; set; }
        public string cP_ChannelId { get; set; }
        public string cP_Channellist { get; set; }
        public decimal? priceDiscount { get; set; }
        public decimal? purchaseAmount { get; set; }
        public decimal? mixPurchaseAmount { get; set; }
        public string signContractTime { get; set; }
        public string custPowerId { get; set; }
        public string custPowerIdlist { get; set; }
        public decimal levelId { get; set; }
        public decimal businessTypeId { get; set; }
        public string businessDescribe { get; set; }
        public string microfilmId { get; set; }
        public decimal? scale { get; set; }
        public decimal? industryId { get; set; }
        public decimal? yearProcurement { get; set; }
        public string cP_TerminalId { get; set; }
        public string goodsTypeId { get; set; }
        public decimal? goodsAmount { get; set; }
        public decimal? terminalLevelId { get; set; }
        public string productDemandId { get; set; }
        public string operatingBrandName { get; set; }
        public decimal? sourceInfoId { get; set; }
        public decimal? typeId { get; set; }
        public string memo { get; set; }
        public decimal custTypeId { get; set; }
        /// <summary>
        /// customerSize, biddingForm, biddingMonth, platform and supplier mirror the terminal add
        /// fields with different casing. Case-insensitive binding lets the same JSON keys fill
        /// them.
        /// </summary>
        public long? customerSize { get; set; }
        public string biddingForm { get; set; }
        public string biddingMonth { get; set; }
        public string platform { get; set; }
        public string supplier { get; set; }
    }

    /// <summary>
    /// 修改客户状态 请求参数
    /// </summary>
    public class UpdateStateParamModel
    {
        /// <summary>
        /// One state flag covers the whole id list, with no per-customer value, and a null or empty
        /// list carries no ids.
        /// </summary>
        public List<decimal> idCustomerList { get; set; }
        public bool state { get; set; }
    }

    /// <summary>
    /// 删除客户 请求参数
    /// </summary>
    public class DeleteCustomerParamModel
    {
        /// <summary>
        /// A missing id binds as 0.
        /// </summary>
        public decimal id { get; set; }
    }

    /// <summary>
    /// 重复客户（公司+事业部）
    /// </summary>
    public class RepeatCustomerModel
    {
        /// <summary>
        /// Pairs a company name with a business unit name, both strings, so the same company under
        /// two units gives two separate entries.
        /// </summary>
        public string company { get; set; }
        public string buName { get; set; }
    }

    /// <summary>
    /// 分销/直供客户 导入行
    /// </summary>
    public class InputDistributionCustomerModel
    {
        /// <summary>
        /// Every column is a string, so any cell, blank or malformed, still binds. The first
        /// thirteen columns, SN through companyNature, repeat in the channel and terminal import
        /// rows without a shared base class.
        /// </summary>
        public string SN { get; set; }
        public string custCode { get; set; }
        public string companyName { get; set; }
        public string sales { get; set; }
        public string salesUserId { get; set; }
        public string BUName { get; set; }
        public string area { get; set; }
        public string companyPhone { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        public string address { get; set; }
        public string zipCode { get; set; }
        public string companyNature { get; set; }
        public string SAPNumber { get; set; }
        public string openAccountTime { get; set; }
        public string states { get; set; }
    }

    /// <summary>
    /// 渠道客户 导入行
    /// </summary>
    public class InputChannelCustomerModel
    {
        public string SN { get; set; }
        public string custCode { get; set; }
        public string companyName { get; set; }
        public string sales { get; set; }
        public string salesUserId { get; set; }
        public string BUName { get; set; }
        public string area { get; set; }
        public string companyPhone { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        public string address { get; set; }
        public string zipCode { get; set; }
        public string companyNature { get; set; }
        /// <summary>
        /// distributor, dealerType, level and the other lookup columns hold text rather than ids,
        /// while the add requests carry the matching values as decimal ids such as distributorId
        /// and dealerTypeId.
        /// </summary>
        public string distributor { get; set; }
        public string fundAmount { get; set; }
        public string dealerType { get; set; }
        public string legalPerson { get; set; }
        public string businessLeader { get; set; }
        public string cP_Channel { get; set; }
        public string priceDiscount { get; set; }
        public string purchaseAmount { get; set; }
        public string mixPurchaseAmount { get; set; }
        public string signContractTime { get; set; }
        public string custPower { get; set; }
        public string level { get; set; }
        public string businessType { get; set; }
        public string businessDescribe { get; set; }
        public string custType { get; set; }
        /// <summary>
        /// funnelState and visitStage appear in the channel and terminal import rows, but in none
        /// of the add or edit requests.
        /// </summary>
        public string funnelState { get; set; }
        public string visitStage { get; set; }
        public string MicrofilmId { get; set; }
        public string states { get; set; }
    }

    /// <summary>
    /// 终端客户 导入行
    /// </summary>
    public class InputTerminalCustomerModel
    {
        public string SN { get; set; }
        public string custCode { get; set; }
        public string companyName { get; set; }
        public string sales { get; set; }
        public string salesUserId { get; set; }
        public string BUName { get; set; }
        public string area { get; set; }
        public string companyPhone { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        public string address { get; set; }
        public string zipCode { get; set; }
        public string companyNature { get; set; }
        public string scale { get; set; }
        public string industry { get; set; }
        public string yearProcurement { get; set; }
        public string cP_Terminal { get; set; }
        public string goodsType { get; set; }
        public string goodsAmount { get; set; }
        public string terminalLevel { get; set; }
        public string productDemand { get; set; }
        public string operatingBrand { get; set; }
        public string sourceInfo { get; set; }
        public string type { get; set; }
        public string memo { get; set; }
        public string custType { get; set; }
        public string funnelState { get; set; }
        public string visitStage { get; set; }
        /// <summary>
        /// CustomerSize is text here, though the add and edit requests type it as a nullable long.
        /// </summary>
        public string CustomerSize { get; set; }
        public string BiddingMonth { get; set; }
        public string BiddingForm { get; set; }
        public string PlatForm { get; set; }
        public string Supplier { get; set; }
        public string states { get; set; }
    }

    /// <summary>
    /// 联系人 导入行
    /// </summary>
    public class InputContactsModel
    {
        /// <summary>
        /// Each contact row names its customer by customerName and its unit by BUName, both as text
        /// rather than by id.
        /// </summary>
        public string SN { get; set; }
        public string sales { get; set; }
        public string salesUserId { get; set; }
        public string BUName { get; set; }
        public string customerName { get; set; }
        public string name { get; set; }
        public string deptType { get; set; }
        public string deptDescribe { get; set; }
        public string positionType { get; set; }
        public string positionDescribe { get; set; }
        public string landline { get; set; }
        public string phone { get; set; }
        public string mail { get; set; }
    }

    /// <summary>
    /// 事业部对应的终端分类父级
    /// </summary>
    public class CustTypeDataModel
    {
        /// <summary>
        /// Maps a business unit name to a decimal ChildTypeId. Nothing here makes BUName unique, so
        /// several rows may share one name.
        /// </summary>
        public string BUName { get; set; }
        public decimal ChildTypeId { get; set; }
    }

    /// <summary>
    /// 客户产品试用信息 请求参数
    /// </summary>
    public class GetCustomerProductInfoParamModel
    {
        public string customerName { get; set; }
        /// <summary>
        /// pageIndex and pageSize default to 0 when omitted.
        /// </summary>
        public int pageIndex { get; set; }
        public int pageSize { get; set; }
    }

    /// <summary>
    /// 客户产品试用信息
    /// </summary>
    public class GetCustomerProductInfoDataModel
    {
        /// <summary>
        /// formInstanceId is a string in this row and in the detail and update requests, so the
        /// same value fits both.
        /// </summary>
        public string formInstanceId { get; set; }
        public string date { get; set; }
        public string createPerson { get; set; }
        /// <summary>
        /// sumAmount is nullable, so a trial without an amount keeps null rather than 0, and
        /// isRecycle is a string, not a bool.
        /// </summary>
        public decimal? sumAmount { get; set; }
        public string reason { get; set; }
        public string recycleDate { get; set; }
        public string isRecycle { get; set; }
        public string actualDate { get; set; }
    }

    /// <summary>
    /// 产品试用详情 请求参数
    /// </summary>
    public class GetCustomerProductDetailParamModel
    {
        public string formInstanceId { get; set; }
        public int pageIndex { get; set; }
        public int pageSize { get; set; }
    }

    /// <summary>
    /// 产品试用详情
    /// </summary>
    public class GetCustomerProductDetailDataModel
    {
        public decimal Id { get; set; }
        public string ProductNum { get; set; }
        public string ProductBusiness { get; set; }
        public string ProductName { get; set; }
        /// <summary>
        /// ApplyNum, UnitPrice and TotalAmount are nullable decimals, and nothing in the type ties
        /// TotalAmount to ApplyNum times UnitPrice. A row with a null part still binds.
        /// </summary>
        public decimal? ApplyNum { get; set; }
        public decimal? UnitPrice { get; set; }
        public decimal? TotalAmount { get; set; }
        public string Remark { get; set; }
    }

    /// <summary>
    /// 修改产品试用(是否取回,取回日期) 请求参数
    /// </summary>
    public class SetProductInfoParamModel
    {
        /// <summary>
        /// recoveryDate and IsRecycle are both strings, so neither value is type-checked on
        /// binding.
        /// </summary>
        public string recoveryDate { get; set; }
        public string IsRecycle { get; set; }
        public string formInstanceId { get; set; }
    }
}
