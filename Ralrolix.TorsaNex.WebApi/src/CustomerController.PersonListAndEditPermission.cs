/*
 * Three POST endpoints on the customer controller: a person search for the work-calendar dropdown,
 * a check of whether the caller may edit a given customer, and a check of whether the caller is an
 * admin. The last two find the caller with GetIdPerson and ask DataControlMethod for their rights.
 * Each uses the shared AllCore.sqlContext and wraps its result in ResultData.Success. On an
 * exception it logs the message and returns the bare message string instead.
 */
using HH.Dingtalk.Core;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos.CustomerDto;
using HH.Project.Data;
using HH.Project.Utils.Log;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Security.Claims;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using Syncfusion.XlsIO;
using System.Data;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>  
    /// 客户API
    /// </summary>
    public partial class CustomerController : ControllerBase
    {
		#region 工作日历人员下拉获取
		/// <summary>
		/// 工作日历人员下拉获取
		/// </summary>
		/// <param name="model"></param>
		[HttpPost]
        [Route("GetPersonListByKey")]
        public object GetPersonListByKey(GetPersonListByKeyParamModel model)
        {
            try
            {
                var db = AllCore.sqlContext;
                // Only persons whose LeaveDate is null are listed; the name filter is added only
                // when SearchValue is not blank, so a search of "Li" keeps names containing "Li".
                var list = db.Queryable<OR_Person>()
                    .Where(w => w.LeaveDate == null)
                    .WhereIF(!string.IsNullOrWhiteSpace(model.SearchValue), w => w.Name.Contains(model.SearchValue))
                    .Select(s => new GetPersonListByKeyDataModel()
                    {
                        id = s.Id,
                        name = s.Name
                    })
                    .ToList();
                return ResultData.Success(list);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "工作日历人员下拉");
                return ex.Message;
            }
        }
        #endregion

        #region 判断 FineControl
        /// <summary>
        /// 判断本人是否可以编辑客户
        /// </summary>
        [HttpPost]
        [Route("IsCanUpdateCustomer")]
        public object IsCanUpdateCustomer(IsCanUpdateCustomerParamModel model)
        {
            try
            {
                var db = AllCore.sqlContext;
                // Raises the command timeout to 600 * 5 = 3000 on the shared context before
                // querying.
                db.Ado.CommandTimeOut = 600 * 5;

                decimal IdPerson = GetIdPerson();

                var CUS_Customer_First = db.Queryable<CUS_Customer>().First(f => f.Id == model.idCustomer);

                // If no customer matches, the null-conditional reads give 0 for both the sales
                // representative and the division.
                var SalesRepresentativer = CUS_Customer_First?.SalesRepresentativer ?? 0;
                var listBusinessUnit = DataControlMethod.GetBUIdList_SalesAssistant(IdPerson);
                var CUSBusinessDivision = CUS_Customer_First?.BusinessDivision ?? 0;
                // Editing is allowed when the caller is the customer's sales representative, or is
                // an admin, or owns the customer's division; e.g. caller 12, representative 7, not
                // admin, divisions {3}, customer division 3 gives allowed.
                if (!(SalesRepresentativer != IdPerson && !DataControlMethod.GetIsAdmin(IdPerson)) || listBusinessUnit.Contains(CUSBusinessDivision) == true)
                {
                    return ResultData.Success("");
                }
                else
                {
                    // Both outcomes are Success, so the client tells them apart by the data: an
                    // empty string allows editing, this message refuses it.
                    return ResultData.Success("您非该客户的销售代表不可编辑！");
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "判断可不可以编辑客户");
                return ex.Message;
            }
        }
        #endregion

        #region 判断这个人是不是管理员
        /// <summary>
        /// 判断这个人是不是管理员
        /// </summary>
        [HttpPost]
        [Route("GetNowIsAdmin")]
        public object GetNowIsAdmin()
        {
            try
            {
                var db = AllCore.sqlContext;
                db.Ado.CommandTimeOut = 600 * 5;

                decimal IdPerson = GetIdPerson();
                // Returns the admin flag itself as the data of the result.
                var isAdmin = DataControlMethod.GetIsAdmin(IdPerson);
                return ResultData.Success(isAdmin);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "判断可不可以编辑客户");
                return ex.Message;
            }
        }
        #endregion
    }
}
