/*
 * Serves customer-management dropdown data through POST endpoints: company types, the caller's
 * business units, region or organisation lists per business unit, provinces and cities. Each
 * endpoint takes the database context from AllCore.sqlContext and reads enum, role or area tables.
 * Most endpoints then wrap the list with ResultData.Success. GetBUList first resolves the
 * signed-in user to a person Id through GetIdPerson. Some endpoints answer a failure with the bare
 * exception message and others with ResultData.Fail. GetDeptNameStr builds a department path by
 * walking parent codes upward until it reaches code "1".
 */
using HH.Dingtalk.Core;
using HH.Project.Data;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrolix.TorsaNex.Dtos.CustomerDto;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// 客户管理-new
    /// </summary>
    [Route("api/Customer")]
    [ApiController]
    [HHAuthIdentity]
    public partial class CustomerController : ControllerBase
    {

        /// <summary>
        /// 获取当前人员国际Id
        /// </summary>
        public decimal GetIdPerson()
        {
            var sqlContext = AllCore.sqlContext;


            // The login name is matched against OR_Person.PsnNum, and FirstOrDefault yields 0 when
            // no person row matches, so callers get 0 rather than an exception for an unknown
            // user.
            var PsnNum = User.Identity.Name;
            var sql = "SELECT Id FROM  OR_Person WHERE PsnNum = @PsnNum";
            return sqlContext.Ado.SqlQuery<decimal>(sql, new { PsnNum }).FirstOrDefault();
        }

        /// <summary>
        /// 获取当前负责人事业部
        /// </summary>
        public string GetBUName(decimal id)
        {
            var sqlContext = AllCore.sqlContext;




            // Falls back to an empty string when the role lookup yields null or the role has no
            // BuName.
            return sqlContext.Queryable<AC_SysRoles>().First(f => f.Id == id)?.BuName ?? "";
        }


        /// <summary>
        /// 获取公司层级名字拼接,这个方法可能会报错存在可能性
        /// </summary>
        /// <param name="code"></param>
        private string GetDeptNameStr(string code)
        {
            var sqlContext = AllCore.sqlContext;

            LogHelper.WriteLog(code, "部门code");


            // parentCode starts at the department's own code and is replaced by each ancestor's
            // CodeDepartment in turn; the loop ends only once an ancestor code of "1" is reached.
            string parentCode = code;//顶级单位去的parent的编码递归
            var name = sqlContext.Queryable<OR_Department>().First(f => f.Code == code)?.Name ?? "";

            // An unknown code leaves name empty, so the walk is skipped and an empty string is
            // returned.
            if (name != "")
            {

                LogHelper.WriteLog(name, "部门名字");

                while (parentCode != "1")
                {
                    parentCode = sqlContext.Queryable<OR_Department>().First(f => f.Code == parentCode)?.CodeDepartment ?? "";
                    LogHelper.WriteLog(parentCode, "父级部门code");
                    var parentDeptName = sqlContext.Queryable<OR_Department>().First(f => f.Code == parentCode).Name;
                    LogHelper.WriteLog(parentDeptName, "父级部门名字");
                    // The department coded "1" is never added to the path. Example: for C whose
                    // parent is B whose parent is "1", the first pass gives "B-C" and the second
                    // reaches "1" and stops.
                    if (parentCode != "1")
                    {
                        name = parentDeptName + "-" + name;
                        LogHelper.WriteLog(name, "拼接后名字");
                    }

                }
            }

            return name;

        }
        /// <summary>
        /// 获取公司性质下拉
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("GetCompanyTypeList")]
        public object GetCompanyTypeList()
        {
            try
            {
                var sqlContext = AllCore.sqlContext;

                sqlContext.Ado.CommandTimeOut = 3000;

                var subs = sqlContext.Queryable<BA_SysEnType>().ToList();

                // The enum type named 公司性质 acts as a parent node; its Id is 0 when no such entry
                // exists.
                decimal companyTypeId = subs.Where(w => w.Name == ("公司性质")).ToList().FirstOrDefault() == null ? 0 : subs.Where(w => w.Name == ("公司性质")).ToList().FirstOrDefault().Id;

                // The children of that parent become the dropdown items; data stays null, not an
                // empty list, when the parent is missing.
                var data = companyTypeId == 0 ? null : subs.Where(w => w.IdParent == companyTypeId).Select(s => new GetDropDownListDataModel { Id = s.Id, name = s.Name }).ToList();

                return ResultData.Success(data);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "公司性质");
                // Unlike the province and city endpoints, failures here return the raw message
                // string rather than a ResultData.Fail wrapper.
                return ex.Message;
            }

        }

        /// <summary>
        /// 获取事业部下拉
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("GetBUList")]
        public object GetBUList()
        {
            try
            {
                var sqlContext = AllCore.sqlContext;

                sqlContext.Ado.CommandTimeOut = 3000;

                // Business units are scoped to the caller: the person Id from the login name is
                // passed to DataControlMethod.GetBUIdList, and only the role Ids it returns are
                // kept.
                decimal id = GetIdPerson();

                var idBuList = DataControlMethod.GetBUIdList(id);

                // Only roles in group 销售业务 that have a BuName count as business units; the role
                // Name is shown as the item label.
                var data = sqlContext.Queryable<AC_SysRoles>().Where(w => idBuList.Contains(w.Id) && w.RoleGroup == "销售业务" && w.BuName != null).Select(s => new GetDropDownListDataModel { Id = s.Id, name = s.Name }).ToList();



                return ResultData.Success(data);
            }
            catch (Exception ex)
            {
                // Exceptions whose text contains 中文 are logged with a fixed message instead of the
                // full exception; every other exception is logged in full.
                if (ex.ToString().Contains("中文"))
                {
                    LogHelper.WriteLog(("Chinese not host"), "事业部下拉one");
                }
                else
                {
                    LogHelper.WriteLog(ex.ToString(), "事业部下拉");
                }

                return ex.Message;
            }

        }

        /// <summary>
        /// 获取地区/组织下拉
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("GetAreaList")]
        public object GetAreaList(getIdParamModel model)
        {
            try
            {
                var sqlContext = AllCore.sqlContext;

                sqlContext.Ado.CommandTimeOut = 3000;

                LogHelper.WriteLog("buid：" + model.BUid, "OP");

                //BU枚举
                var subs = sqlContext.Queryable<BA_SysEnType>().ToList();
                // The business unit is identified by the role Name of model.BUid, which is then
                // mapped to an enum type named 地区/组织 plus a unit suffix.
                var BUName = sqlContext.Queryable<AC_SysRoles>().First(w => w.Id == model.BUid)?.Name ?? "";

                LogHelper.WriteLog("BUName：" + BUName, "OP");

                var data = new List<GetDropDownListDataModel>();
                decimal enTypeId = new decimal();
                // The checks are independent ifs, but the names they compare are all distinct, so
                // at most one assigns enTypeId. Cleco, Weller and Apex also accept their
                // all-uppercase spelling.
                if (BUName == "HT")
                {
                    enTypeId = subs.FirstOrDefault(w => w.Name == ("地区/组织HT"))?.Id ?? 0;
                }
                if (BUName == "PPE")
                {
                    enTypeId = subs.FirstOrDefault(w => w.Name == ("地区/组织PPE"))?.Id ?? 0;
                }
                if (BUName == "AE")
                {
                    enTypeId = subs.FirstOrDefault(w => w.Name == ("地区/组织AE"))?.Id ?? 0;
                }
                if (BUName == "Cleco" || BUName == "CLECO")
                {
                    enTypeId = subs.FirstOrDefault(w => w.Name == ("地区/组织Cleco"))?.Id ?? 0;
                }
                if (BUName == "Weller" || BUName == "WELLER")
                {
                    enTypeId = subs.FirstOrDefault(w => w.Name == ("地区/组织Weller"))?.Id ?? 0;
                }
                if (BUName == "Apex" || BUName == "APEX")
                {
                    enTypeId = subs.FirstOrDefault(w => w.Name == ("地区/组织Apex"))?.Id ?? 0;
                }


                // A business unit name that matches none of the checks leaves enTypeId at 0, and
                // the response data is null.
                data = enTypeId == 0 ? null : subs.Where(w => w.IdParent == enTypeId).Select(s => new GetDropDownListDataModel { Id = s.Id, name = s.Name }).ToList();

                return ResultData.Success(data);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "地区组织下拉");
                return ex.Message;
            }

        }
        #region 省级,市级
        [HttpPost, Route("GetProvince")]
        public object GetProvince()
        {
            object resultData;
            try
            {


                SqlSugarScope sqlContext = AllCore.sqlContext;

                // LevelType 1 marks top-level areas, which serve as provinces.
                var datas = sqlContext.Queryable<BA_SysArea>().Where(w => w.LevelType == 1).Select(w => new GetDropDownListDataModel { Id = w.Id, name = w.Name }).ToList();


                resultData = ResultData.Success(datas);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "省份下拉");
                resultData = ResultData.Fail(ex.Message);
            }
            return resultData;
        }

        [HttpPost, Route("GetCity")]
        public object GetCity(GetCityParamModel model)
        {
            object resultData;
            try
            {


                SqlSugarScope sqlContext = AllCore.sqlContext;

                // Cities are level-2 areas whose idSysArea points at the requested province.
                var datas = sqlContext.Queryable<BA_SysArea>().Where(w => w.LevelType == 2 && w.idSysArea == model.idProvince).Select(w => new GetDropDownListDataModel { Id = w.Id, name = w.Name }).ToList();

                var datas2 = new List<GetDropDownListDataModel>();
                foreach (var item in datas)
                {
                    // A level-2 entry named 直辖县级 is a grouping node; its level-3 children are
                    // collected so they can appear in the list as cities.
                    if (item.name == "直辖县级")
                    {

                        var datas3 = sqlContext.Queryable<BA_SysArea>().Where(w => w.idSysArea == item.Id && w.LevelType == 3).Select(w => new GetDropDownListDataModel { Id = w.Id, name = w.Name }).ToList();

                        datas2.AddRange(datas3);
                    }
                }

                // The collected children are appended after the regular cities, so they come at
                // the end of the list.
                datas.AddRange(datas2);




                // Removing the grouping entries leaves only selectable areas. Example: cities A
                // and 直辖县级 with children X and Y give A, X, Y.
                var lastDatas = datas.Where(x => x.name != "直辖县级").ToList();

                resultData = ResultData.Success(lastDatas);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "城市下拉");
                resultData = ResultData.Fail(ex.Message);
            }
            return resultData;
        }

        [HttpPost, Route("GetCityToProvince")]
        public object GetCityToProvince(GetCityToProvinceParamModel model)
        {
            object resultData;
            try
            {


                SqlSugarScope sqlContext = AllCore.sqlContext;

                // Same as GetCity but for several provinces at once; idSysArea is converted to
                // decimal so it can be matched against the idProvince list.
                var datas = sqlContext.Queryable<BA_SysArea>().Where(w => w.LevelType == 2 && model.idProvince.Contains(Convert.ToDecimal(w.idSysArea))).Select(w => new GetDropDownListDataModel { Id = w.Id, name = w.Name }).ToList();

                var datas2 = new List<GetDropDownListDataModel>();
                foreach (var item in datas)
                {
                    if (item.name == "直辖县级")
                    {

                        var datas3 = sqlContext.Queryable<BA_SysArea>().Where(w => w.idSysArea == item.Id && w.LevelType == 3).Select(w => new GetDropDownListDataModel { Id = w.Id, name = w.Name }).ToList();

                        datas2.AddRange(datas3);
                    }
                }

                datas.AddRange(datas2);




                // As in GetCity, grouping entries are dropped after their children have been
                // appended.
                var lastDatas = datas.Where(x => x.name != "直辖县级").ToList();

                resultData = ResultData.Success(lastDatas);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "多省份城市下拉");
                resultData = ResultData.Fail(ex.Message);
            }
            return resultData;
        }
        #endregion

    }
}
