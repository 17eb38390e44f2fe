/*
 * SqlSugar entity in which each property maps to a column of the same spelling, including names
 * such as Longtiude, TeminalLevel and visitStage, so renaming a property changes which column it
 * reads and writes. Non-nullable value-type properties are written as 0, false or
 * DateTime.MinValue when code leaves them unset. Nullable ones are written as NULL.
 */
using System;
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>客户</summary>
    public class CUS_Customer
    {
        /// <summary>
        /// The database generates this value on insert, and SqlSugar leaves it out of the INSERT;
        /// updates and deletes by entity use it as the key.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string Address { get; set; }
        public decimal? AnnualPurchasingVolum { get; set; }
        public int ApprovalStatus { get; set; }
        public decimal AreaId { get; set; }
        public string BiddingForm { get; set; }
        public string BiddingMonth { get; set; }
        public string Brand { get; set; }
        public decimal BusinessDivision { get; set; }
        public string BusinessMemo { get; set; }
        public string BusinessOwner { get; set; }
        public string BusinessType { get; set; }
        public decimal? BusinessTypeId { get; set; }
        public decimal? City { get; set; }
        public string CompanyName { get; set; }
        public string CompetingGoods { get; set; }
        /// <summary>
        /// CompetingGoods and CompetingGoodsJson are separate columns; nothing in this class keeps
        /// the two in step.
        /// </summary>
        public string CompetingGoodsJson { get; set; }
        public string Creater { get; set; }
        /// <summary>
        /// CreateTime is non-nullable, while ModifyTime and UpdateTime are nullable.
        /// </summary>
        public DateTime CreateTime { get; set; }
        public string CusCode { get; set; }
        public string CustomerAbility { get; set; }
        /// <summary>
        /// CustomerAbility and CustomerAbilityJson are likewise two independent columns.
        /// </summary>
        public string CustomerAbilityJson { get; set; }
        public long? CustomerSize { get; set; }
        /// <summary>
        /// CustomerType is a bool, separate from the decimal CustomerTypeId.
        /// </summary>
        public bool CustomerType { get; set; }
        public decimal CustomerTypeId { get; set; }
        public string DisplayRackNumber { get; set; }
        public decimal Distributor { get; set; }
        public string DistributorType { get; set; }
        public decimal? EndYearPurchaseAmount { get; set; }
        public decimal? FirstPurchaseAmount { get; set; }
        public decimal FunnelStatus { get; set; }
        public decimal? GoodsAmount { get; set; }
        /// <summary>
        /// GoodsTypeId is a string, although BusinessTypeId and CustomerTypeId are decimals.
        /// </summary>
        public string GoodsTypeId { get; set; }
        public decimal IdCreater { get; set; }
        public decimal IdModifier { get; set; }
        public decimal? Industry { get; set; }
        public string InfomationSource { get; set; }
        /// <summary>
        /// Latitude and Longtiude are strings, so any numeric check or conversion is up to the
        /// caller.
        /// </summary>
        public string Latitude { get; set; }
        public string LegalPerson { get; set; }
        public string Level { get; set; }
        public string Longtiude { get; set; }
        public string Memo { get; set; }
        public string MicrofilmId { get; set; }
        public string Modifier { get; set; }
        public DateTime? ModifyTime { get; set; }
        public decimal? Nature { get; set; }
        public DateTime? OpenAccountData { get; set; }
        public string PlatForm { get; set; }
        public string PostCode { get; set; }
        public decimal? PriceDiscount { get; set; }
        public string ProcessInstanceId { get; set; }
        public string ProductDemand { get; set; }
        public decimal? Province { get; set; }
        /// <summary>
        /// Ps is non-nullable and reads false when unset, whereas Status is bool? and can be NULL.
        /// </summary>
        public bool Ps { get; set; }
        public decimal? RegisteredCapital { get; set; }
        public decimal SalesRepresentativer { get; set; }
        public string SAPCode { get; set; }
        public decimal? Scale { get; set; }
        public DateTime? SigningDate { get; set; }
        public bool? Status { get; set; }
        public string Supplier { get; set; }
        public string Tel { get; set; }
        public string TeminalCompetingGoods { get; set; }
        public string TeminalLevel { get; set; }
        public decimal? Type { get; set; }
        public DateTime? UpdateTime { get; set; }
        /// <summary>
        /// visitStage starts in lower case and maps to a column of that exact spelling.
        /// </summary>
        public decimal visitStage { get; set; }
    }
}
