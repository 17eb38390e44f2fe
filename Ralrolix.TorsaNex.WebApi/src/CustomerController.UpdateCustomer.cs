/*
 * Edits an existing customer from a form post and brings its stored contacts in line with the
 * submitted list. The request is checked in stages, and each stage can return a failure early: a
 * duplicate company name in the business division, incomplete contacts, then the columns the
 * current person must fill for this customer. After these checks, contacts held by the old sales
 * representative are reassigned. The common fields and the fields for the customer's stored type
 * are then copied onto the loaded entity, and the row is saved. Only when that save changes a row
 * are contacts updated, deleted and inserted and the required-field rows cleared; any exception
 * becomes a failure result carrying its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using Ralrolix.TorsaNex.Dtos.CustomerDto;
using HH.Project.Utils;
using HH.Project.Utils.Log;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using HH.Dingtalk.Core;
using SqlSugar;
using HH.Project.Dtos.世达;
using Syncfusion.XlsIO;
using HH.Project.Dtos;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// 描述：客户档案
    /// </summary>
    public partial class CustomerController : ControllerBase
    {
        #region 客户档案
        /// <summary>
        /// 编辑客户
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost, Route("UpdateCustomer")]
        public object UpdateCustomer([FromForm] UpdateCustoerParamModel param, List<IFormFile> picFileList)
        {
            // Value of custTypeId that sets CustomerType to true in the terminal block; any other
            // value stores false.
            int newCustTypeId = 1;
            try
            {
                // The whole request model is logged before any check, so rejected requests are
                // recorded as well.
                LogHelper.WriteLog(JsonConvert.SerializeObject(param), "编辑客户");
                var db = AllCore.sqlContext;
                var enumData = db.Queryable<BA_SysEnType>().ToList();
                // The customer is loaded once and this same instance is changed and saved, so
                // every field not assigned below keeps its stored value.
                CUS_Customer custData = db.Queryable<CUS_Customer>().First(f => f.Id == param.id);
                var buId = param.pUId;//事业部
                // Counts customers in the submitted division with the submitted name; the count
                // can include the current customer itself.
                var count = db.Queryable<CUS_Customer>().Where(w => w.BusinessDivision == buId && w.CompanyName == param.companyName).ToList().Count();//判断事业部下客户名是客户时排除当前客户
                // The duplicate check applies only when the name changes. Example: renaming A to B
                // fails if any customer in the division is already named B, while keeping the name
                // A passes even though the count includes this customer; moving to another
                // division with an unchanged name is not checked.
                if (param.companyName != custData.CompanyName && count > 0)
                {
                    return ResultData.Fail("当前事业部下该客户已存在，请勿重复添加！");
                }
                // Contacts arrive as a JSON array string; a null string makes Newtonsoft throw,
                // and the catch below turns that into a failure result.
                List<ContactsModel> contactList = JsonConvert.DeserializeObject<List<ContactsModel>>(param.contacts);
                // Each contact needs a name, a department type and a position type, where 0 means
                // not selected; the first contact missing one ends the request with the matching
                // message, checked in that order.
                foreach (var contact in contactList)
                {
                    if (string.IsNullOrWhiteSpace(contact.name))
                    {
                        return ResultData.Fail("客户联系人姓名未填写！");
                    }
                    if (contact.deptTypeId == 0)
                    {
                        return ResultData.Fail("客户联系人部门类别未选择！");
                    }
                    if (contact.positionType == 0)
                    {
                        return ResultData.Fail("客户联系人职位类别未选择！");
                    }
                }
                // The current person's id scopes the required-field rows and is stamped as
                // modifier and as creator of new contacts.
                var idperson = GetIdPerson();
                var personData = db.Queryable<OR_Person>().ToList();

                // Rows listing which customer columns this person must fill for this customer;
                // when there are none, the required-field check is skipped.
                var orderCustomerRequiredData = db.Queryable<Order_Customer_Required>().Where(x => x.CustomerId == param.id && x.personid == idperson).ToList();

                Type paramType = param.GetType();
                if (orderCustomerRequiredData.Count > 0)
                {
                    string msg = "";
                    foreach (var item in orderCustomerRequiredData)
                    {
                        // Each row's column id resolves to a form column whose FormCol is matched
                        // against a property name of the request model; rows without a column
                        // record are skipped.
                        DataPerm_FormEditColInfo formEditColInfoDt = db.Queryable<DataPerm_FormEditColInfo>().Where(x => x.Id == item.CustomerColid).First();
                        //校验  
                        if (formEditColInfoDt != null)
                        {
                            // Type.GetProperty is case-sensitive and finds only public properties,
                            // so FormCol must spell a request property exactly; an unmatched name
                            // is skipped without a message.
                            PropertyInfo property = paramType.GetProperty(formEditColInfoDt.FormCol);
                            if (property != null)
                            {
                                var val = property.GetValue(param);
                                // A null value counts as missing for every property type,
                                // including nullable numbers with no value, which box to null.
                                if (val == null)
                                {
                                    msg += "该客户的[" + formEditColInfoDt.FormColDescript + "]字段未维护数据请维护!\r\n";
                                }
                                else
                                {
                                    // Beyond null, zero counts as missing for decimal and long
                                    // (nullable or not), and blank or whitespace text counts as
                                    // missing for strings; other types such as int or dates pass
                                    // whenever they are not null.
                                    if (property.PropertyType.FullName == typeof(decimal).FullName || property.PropertyType.FullName == typeof(decimal?).FullName)
                                    {
                                        if (Convert.ToDecimal(val) == 0)
                                        {
                                            msg += "该客户的[" + formEditColInfoDt.FormColDescript + "]字段未维护数据请维护!\r\n";
                                        }
                                    }
                                    if (property.PropertyType.FullName == typeof(long).FullName || property.PropertyType.FullName == typeof(long?).FullName)
                                    {
                                        if (Convert.ToInt64(val) == 0)
                                        {
                                            msg += "该客户的[" + formEditColInfoDt.FormColDescript + "]字段未维护数据请维护!\r\n";
                                        }
                                    }
                                    if (property.PropertyType.FullName == typeof(string).FullName)
                                    {
                                        if (Convert.ToString(val).Trim() == "")
                                        {
                                            msg += "该客户的[" + formEditColInfoDt.FormColDescript + "]字段未维护数据请维护!\r\n";
                                        }
                                    }

                                }
                            }
                        }
                    }
                    // Messages for all missing fields are gathered first and returned together,
                    // one per line, rather than stopping at the first.
                    if (!string.IsNullOrEmpty(msg))
                    {
                        return ResultData.Fail(msg);
                    }
                }

                // When the sales representative changes, contacts still assigned to the previous
                // representative move to the new one, while contacts held by another person keep
                // theirs; this runs before the customer is saved.
                if (custData.SalesRepresentativer != param.sales)
                {
                    var contactIdList = db.Queryable<CUS_Contacts>().Where(w => w.IdCustomer == custData.Id && w.SalesPersonId == custData.SalesRepresentativer).Select(s => s.Id).ToList();
                    db.Updateable<CUS_Contacts>().SetColumns(x => x.SalesPersonId == param.sales).Where(x => contactIdList.Contains(x.Id)).ExecuteCommand();
                }

                // The whole area table is loaded once and searched in memory for province and
                // city.
                var areaData = db.Queryable<BA_SysArea>().ToList();
                custData.IdModifier = idperson;
                // Stores the person's name, or an empty string when the id is not among the loaded
                // persons.
                custData.Modifier = personData.FirstOrDefault(w => w.Id == idperson) != null ? db.Queryable<OR_Person>().First(f => f.Id == idperson).Name : "";//修改人
                custData.ModifyTime = DateTime.Now;//最后修改日期
                custData.Ps = false;
                custData.BusinessDivision = param.pUId;//事业部
                custData.AreaId = param.area;//国内外
                custData.SalesRepresentativer = param.sales;//销售代表
                custData.CompanyName = param.companyName;//公司名称
                // Province and city keep a submitted id only if it exists in the area table;
                // otherwise they get the default of the id type, so a provinceId of 999 with no
                // area 999 is not stored as 999.
                custData.Province = areaData.Where(w => w.Id == param.provinceId).Select(s => s.Id).ToList().FirstOrDefault();
                custData.City = areaData.Where(w => w.Id == param.cityId).Select(s => s.Id).ToList().FirstOrDefault();
                custData.Address = param.address;//地址
                custData.Longtiude = param.longtiude;//精度
                custData.Latitude = param.latitude;//纬度
                custData.Tel = param.companyPhone;//电话
                custData.PostCode = param.zipCode;//邮政编码
                custData.Nature = param.companyTypeId;//公司性质
                custData.UpdateTime = DateTime.Now;//更新时间

                // The customer type is not taken from the request. The stored CustomerTypeId is
                // compared with three type ids looked up by description and name, and only the
                // matching block copies its type-specific fields; a customer of any other type
                // gets only the common fields above.
                var customerTypeIdDXData = db.Queryable<BA_SysEnType>().Where(w => w.Describe == "客户类型" && w.Name == "分销/直供").Select(s => s.Id).First();//分销直供类型
                if (custData.CustomerTypeId == customerTypeIdDXData)
                {
                    custData.SAPCode = param.sAPNumber;//SAP编码
                    // A blank opening date is stored as null; any other text is parsed with
                    // Convert.ToDateTime, and text it cannot parse throws and ends in the catch.
                    custData.OpenAccountData = !string.IsNullOrWhiteSpace(param.openAccountTime) ? Convert.ToDateTime(param.openAccountTime) : (DateTime?)null;//开户账户
                    custData.DisplayRackNumber = param.displayRackNumber;
                }
                var customerTypeIdQDData = db.Queryable<BA_SysEnType>().Where(w => w.Describe == "客户类型" && w.Name == "渠道").Select(s => s.Id).First();//渠道类型
                if (custData.CustomerTypeId == customerTypeIdQDData)
                {
                    custData.Distributor = param.distributorId;//代理商主键
                    custData.RegisteredCapital = param.fundAmount;//注册资金
                    // These numeric ids are stored as text.
                    custData.DistributorType = param.dealerTypeId.ToString();//代理商类型
                    custData.LegalPerson = param.legalPerson;//法定代表人,渠道拓展人员才有值
                    custData.BusinessOwner = param.chargePerson;//业务负责人
                    custData.CompetingGoods = param.cP_ChannelId;//竞争商品
                    custData.CompetingGoodsJson = param.cP_Channellist;//竞争商品多选
                    custData.PriceDiscount = param.priceDiscount;//价格折扣
                    custData.FirstPurchaseAmount = param.purchaseAmount;//首年采购额
                    custData.EndYearPurchaseAmount = param.mixPurchaseAmount;//年度可采购额
                    // Unlike the opening date, this value gets no blank check: a null value
                    // becomes DateTime.MinValue rather than null, and unparsable text throws.
                    custData.SigningDate = Convert.ToDateTime(param.signContractTime);//签约时间
                    custData.CustomerAbility = param.custPowerId;//客户能力
                    custData.CustomerAbilityJson = param.custPowerIdlist;//客户能力多选
                    custData.Level = param.levelId.ToString();//客户级别
                    custData.BusinessType = param.businessTypeId.ToString();//业务类型
                    custData.BusinessMemo = param.businessDescribe;//业务说明
                    custData.DisplayRackNumber = param.displayRackNumber;
                    custData.MicrofilmId = param.microfilmId;
                    LogHelper.WriteLog("2","OP");
                }
                var customerTypeIdZDData = db.Queryable<BA_SysEnType>().Where(w => w.Describe == "客户类型" && w.Name == "终端").Select(s => s.Id).First();//终端类型
                if (custData.CustomerTypeId == customerTypeIdZDData)
                {
                    custData.Scale = param.scale;//规模
                    custData.Industry = param.industryId;//行业
                    custData.AnnualPurchasingVolum = param.yearProcurement;//年度采购额
                    custData.TeminalCompetingGoods = param.cP_TerminalId;//竞争商品
                    custData.GoodsTypeId = param.goodsTypeId;
                    custData.GoodsAmount = param.goodsAmount;
                    custData.TeminalLevel = param.terminalLevelId.ToString();//终端级别
                    custData.ProductDemand = param.productDemandId;//需求产品
                    custData.Brand = param.operatingBrandName;//经营品牌
                    custData.InfomationSource = param.sourceInfoId.ToString();//信息来源
                    custData.Type = param.typeId;//类型
                    custData.Memo = param.memo;//备注 
                    // Example: custTypeId 1 stores true, while 0 or 2 store false.
                    custData.CustomerType = param.custTypeId == newCustTypeId ? true : false;//是否是车企
                    custData.CustomerSize = param.customerSize;//客户规模
                    custData.BiddingForm = param.biddingForm;//招标平台
                    custData.BiddingMonth = param.biddingMonth;//年招投标次数
                    custData.PlatForm = param.platform;//对接平台
                    custData.Supplier = param.supplier;//客户供应商
                    LogHelper.WriteLog("3", "OP");
                }
                LogHelper.WriteLog(custData.DisplayRackNumber,"hahahhah");
                // The whole loaded entity is written back, and the affected row count decides
                // whether contacts are synchronised.
                var res = db.Updateable<CUS_Customer>(custData).ExecuteCommand();
                if (res > 0)
                {
                    // Contacts are compared by id. Stored ids present in the submission are
                    // updated, stored ids absent from it are deleted, and submitted contacts with
                    // id 0 are inserted. Example: stored 5, 6, 7 and submitted 5, 7, 0 update 5
                    // and 7, delete 6 and insert one. A submitted nonzero id not stored for this
                    // customer falls in no group and is ignored.
                    var oldIdList = db.Queryable<CUS_Contacts>().Where(w => w.IdCustomer == custData.Id).Select(s => s.Id).ToList();
                    var newIdList = contactList.Select(s => s.id).ToList();
                    var updateList = oldIdList.Where(w => newIdList.Contains(w)).ToList();
                    var deleteList = oldIdList.Where(w => !newIdList.Contains(w)).ToList();
                    foreach (var item in updateList)
                    {
                        // If the submission repeats an id, only its first entry is applied.
                        ContactsModel model = contactList.First(f => f.id == item);
                        CUS_Contacts data = db.Queryable<CUS_Contacts>().First(f => f.Id == item);
                        // Every kept contact takes the new sales representative, whatever person
                        // it held before.
                        data.SalesPersonId = param.sales;//销售代表
                        data.Name = model.name;//客户联系人姓名
                        data.IdDeptType = model.deptTypeId;//部门类型
                        data.DeptDescribe = model.deptDescribe;//部门描述
                        data.IdPositionType = model.positionType;//职位类型
                        data.PositionDescribe = model.positionDescribe;//职位描述
                        data.Landline = model.landline;//座机号
                        data.MobilePhone = model.phone;//手机号
                        data.Mail = model.mail;//邮箱
                        db.Updateable<CUS_Contacts>(data).ExecuteCommand();
                    }
                    foreach (var item in deleteList)
                    {
                        db.Deleteable<CUS_Contacts>().Where(it => it.Id == item).ExecuteCommand();
                    }
                    // Every submitted contact with id 0 is inserted, so the same new entry sent
                    // twice yields two rows.
                    var newContacData = contactList.Where(w => w.id == 0).ToList();
                    var oldSalesId = custData != null ? custData.SalesRepresentativer : 0;
                    foreach (var res1 in newContacData)
                    {
                        // New contacts take the customer's division after the update, get a fresh
                        // GUID as SN and start active; the creator name is read for each contact
                        // and is null when the person is not found.
                        CUS_Contacts data = new CUS_Contacts()
                        {
                            IdCreater = idperson,//创建人
                            Creater= db.Queryable<OR_Person>().Where(w => w.Id == idperson).Select(s => s.Name).ToList().FirstOrDefault(),//创建人
                            CreateTime = DateTime.Now,//创建日期
                            IdDivision = custData.BusinessDivision,//事业部
                            IdCustomer = custData.Id,//客户
                            SalesPersonId = param.sales,//销售代表
                            Name = res1.name,//客户联系人姓名
                            IdDeptType = res1.deptTypeId,//部门类型
                            DeptDescribe = res1.deptDescribe,//部门描述
                            IdPositionType = res1.positionType,//职位类型
                            PositionDescribe = res1.positionDescribe,//职位描述
                            Landline = res1.landline,//座机号
                            MobilePhone = res1.phone,//手机号
                            Mail = res1.mail,////邮箱
                            Project = null,
                            State = true,//状态
                            SN = Guid.NewGuid().ToString(),//uuid
                            PS = false,
                        };
                        db.Insertable<CUS_Contacts>(data).ExecuteCommand();
                    }

                    // Required-field rows are cleared only after a successful save. Any missing
                    // field would already have returned a failure earlier, so every listed column
                    // was filled; the delete is limited to this customer and person.
                    var customerColIds  =   orderCustomerRequiredData.Select(x => x.CustomerColid).ToList();
                    if (customerColIds.Count>0) {
                        LogHelper.WriteLog(JsonConvert.SerializeObject(customerColIds),"OP");
                        db.Deleteable<Order_Customer_Required>().Where(x => customerColIds.Contains(x.CustomerColid) && x.CustomerId == param.id && x.personid == idperson).ExecuteCommand();
                    }

                    return ResultData.Success("提交成功！");
                }
                else
                {
                    // A save that changes no row still goes through ResultData.Success, with only
                    // the message telling the caller that submission failed, and no contact is
                    // touched.
                    return ResultData.Success("提交失败！");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including JSON or date parsing errors, is logged in full and
                // returned as a failure carrying only its message.
                LogHelper.WriteLog(ex.ToString(), "客户编辑");
                return ResultData.Fail(ex.Message);
            }
        }

        #endregion
    }
}
