/*
 * Serves the vehicle-management HTTP API: a paged, filterable vehicle list, the plate-type and
 * engine-standard option lists, a driver's office city, and create, detail, edit and state-change
 * actions. Every action goes through the shared SqlSugarScope in AllCore.sqlContext, pairing
 * SFA_Vehicle rows with BA_SysEnType option rows and OR_Person drivers. AddVehicle relies on
 * GetIdPerson to turn the signed-in user into an OR_Person id for the creator fields. On success
 * each action returns a ResultData wrapper. On any exception it logs under a topic label and
 * returns the bare message string instead.
 */
using Ralrolix.AppBase.Dtos;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos;
using HH.Dingtalk.Core;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils;
using HH.Project.Utils.Log;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Ralrolix.TorsaNex.Dtos.VehicleDto;
using System.Security.Principal;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// 车辆
    /// </summary>
    [Route("api/Vehicle")]
    [ApiController]
    [HHAuthIdentity]
    public class VehicleController : ControllerBase
    {   
        /// <summary>
        /// 查看当前登录用户
        /// </summary>
        /// <returns></returns>
        public decimal GetIdPerson()
        {
            SqlSugarScope dbContext = AllCore.sqlContext;
            // The identity name is used as the person's PsnNum, the key OR_Person is filtered on
            // below.
            string PsnNum = User.Identity.Name;
            // The name travels as the @PsnNum parameter rather than being spliced into the SQL
            // text.
            List<decimal> userId = dbContext.Ado.SqlQuery<decimal>(@"SELECT Id FROM  OR_Person" +
                " WHERE PsnNum = @PsnNum", new { PsnNum = PsnNum});
            // With no matching person the list is empty and FirstOrDefault yields 0, which callers
            // receive as the id.
            return userId.FirstOrDefault();
        }
        /// <summary>
        /// GetProductList
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetVehicleList")]
        public object GetProductList(GetVehicleListParamModel model)
        {
            try
            {
                SqlSugarScope dbContext = AllCore.sqlContext;
                // Joins each vehicle to its plate-type row and its engine-standard row, both from
                // BA_SysEnType (hence the aliases s1 and S2), and to its driver. A vehicle whose
                // ids match none of these rows is left out. Each WhereIF applies only when its
                // search text is not blank, and Contains becomes a substring match, so "A1" finds
                // any plate containing it. Rows come newest first by CreateTime. State true shows
                // as 正常, and any other value shows as 关闭.
                var query = dbContext.Queryable<HH.Project.Dtos.世达.SFA_Vehicle, HH.Project.Dtos.BA_SysEnType, HH.Project.Dtos.BA_SysEnType, HH.Project.Dtos.OR_Person>
                           ((v, s1, S2, p) => v.LicensePlateTypeId == s1.Id && v.EngineStandardId == S2.Id && v.DriverId== p.Id)
                           .WhereIF(!string.IsNullOrWhiteSpace(model.VehicleNumber), (v, s1, S2, p) => v.VehicleNumber.Contains(model.VehicleNumber))
                            .WhereIF(!string.IsNullOrWhiteSpace(model.driver), (v, s1, S2, p) => p.Name.Contains(model.driver))
                            .OrderBy((v, s1, S2, p) =>v.CreateTime, OrderByType.Desc)
                           .Select((v, s1, S2, p) => new GetVehicleListDataModel
                           {
                               id = v.Id,
                               vehicleNumber = v.VehicleNumber,
                               licensePlateType = s1.Name,
                               insuranceDate = v.InsuranceDate,
                               checkDate = v.CheckDate,
                               registerDate = v.RegisterDate,
                               engineStandard = S2.Name,
                               vehicleType = v.VehicleType,
                               driver = p.Name,
                               vehicleResidence = v.VehicleResidence,
                               location = v.Location,
                               state = v.State == true ? "正常" : "关闭"
                           });

                    // ToPageList fills this through the ref argument with the count of all
                    // matching rows, not just this page.
                    var totalNumber = 0;
                    var datas = query.ToPageList(model.pageIndex, model.pageSize, ref totalNumber);
                    // Rounds up so a partial last page counts: 23 rows at pageSize 10 gives 2.3,
                    // so PageCount is 3. Decimal division keeps the fraction that integer division
                    // would drop.
                    int pageCount = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(totalNumber) / Convert.ToDecimal(model.pageSize)));
                    PagedList<GetVehicleListDataModel> List = new PagedList<GetVehicleListDataModel>()
                    {
                        TotalItemCount = totalNumber,
                        PageCount = pageCount,
                        PageSize = model.pageSize,
                        PageIndex = model.pageIndex,
                        DataList = datas
                    };
                    return ResultData.Success(List);
            }
            catch (Exception ex)
            {

                // Only the message text is handed to the log; the exception object itself is not
                // passed on.
                LogHelper.WriteLog(ex.Message, "车辆列表");

                return ex.Message;
            }
        }
        /// <summary>
        /// 牌照类型 LicensePlateTypeList
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("LicensePlateTypeList")]
        public object LicensePlateTypeList()
        {
            try
            {
                // Finds the BA_SysEnType row named 牌照类型 that parents the plate-type options. The
                // query runs once for the null check and again for the Id, and a missing row gives
                // 0.
                var whereParent = new
                {
                    idParent = AllCore.sqlContext.Queryable<BA_SysEnType>().Where(w => w.Name == "牌照类型")
                           .ToList().FirstOrDefault() == null ? 0 : AllCore.sqlContext.Queryable<BA_SysEnType>().Where(w => w.Name == "牌照类型")
                           .ToList().FirstOrDefault().Id
                };
                List<LicensePlateTypeDataModel> data = new List<LicensePlateTypeDataModel>();
                // Zero means the parent was not found. In that case the action still returns
                // Success, but with null data rather than an empty list.
                if (whereParent.idParent != 0)
                {
                     // Each child row becomes an id/name pair. These ids are the values the
                     // vehicle list joins LicensePlateTypeId against.
                     data = AllCore.sqlContext
                                     .Queryable<BA_SysEnType>().Where(w => w.IdParent == whereParent.idParent)
                                     .Select(s => new LicensePlateTypeDataModel { id = s.Id, name = s.Name }).ToList();
                   
                }
                else data=null;

                return ResultData.Success(data);
            }
            catch (Exception ex)
            {

                LogHelper.WriteLog(ex.Message, "牌照类型");

                return ex.Message;
            }
        }
        /// <summary>
        /// 发动机标准 EngineStandardList
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("EngineStandardList")]
        public object EngineStandardList()
        {
            try
            {
                // Same parent-then-children lookup as the plate-type list, keyed on the row named
                // 发动机标准. Its children are the options the vehicle list joins on EngineStandardId.
                var whereParent = new
                {
                    idParent = AllCore.sqlContext.Queryable<BA_SysEnType>().Where(w => w.Name == "发动机标准")
                           .ToList().FirstOrDefault() == null ? 0 : AllCore.sqlContext.Queryable<BA_SysEnType>().Where(w => w.Name == "发动机标准")
                           .ToList().FirstOrDefault().Id
                };
                // Engine standards reuse the plate-type model, which holds just an id and a name.
                List<LicensePlateTypeDataModel> data = new List<LicensePlateTypeDataModel>();
                if (whereParent.idParent != 0)
                {
                    data = AllCore.sqlContext
                                    .Queryable<BA_SysEnType>().Where(w => w.IdParent == whereParent.idParent)
                                    .Select(s => new LicensePlateTypeDataModel { id = s.Id, name = s.Name }).ToList();

                }
                else data = null;

                return ResultData.Success(data);
            }
            catch (Exception ex)
            {

                LogHelper.WriteLog(ex.Message, "发动机标准");

                return ex.Message;
            }
        }
        /// <summary>
        /// 获取人员办公城市
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetPersonWorkCity")]
        public object GetPersonWorkCity(GetPersonWorkCityParamModel model)
        {
            try
            {
                SqlSugarScope dbContext = AllCore.sqlContext;
                // Resolves the person by id to their PsnNum, which OR_PersonExtension stores in
                // UserId. An unknown id finds no row, so reading PsnNum throws into the catch.
                var data = dbContext.Queryable<OR_Person>().First(w => w.Id == model.id).PsnNum;
                // Through the ?. and ?? chain, a missing extension row and a null OfficeSpace both
                // come back as an empty string.
                var ext = dbContext.Queryable<OR_PersonExtension>().First(f => f.UserId == data)?.OfficeSpace??"";

                return ResultData.Success(ext);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "发动机标准");

                return ex.Message;
            }
        }
        /// <summary>
        /// 新增
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("AddVehicle")]
        public object AddVehicle( AddVehicleParammodel model)
        {
            try
            {
                // GetIdPerson returns 0 when the signed-in PsnNum has no person row. Unless a
                // person with id 0 exists, the name lookup on the next line then finds nothing and
                // throws into the catch.
                decimal idPerson = GetIdPerson();
                SqlSugarScope dbContext = AllCore.sqlContext;
                var Creater = dbContext.Queryable<OR_Person>().First(f => f.Id == idPerson).Name;//获取当前登录人
                // New vehicles start with State true, shown as 正常 in the list. CreateTime is
                // server local time, which the list sorts by.
                SFA_Vehicle para = new SFA_Vehicle
                {

                    IdCreater = idPerson,
                    Creater = Creater,
                    CreateTime = DateTime.Now,
                    VehicleNumber=model.vehicleNumber,
                    LicensePlateTypeId =model.licensePlateTypeId,
                    InsuranceDate=model.insuranceDate,
                    CheckDate=model.checkDate,
                    RegisterDate=model.registerDate,
                    EngineStandardId=model.engineStandardId,
                    VehicleType=model.vehicleType,
                    DriverId=model.driverId,
                    VehicleResidence = model.vehicleResidence,
                    Location = model.vehicleResidence,
                    State=true
                };
                var result = dbContext.Insertable(para).ExecuteCommand();

                // ExecuteCommand returns the affected row count, so anything above zero means the
                // row was written.
                if(result>0)
                {
                  
                    return ResultData.Success("提交成功！");
                }
                else
                {
                    return ResultData.Fail("提交失败！");
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "产品新增");
                return ex.Message;
            }
        }
        /// <summary>
        /// 车辆详情 VehicleDetails
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("VehicleDetails")]
        public object VehicleDetails(VehicleDetailsParamModel model)
        {
            try
            {
                SqlSugarScope dbContext = AllCore.sqlContext;
                // If no vehicle has this id, data is null and the first property read throws, so
                // the caller gets the exception message.
                var data = dbContext.Queryable<SFA_Vehicle>().First(f => f.Id == model.id);
                // driverName comes from a second query on DriverId. A driver id with no person row
                // makes that lookup throw as well.
                VehicleDetailsDataModel data1 = new VehicleDetailsDataModel
                {
                    vehicleNumber = data.VehicleNumber,
                    licensePlateTypeId = data.LicensePlateTypeId,
                    insuranceDate = data.InsuranceDate,
                    checkDate = data.CheckDate,
                    registerDate=data.RegisterDate,
                    engineStandardId=data.EngineStandardId,
                    vehicleType=data.VehicleType,
                    driverId=data.DriverId,
                    driverName=dbContext.Queryable<OR_Person>().First(f => f.Id == data.DriverId).Name,
                    vehicleResidence=data.VehicleResidence
                };
                return ResultData.Success(data1);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "车辆详情");

                return ex.Message;
            }
        }
        /// <summary>
        /// 修改 UpdateVehicle
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("UpdateVehicle")]
        public object UpdateVehicle(UpdateVehicleParamModel model)
        {
            try
            {
              
                SqlSugarScope dbContext = AllCore.sqlContext;
                // Loads the full entity first, so fields the request does not carry (creator,
                // CreateTime, State, Location) keep their stored values when the row is written
                // back by primary key.
                var data = dbContext.Queryable<SFA_Vehicle>().First(f => f.Id == model.id);
                data.VehicleNumber = model.vehicleNumber;
                data.LicensePlateTypeId = model.licensePlateTypeId;
                data.InsuranceDate = model.insuranceDate;
                data.CheckDate = model.checkDate;
                data.RegisterDate = model.registerDate;
                data.EngineStandardId = model.engineStandardId;
                data.VehicleType = model.vehicleType;
                data.DriverId = model.driverId;
                data.VehicleResidence = model.vehicleResidence;
                var result = dbContext.Updateable(data).ExecuteCommand();
                if(result>0)
                {
                    return ResultData.Success("提交成功！");
                }
                else
                {
                    return ResultData.Fail("提交失败！");
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "产品新增");
                return ex.Message;
            }
        }
        /// <summary>
        /// 修改状态
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("UpdateVehicleState")]
        public object UpdateVehicleState(UpdateVehicleStateParamModel model)
        {

            try
            {
                SqlSugarScope dbContext = AllCore.sqlContext;
                // Writes only the State column for the matching Id without loading the row. An
                // unknown Id updates nothing and returns the 修改失败 result rather than throwing.
                var result = dbContext.Updateable<SFA_Vehicle>().SetColumns(it => new SFA_Vehicle()
                {
                    State = model.state
                }).Where(it => it.Id == model.Id).ExecuteCommand();

                if (result > 0)
                {
                    return ResultData.Success("修改成功");
                }
                else
                {
                    return ResultData.Fail("修改失败");
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "行业修改状态");
                return ex.Message;
            }
        }



    }
}
