/*
 * SqlSugar entity for one contact row with a generated Id and Creater, CreateTime and UpdateTime
 * columns.
 */
using System;
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>客户联系人</summary>
    public class CUS_Contacts
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string Creater { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value is DateTime.MinValue; UpdateTime below is nullable and
        /// can be NULL.
        /// </summary>
        public DateTime CreateTime { get; set; }
        public string DeptDescribe { get; set; }
        public decimal IdCreater { get; set; }
        public decimal IdCustomer { get; set; }
        /// <summary>
        /// IdDeptType, IdDivision and IdPositionType are non-nullable, so unset values are written
        /// as 0.
        /// </summary>
        public decimal IdDeptType { get; set; }
        public decimal IdDivision { get; set; }
        public decimal IdPositionType { get; set; }
        public string Landline { get; set; }
        public string Mail { get; set; }
        public string MobilePhone { get; set; }
        public string Name { get; set; }
        public string PositionDescribe { get; set; }
        public string Project { get; set; }
        /// <summary>
        /// PS and State are non-nullable bools that are written as false when code leaves them
        /// unset.
        /// </summary>
        public bool PS { get; set; }
        public decimal SalesPersonId { get; set; }
        public string SN { get; set; }
        public bool State { get; set; }
        public DateTime? UpdateTime { get; set; }
    }
}
