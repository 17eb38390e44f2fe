/*
 * Request and response shapes for vehicle list paging, vehicle details, adding, editing and state
 * changes, plus an id/name pair and an id-only work-city request. VehicleDetailsDataModel and
 * UpdateVehicleParamModel both inherit AddVehicleParammodel, so a field added there shows up in
 * the add request, the detail response and the update request alike. The add model carries plate
 * type, engine standard and driver as decimal ids, while the list row carries them as strings.
 * Every model is a plain property bag with no validation and no defaults.
 */
using System;

namespace Ralrolix.TorsaNex.Dtos.VehicleDto
{
    /// <summary>
    /// 车辆列表 请求参数
    /// </summary>
    public class GetVehicleListParamModel
    {
        /// <summary>
        /// 车牌号
        /// </summary>
        public string VehicleNumber { get; set; }
        /// <summary>
        /// 驾驶员
        /// </summary>
        public string driver { get; set; }
        /// <summary>
        /// No default is set, so an omitted value stays 0.
        /// </summary>
        public int pageIndex { get; set; }
        public int pageSize { get; set; }
    }

    /// <summary>
    /// 车辆列表 返回数据
    /// </summary>
    public class GetVehicleListDataModel
    {
        public decimal id { get; set; }
        public string vehicleNumber { get; set; }
        public string licensePlateType { get; set; }
        /// <summary>
        /// Nullable, so a vehicle without this date yields null rather than a minimum date.
        /// </summary>
        public DateTime? insuranceDate { get; set; }
        public DateTime? checkDate { get; set; }
        public DateTime? registerDate { get; set; }
        public string engineStandard { get; set; }
        public string vehicleType { get; set; }
        public string driver { get; set; }
        public string vehicleResidence { get; set; }
        public string location { get; set; }
        public string state { get; set; }
    }

    /// <summary>
    /// 下拉列表
    /// </summary>
    public class LicensePlateTypeDataModel
    {
        public decimal id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// 人员工作城市 请求参数
    /// </summary>
    public class GetPersonWorkCityParamModel
    {
        public decimal id { get; set; }
    }

    /// <summary>
    /// 新增车辆 请求参数
    /// </summary>
    public class AddVehicleParammodel
    {
        public string vehicleNumber { get; set; }
        /// <summary>
        /// An id here, where the list row carries licensePlateType as a string.
        /// </summary>
        public decimal licensePlateTypeId { get; set; }
        public DateTime? insuranceDate { get; set; }
        public DateTime? checkDate { get; set; }
        public DateTime? registerDate { get; set; }
        public decimal engineStandardId { get; set; }
        public string vehicleType { get; set; }
        public decimal driverId { get; set; }
        public string vehicleResidence { get; set; }
    }

    /// <summary>
    /// 车辆详情 请求参数
    /// </summary>
    public class VehicleDetailsParamModel
    {
        public decimal id { get; set; }
    }

    /// <summary>
    /// 车辆详情 返回数据
    /// </summary>
    public class VehicleDetailsDataModel : AddVehicleParammodel
    {
        /// <summary>
        /// Adds a display name next to the driverId inherited from the add model.
        /// </summary>
        public string driverName { get; set; }
    }

    /// <summary>
    /// 编辑车辆 请求参数
    /// </summary>
    public class UpdateVehicleParamModel : AddVehicleParammodel
    {
        /// <summary>
        /// Names the vehicle to edit; every other editable field comes from the base class.
        /// </summary>
        public decimal id { get; set; }
    }

    /// <summary>
    /// 更改车辆状态 请求参数
    /// </summary>
    public class UpdateVehicleStateParamModel
    {
        public decimal Id { get; set; }
        /// <summary>
        /// A bool here, whereas the list row reports state as a string.
        /// </summary>
        public bool state { get; set; }
    }
}
