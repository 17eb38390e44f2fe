/*
 * SqlSugar entity for one person row, with a generated decimal Id and several string identifier
 * columns.
 */
using System;
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>人员</summary>
    public class OR_Person
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        /// <summary>
        /// BuId is a string here, while DV_StageTask, PR_Project and SFA_Product store BuId as a
        /// decimal.
        /// </summary>
        public string BuId { get; set; }
        public string CodeDepartment { get; set; }
        public string HeadUrl { get; set; }
        public string IdDingtalk { get; set; }
        public string IdentityID { get; set; }
        public decimal IdUserActive { get; set; }
        /// <summary>
        /// Nullable, so a person without a value stores NULL.
        /// </summary>
        public DateTime? LeaveDate { get; set; }
        public string M_UserID { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public string PsnMobilePhone { get; set; }
        public string PsnNum { get; set; }
        public string UserId { get; set; }
    }
}
