/*
 * SqlSugar entity with string vehicle details, decimal identifier columns and optional dates.
 */
using System;
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>车辆</summary>
    public class SFA_Vehicle
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        /// <summary>
        /// CheckDate, InsuranceDate and RegisterDate are nullable, while CreateTime is required.
        /// </summary>
        public DateTime? CheckDate { get; set; }
        public string Creater { get; set; }
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// DriverId, EngineStandardId and LicensePlateTypeId are non-nullable decimals that are
        /// written as 0 when unset.
        /// </summary>
        public decimal DriverId { get; set; }
        public decimal EngineStandardId { get; set; }
        public decimal IdCreater { get; set; }
        public DateTime? InsuranceDate { get; set; }
        public decimal LicensePlateTypeId { get; set; }
        public string Location { get; set; }
        public DateTime? RegisterDate { get; set; }
        public bool State { get; set; }
        public string VehicleNumber { get; set; }
        public string VehicleResidence { get; set; }
        public string VehicleType { get; set; }
    }
}
