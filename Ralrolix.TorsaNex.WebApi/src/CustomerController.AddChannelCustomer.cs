/*
 * Registers a channel customer from a multipart form post and either records it directly or
 * submits it to a DingTalk approval flow. The action rejects a duplicate company name within the
 * same business division, then validates every contact. Only after that does it open a transaction
 * on the shared AllCore.sqlContext. Inside the transaction it inserts the customer, its contacts
 * and its attachment links. It then decides from the role names of the creator and the sales rep
 * whether approval is skipped. If approval is needed, the DingTalk submission result decides
 * whether the transaction commits or rolls back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using HH.Dingtalk.Core;
using HH.Project.Data;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils.Log;
using Ralrolix.AppBase.Dtos;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos.CustomerDto;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using SqlSugar;
using static Ralrolix.TorsaNex.WebApi.CustomerController;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// CustomerController
    /// </summary>
    public partial class CustomerController : ControllerBase
    {
        #region 新增 渠道 客户
        /// <summary>
        /// 新增渠道客户
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("AddChannelCustomer")]
        public object AddChannelCustomer([FromForm] AddChannelCustomerParamModel param, List<Microsoft.AspNetCore.Http.IFormFile> picFileList)
        {
            // Any exception lands in the catch below, which rolls back the shared context and
            // returns the exception message itself as the response body.
            try
            {
                // The numbered "OP" log entries further down act as progress markers showing how
                // far a request got before it returned or failed.
                LogHelper.WriteLog("新增 渠道 客户：" + JsonConvert.SerializeObject(param), "OP");

                var db = AllCore.sqlContext;

                LogHelper.WriteLog("客户类型：" + param.custTypeId, "OP");
                // The whole enum-type table is loaded once. It serves the channel customer-type
                // lookup and every id-to-name translation in the approval form, so no further
                // queries are needed for those.
                var enTypes= db.Queryable<BA_SysEnType>().ToList();

                // The duplicate check runs before the transaction starts, so rejecting a repeat
                // leaves nothing to roll back. It matches on business division plus exact company
                // name, so the same name under a different division is accepted.
                decimal buId = param.pUId;
                CUS_Customer model = db.Queryable<CUS_Customer>().First(w => w.BusinessDivision == buId && w.CompanyName == param.companyName);
                if (model != null)
                {
                    return ResultData.Fail("当前事业部下该客户已存在，请勿重复添加！");
                }
                // Contacts arrive as a JSON string rather than as form fields, and the same
                // deserialized list is used for validation, the inserts and the approval table.
                List<ContactsModel> contactsList = JsonConvert.DeserializeObject<List<ContactsModel>>(param.contacts);
                LogHelper.WriteLog("22", "OP");

                // Every contact is checked before any write. The first contact with a blank name
                // or phone, or a zero department or position type, aborts the whole request with
                // that message.
                foreach (ContactsModel item in contactsList)
                {
                    if (string.IsNullOrWhiteSpace(item.name))
                    {
                        return ResultData.Fail("客户联系人姓名未填写！");
                    }
                    if (item.deptTypeId==0)
                    {
                        return ResultData.Fail("客户联系人部门类别未选择！");
                    }
                    if (item.positionType == 0)
                    {
                        return ResultData.Fail("客户联系人职位类别未选择！");
                    }
                    if (string.IsNullOrWhiteSpace(item.phone))
                    {
                        return ResultData.Fail("请填写客户联系人手机号");
                    }
                }

                // The transaction begins only after validation, so the early returns above never
                // leave an open transaction.
                db.BeginTran();

                LogHelper.WriteLog("44", "OP");

                var areaModelList = db.Queryable<BA_SysArea>().ToList();

             

                // The customer type is resolved by name and description rather than by id. It
                // falls back to 0 if no such enum row exists.
                var custtypeid = enTypes.FirstOrDefault(w => w.Name == "渠道" && w.Describe == "客户类型")?.Id ?? 0;


                var idPerson = GetIdPerson();

                // The creator's name is copied onto both the customer row and every contact row.
                var createPerson = db.Queryable<OR_Person>().First(w => w.Id == idPerson);

                // The code is "D" plus the eight-digit current date plus a random number from 100
                // to 998, since the upper bound of Next is exclusive. For example, a draw of 457
                // gives a 12-character code ending in "457".
                string custNumber = "D" + DateTime.Now.ToString("yyyyMMdd") + new Random().Next(100, 999);
                // The loop keeps redrawing until no existing customer has the code. The date part
                // is recomputed on each retry.
                while (db.Queryable<CUS_Customer>().First(f=>f.CusCode == custNumber)!=null)
                {
                    custNumber = "D" + DateTime.Now.ToString("yyyyMMdd") + new Random().Next(100, 999);
                }
                DateTime createDataTime = DateTime.Now;
                // Province and city names are mapped to area ids by exact name match and stay null
                // if unmatched. A literal "null" string from the form becomes empty. A blank
                // open-account time stores null, while signing time is converted unconditionally.
                // custTypeId 1 sets CustomerType true, shown as "新" in approval. ApprovalStatus
                // starts at 1.
                var cusModel = new CUS_Customer()
                {
                    IdCreater= idPerson,
                    Creater= createPerson.Name,
                    CreateTime = createDataTime,
                    Ps = false,
                    CusCode = custNumber,
                    SalesRepresentativer= param.sales,
                    BusinessDivision= param.pUId,
                    AreaId= param.area,
                    Province = areaModelList.FirstOrDefault(w => w.provName==param.province)?.Id,
                    City = areaModelList.FirstOrDefault(w => w.cityName==param.city)?.Id,
                    CompanyName= param.companyName,
                    Address= param.address== "null"?"": param.address,
                    Longtiude= param.Longtiude == "null" ? "" : param.Longtiude,
                    Latitude= param.Latitude == "null" ? "" : param.Latitude,
                    Tel= param.companyPhone,
                    PostCode= param.zipCode ,
                    Nature= param.companyTypeId,
                    CustomerTypeId= custtypeid,
                    SAPCode= param.sAPNumber,
                    OpenAccountData= string.IsNullOrWhiteSpace(param.openAccountTime) ? (DateTime?)null : Convert.ToDateTime(param.openAccountTime),
                    DisplayRackNumber= param.displayRackNumber ,
                Distributor= param.distributorId ,
                    RegisteredCapital= param.fundAmount ,
                DistributorType=  param.dealerTypeId.ToString(),
                    LegalPerson= param.legalPerson ,
                    BusinessOwner= param.chargePerson,
                    CompetingGoods= param.cP_ChannelId,
                    CompetingGoodsJson= param.cP_Channellist,
                    PriceDiscount= param.priceDiscount ,
                    FirstPurchaseAmount= param.purchaseAmount ,
                    EndYearPurchaseAmount= param.mixPurchaseAmount ,
                    SigningDate= Convert.ToDateTime(param.signContractTime),
                    CustomerAbility= param.custPowerId,
                    CustomerAbilityJson= param.custPowerIdlist,
                    Level= param.levelId.ToString(),
                    BusinessType= param.businessTypeId.ToString(),
                    BusinessMemo= param.businessDescribe,
                    CustomerType= param.custTypeId==1 ?true:false,
                    Status= true,
                    MicrofilmId= param.MicrofilmId,
                    ApprovalStatus=1
                };
                LogHelper.WriteLog("66", "OP");

                // The database identity of the new row is needed to link contacts and attachments,
                // so the rows that follow are inserted only when a positive id comes back.
                var idCustomer = db.Insertable(cusModel).ExecuteReturnIdentity();
                if (idCustomer > 0)
                {
                    foreach (ContactsModel item in contactsList)
                    {
                        // Each contact is tied to the new customer, its division and its sales
                        // rep, and gets its own random GUID as SN.
                        CUS_Contacts contactsModel = new CUS_Contacts
                        {
                            PS = false,
                            IdCreater = idPerson,
                            Creater = createPerson.Name,
                            CreateTime = createDataTime,
                            SN = Guid.NewGuid().ToString(),
                            IdDivision = param.pUId,
                            IdCustomer = idCustomer,
                            SalesPersonId = param.sales,
                            Name = item.name,
                            IdDeptType = item.deptTypeId,
                            DeptDescribe = item.deptDescribe,
                            IdPositionType = item.positionType,
                            PositionDescribe = item.positionDescribe,
                            Landline = item.landline,
                            MobilePhone = item.phone,
                            Mail = item.mail,
                            Project = null,
                            State = true
                        };
                        int Result = db.Insertable(contactsModel).ExecuteCommand();
                    }
                    LogHelper.WriteLog("77", "OP");

                    // idAttaList is a comma-separated list of existing attachment ids. For
                    // "12,15", attachments 12 and 15 each get SourceId set to the new customer id.
                    // A non-numeric entry makes Convert.ToDecimal throw, which rolls everything
                    // back.
                    if (param.idAttaList != "" && param.idAttaList != null)
                    {
                        string[] idattas = param.idAttaList.Split(",");
                        for (int j = 0; j < idattas.Length; j++)
                        {
                            string idatta = idattas[j];
                            var attachmentModel = db.Queryable<BA_Attachment>().First(f => f.Id == Convert.ToDecimal(idatta));
                            attachmentModel.SourceId = idCustomer.ToString();
                            db.Updateable(attachmentModel).ExecuteCommand();
                        }
                    }
                    //省级或者组织开户 审批
                    var roleIdList = DataControlMethod.GetAreaIdList(idPerson);
                    var roleNameList = db.Queryable<AC_SysRoles>().Where(w => roleIdList.Contains(w.Id)).Select(s => s.Name).ToList();
                    var rolesalesIdList = DataControlMethod.GetAreaIdList(param.sales);
                    var roleSalesNameList = db.Queryable<AC_SysRoles>().Where(w => rolesalesIdList.Contains(w.Id)).Select(s => s.Name).ToList();
                    // Approval is skipped when the creator holds a role named like the customer's
                    // city, or the sales rep holds a role named like its province. Only when
                    // neither holds does the DingTalk submission below run.
                    if (!roleNameList.Contains(param.city) && !roleSalesNameList.Contains(param.province))
                    {
                        LogHelper.WriteLog("88", "OP");

                        // The following lookups only feed display text for the approval form. Each
                        // falls back to "" when the id matches nothing, so a missing reference
                        // never blocks submission.
                        var createPersonRole = db.Queryable<AC_SysRoles>().First(f => f.Id == param.pUId)?.Name ?? "";
                        var companyTypeName = enTypes.FirstOrDefault(f => f.Id == param.companyTypeId)?.Name ?? "";
                        var areaRegName = enTypes.FirstOrDefault(f => f.Id == param.area)?.Name ?? "";
                        var salesPerson = db.Queryable<OR_Person>().First(f => f.Id == param.sales)?.Name ?? "";
                        var distributorName = db.Queryable<CUS_Customer>().First(f => f.Id == param.distributorId)?.CompanyName ?? "";
                        var dealerTypeName = enTypes.FirstOrDefault(f => f.Id == param.dealerTypeId)?.Name ?? "";
                        var levelName= enTypes.FirstOrDefault(f => f.Id == param.levelId)?.Name ?? "";
                        var businessTypeName = enTypes.FirstOrDefault(f => f.Id == param.businessTypeId)?.Name ?? "";
                        // Empty fragments are skipped, so "3,,7" yields ids 3 and 7. The matching
                        // brand names are then joined with "、" into one field.
                        var cusBrandIds = (param.cP_ChannelId ?? "").Split(",");
                        var idList = new List<decimal>();
                        if (cusBrandIds.Count() != 0)
                        {
                            foreach (string brandId in cusBrandIds)
                            {
                                if (!string.IsNullOrEmpty(brandId))
                                {
                                    idList.Add(Convert.ToDecimal(brandId));
                                }
                            }
                        }
                        var brandList = db.Queryable<SFA_CompetingGoods>().Where(w=>idList.Contains(w.Id)).Select(s => s.BrandName).ToList();
                        var brandName = string.Join("、", brandList);
                        // custPowerId is normalised to "" so that Split cannot fail on null. An
                        // empty value yields one empty fragment, which the loop skips, leaving an
                        // empty name list.
                        if (string.IsNullOrEmpty(param.custPowerId))
                        {
                            param.custPowerId = "";
                        }
                        var cusPowerIds = param.custPowerId.Split(",").ToList();
                        var idPowerList = new List<decimal>();
                        if (cusPowerIds != null && cusPowerIds.Count() !=0)
                        {
                            foreach (string cusPowerId in cusPowerIds)
                            {
                                if (!string.IsNullOrEmpty(cusPowerId))
                                {
                                    idPowerList.Add(Convert.ToDecimal(cusPowerId));
                                }
                            }
                        }
                        // Customer abilities resolve against the cached enum types rather than the
                        // competing-goods table.
                        var cusPowerList = enTypes.Where(w=>idPowerList.Contains(w.Id)).Select(s => s.Name).ToList();
                        var nameList = string.Join("、", cusPowerList);

                        // These label/value pairs become the approval form's fields. Raw form
                        // strings are passed through unchanged for the time, phone and SAP fields.
                        Dictionary<string, string> dicProInfo = new Dictionary<string, string>
                        {
                            {"公司名称", param.companyName},
                            {"事业部", createPersonRole},
                            {"公司电话", param.companyPhone},
                            {"公司性质", companyTypeName},
                            {"地区/组织", areaRegName},
                            {"邮编", param.zipCode},
                            {"销售代表", salesPerson},
                            {"省份", param.province},
                            {"城市", param.city},
                            {"SAP编号", param.sAPNumber},
                            {"创建时间", createDataTime.ToString("yyyy-MM-dd HH:mm:ss")},
                            {"开户时间", param.openAccountTime},
                            {"所属分销商", distributorName},
                            {"经销商类型", dealerTypeName},
                            {"法人代表", param.legalPerson},
                            {"业务负责人", param.chargePerson},
                            {"竞品", brandName},
                            {"注册资金", param.fundAmount.ToString()},
                            {"价格折扣", param.priceDiscount.ToString()},
                            {"首批进货额", param.purchaseAmount.ToString()},
                            {"承诺年最低进货额", param.mixPurchaseAmount.ToString()},
                            {"签约时间", param.signContractTime},
                            {"客户类型", param.custTypeId == 1 ? "新" : "老"},
                            {"客户能力", nameList},
                            {"客户级别", levelName},
                            {"业务分类", businessTypeName},
                            {"业务说明", param.businessDescribe}

                        };
                        // The detail table is keyed "联系人" and holds one row per contact, with
                        // department and position ids translated to names.
                        Dictionary<string, List<Dictionary<string, string>>> dicCost = new Dictionary<string, List<Dictionary<string, string>>>();
                        List<Dictionary<string, string>> dicCostSub = new List<Dictionary<string, string>>();
                        foreach (var item in contactsList)
                        {
                            string deptTypeName = enTypes.FirstOrDefault(f => f.Id == item.deptTypeId)?.Name ?? "";
                            string posTypeName = enTypes.FirstOrDefault(f => f.Id == item.positionType)?.Name ?? "";
                            dicCostSub.Add(new Dictionary<string, string>
                            {
                                {"姓名",item.name},
                                {"部门类型",deptTypeName},
                                {"部门描述",item.deptDescribe},
                                {"职位类别",posTypeName},
                                {"职位描述",item.positionDescribe},
                                {"座机号码",item.landline},
                                {"手机号码",item.phone},
                                {"邮箱",item.mail}
                            });
                        }
                        dicCost.Add("联系人", dicCostSub);
                        // The audit list is passed empty.
                        var auditList = new List<DingTalks.AuditItem>();


                        var modelPerson = db.Queryable<OR_Person>().First(f => f.Id == idPerson);

                        // Submission uses the configured customer-creation process code and the
                        // creator's PsnNum and department code, which must convert to an int.
                        // Item1 of the returned tuple is the status, Item2 the process instance id
                        // and Item3 the error text.
                        var djresult = DingTalks.sataPushApproval(auditList, AllCore.createCustProcCode, dicProInfo, modelPerson.PsnNum, Convert.ToInt32(modelPerson.CodeDepartment), dicCost, null);
                        // A status of 0 is treated as success.
                        if (djresult.Item1 == 0)
                        {
                            // On success the row is re-read, linked to the approval instance and
                            // set to ApprovalStatus 0 before the single commit.
                            var cusModelApproval = db.Queryable<CUS_Customer>().First(f => f.Id == idCustomer);
                            cusModelApproval.ProcessInstanceId = djresult.Item2;
                            cusModelApproval.ApprovalStatus = 0;
                            db.Updateable(cusModelApproval).ExecuteCommand();

                            db.CommitTran();
                            return ResultData.Success("提交成功！");
                        }
                        else
                        {
                            // A failed submission rolls back the customer, contacts and attachment
                            // links written in this transaction.
                            db.RollbackTran();
                            LogHelper.WriteLog(djresult.Item3, "渠道客户 发起钉钉审批失败");
                            return ResultData.Fail("提交失败！");
                        }
                    }
                    else
                    {
                        // The skip branch writes ApprovalStatus 1, the same value set at insert,
                        // then commits without any approval instance.
                        var cusModelApproval = db.Queryable<CUS_Customer>().First(f => f.Id == idCustomer);
                        cusModelApproval.ApprovalStatus = 1;
                        db.Updateable(cusModelApproval).ExecuteCommand(); // 略过审批

                        db.CommitTran();
                        return ResultData.Success("提交成功！");
                    }
                }
                else
                {
                    // A non-positive identity returns failure without committing.
                    return ResultData.Fail("提交失败！");
                }

            }
            catch (Exception ex)
            {
                // The rollback is issued on the same shared context used above.
                AllCore.sqlContext.RollbackTran();
                LogHelper.WriteLog(ex.Message, "新增客户");
                return ex.Message;
            }
        }
        #endregion
    }
}
