/*
 * Runs the customer-sharing API: one operator grants other people access to customers and,
 * optionally, to those customers' contacts, daily visits and product trials. Each share is a
 * Share_DetailInfo row with optional Share_DetailInfo_Model rows. For each granted part,
 * AutoInsertAuth writes a chain of permission rows (setting, member, range, range content), and
 * AutoDeleteAuth later finds them again by form id and share detail id. ShareCustomer first calls
 * CustomerCanBeSare. It then collects record ids for the extra parts through the three
 * GetCustomer* helpers, which apply the operator's own data permissions, so a target only receives
 * ids the sharer could see at that moment. CancelShare and ChangeShareModel undo or adjust these
 * grants, and each operation opens its own SqlSugarContext.
 */
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using HH.Project.Data;
using HH.Project.Dtos.世达;
using HH.Project.Utils.Log;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Ralrolix.Admin.Dtos;
using HH.Project.Dtos;

namespace Ralrolix.Admin.WebApi
{
    /// <summary>
    /// 接口
    /// </summary>
    [Route("api/CustomerShare")]
    [ApiController]
    [HHAuthIdentity]
    public class CustomerShareController : ControllerBase
    {
        /// <summary>
        /// 获取当前操作人的内码
        /// </summary>
        /// <returns>人事内码</returns>
        public decimal GetIdPerson()
        {
            SqlSugarContext sugarContext = new SqlSugarContext();
            using (var db = sugarContext.DbContext)
            {
                // User.Identity.Name is treated as the person number and matched against
                // OR_Person.PsnNum. When no person matches, FirstOrDefault on the decimal list
                // yields 0, and the callers here pass that 0 on without checking it.
                string psnnum = User.Identity.Name;
                List<decimal> listid = db.Ado.SqlQuery<decimal>("SELECT Id FROM  OR_Person WHERE PsnNum = @PsnNum", new { PsnNum = psnnum });
                return listid.FirstOrDefault();
            }
        }
        /// <summary>
        /// 插入权限方法
        /// </summary>
        /// <param name="FormId">表单Id</param>
        /// <param name="name">权限名</param>
        /// <param name="shareid">共享任务Id</param>
        /// <param name="membercode">成员编码</param>
        /// <param name="content">权限详情</param>
        /// <returns></returns>
        public string AutoInsertAuth(int FormId,string name,long shareid, string membercode, Ref_RefRange_Content content)
        {
            try
            {
                var sugarContext = new SqlSugarContext();
                using (var db = sugarContext.DbContext)
                {
                    // Builds a four-level chain, and each later row needs the identity of the row
                    // before it. The setting id goes into the member and the range, and the range
                    // id goes into the content, so the inserts must stay in this order.
                    var sharecustomerauth = new DataPerm_Setting();
                    sharecustomerauth.FormId = FormId;
                    sharecustomerauth.PermDescribe = $"分享动态生成权限";
                    sharecustomerauth.PermName = name;
                    sharecustomerauth.IsShare = true;
                    // ShareID holds the Share_DetailInfo id. AutoDeleteAuth later finds the
                    // setting again by this value together with FormId, so both must match what a
                    // later cancel passes.
                    sharecustomerauth.ShareID = shareid;
                    var dsid = db.Insertable(sharecustomerauth).ExecuteReturnBigIdentity();

                    var appmemberobj = new Ref_DataPerm_Member();
                    appmemberobj.DataPermId = dsid;
                    // Callers pass the target person's PsnNum here, or an empty string when the
                    // target id matched no OR_Person row.
                    appmemberobj.MemberCode = membercode;
                    appmemberobj.MemberIdType = 2;
                    db.Insertable(appmemberobj).ExecuteCommand();

                    var rangeobj = new Ref_DataPerm_Range();
                    rangeobj.DataPermId = dsid;
                    rangeobj.RangeType = 4;
                    var rdrid = db.Insertable(rangeobj).ExecuteReturnBigIdentity();

                    // This sets the range id on the caller's own content object before inserting
                    // it, so the caller's object is changed by the call.
                    content.RefDataPermRangeId = rdrid;
                    db.Insertable(content).ExecuteCommand();
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// 删除业务字段方法 
        /// </summary>
        /// <param name="formid">表单Id</param>
        /// <param name="shareid">共享任务Id</param>
        public void AutoDeleteAuth(int formid, decimal shareid)
        {
            try
            {
                var sugarContext = new SqlSugarContext();
                using (var db = sugarContext.DbContext)
                {
                    // Only the first setting matching this form id and share id is used. With no
                    // match, dsid and rdrid fall back to 0, and the deletes below then run with 0
                    // as their key. For example, AutoDeleteAuth(18, 42) removes the contact
                    // permission that ShareCustomer created with FormId 18 for share detail 42.
                    var dsid = db.Queryable<DataPerm_Setting>().Where(x => x.FormId == formid && x.ShareID == shareid).First()?.Id ?? 0;
                    var rdrid = db.Queryable<Ref_DataPerm_Range>().Where(x => x.DataPermId == dsid).First()?.Id ?? 0;
                    // Rows are deleted from the leaf up. The content rows are keyed by the range
                    // id read above, so rdrid must be captured before the ranges themselves are
                    // deleted.
                    db.Deleteable<Ref_RefRange_Content>().Where(x => x.RefDataPermRangeId == rdrid).ExecuteCommand();
                    db.Deleteable<Ref_DataPerm_Range>().Where(x => x.DataPermId == dsid).ExecuteCommand();
                    db.Deleteable<Ref_DataPerm_Member>().Where(x => x.DataPermId == dsid).ExecuteCommand();
                    db.Deleteable<DataPerm_Setting>().Where(x => x.Id == dsid).ExecuteCommand();
                }
            }
            catch (Exception)
            {
                // Failures are only logged, so a cancel that calls this still reports success to
                // the client.
                LogHelper.WriteLog($@"删除异常!", @"OP");
            }
        }
        /// <summary>
        /// 获取当前客户的联系人
        /// </summary>
        /// <param name="customerid">客户内码</param>
        /// <returns>联系人内码List</returns>
        public List<decimal> GetCustomersContact(decimal customerid)
        {
            try
            {
                var sugarContext = new SqlSugarContext();
                using (var db = sugarContext.DbContext)
                {
                    var personid = GetIdPerson();
                    // GetIsAdmin gives the starting value for the flag. DynamicPermissions
                    // receives it by ref and may change it before the filter below is decided.
                    // Form 18 is the same form id ShareCustomer uses for the contact permission.
                    var ispersonalauth = DataControlMethod.GetIsAdmin(personid);
                    List<IConditionalModel> conModels = DataControlMethod.ConvertDynamicPermissions(DataControlMethod.DynamicPermissions(User.Identity.Name, personid, 18, this, ref ispersonalauth));
                    var selectcontact = db.Queryable<CUS_Contacts>();
                    if (!ispersonalauth)
                    {
                        // Without personal authority, the rule conditions are added to the query.
                        // When there are no conditions at all, x => false is added so the result
                        // is empty instead of unfiltered.
                        selectcontact.WhereIF(conModels.Count == 0, x => false).Where(conModels);
                    }
                    // Returns only contacts of this customer that also pass the operator's filter.
                    // ShareCustomer joins them with commas, so contacts 3 and 7 become the value
                    // "3,7".
                    return selectcontact.Where(s => s.IdCustomer == customerid).Select(s => s.Id).ToList();
                }

            }
            catch (Exception)
            {
                LogHelper.WriteLog($@"异常!", @"OP");
                return new List<decimal>();
            }
        }
        /// <summary>
        /// 获取当前客户的日拜访
        /// </summary>
        /// <param name="customername">客户名称</param>
        /// <returns>日拜访内码List</returns>
        public List<decimal> GetCustomerDayVisit(string customername)
        {
            try
            {
                var sugarContext = new SqlSugarContext();
                using (var db = sugarContext.DbContext)
                {
                    var personid = GetIdPerson();
                    var ispersonalauth = DataControlMethod.GetIsAdmin(personid);
                    // Same permission pattern as the contact lookup, but for form 15, the form id
                    // used for daily visit permissions.
                    List<IConditionalModel> conModels = DataControlMethod.ConvertDynamicPermissions(DataControlMethod.DynamicPermissions(User.Identity.Name, personid, 15, this, ref ispersonalauth));
                    var selectdayvisit = db.Queryable<DV_DayVisitRecord>();
                    if (!ispersonalauth)
                    {
                        selectdayvisit.WhereIF(conModels.Count == 0, x => false).Where(conModels);
                    }
                    // Customers are matched by company name, not id, so every customer with
                    // exactly this name contributes its id.
                    var selectcus = db.Queryable<CUS_Customer>().WhereIF(!(string.IsNullOrWhiteSpace(customername)), x => x.CompanyName == customername);
                    var cusid = new List<decimal>();
                    // A blank name leaves cusid empty, and Contains on an empty list then matches
                    // no visit, so the result is empty.
                    if (!(string.IsNullOrWhiteSpace(customername)))
                    {
                        cusid = selectcus.Select(x => x.Id).ToList();
                    }
                    // Only visits with VisitState 4 are returned. For example, if customer 12 has
                    // visits 100 (state 4) and 101 (state 2), the list is [100].
                    return selectdayvisit.Where(w => w.VisitState == 4 && cusid.Contains(w.VisitCustomerId)).Select(s => s.Id).ToList();
                }
            }
            catch (Exception)
            {
                LogHelper.WriteLog($@"异常!", @"OP");
                return new List<decimal>();
            }
        }
        /// <summary>
        /// 获取当前客户的产品试用
        /// </summary>
        /// <param name="customername">客户名称</param>
        /// <returns>产品试用内码List</returns>
        public List<decimal> GetCustomerChangPing(string customername)
        {
            try
            {
                var sugarContext = new SqlSugarContext();
                using (var db = sugarContext.DbContext)
                {
                    var personid = GetIdPerson();
                    var ispersonalauth = DataControlMethod.GetIsAdmin(personid);
                    // Same permission pattern for form 21, the form id used for product trial
                    // permissions.
                    List<IConditionalModel> conModels = DataControlMethod.ConvertDynamicPermissions(DataControlMethod.DynamicPermissions(User.Identity.Name, personid, 21, this, ref ispersonalauth));
                    var selectchangping = db.Queryable<ABP_ProductTrial>();
                    if (!ispersonalauth)
                    {
                        selectchangping.WhereIF(conModels.Count == 0, x => false).Where(conModels);
                    }
                    // Trials are matched on their Customer text column against the company name,
                    // so a null name matches only trials whose Customer equals null.
                    return selectchangping.Where(w => w.Customer == customername).Select(s => s.Id).ToList();
                }
            }
            catch (Exception)
            {
                LogHelper.WriteLog($@"异常!", @"OP");
                return new List<decimal>();
            }
        }
        /// <summary>
        /// 销售人员下拉列表
        /// </summary>
        /// <param name="value">搜索关键词</param>
        /// <returns>{salespersonname:string,salespersonid:decimal}</returns>
        [HttpGet]
        [Route("SalePersonList")]
        public object SalePersonList(string value)
        {
            try
            {
                SqlSugarContext sugarContext = new SqlSugarContext();
                using (var db = sugarContext.DbContext)
                {
                    // No filter is applied when the keyword is empty or the literal text "null" in
                    // any case. Otherwise the person name must contain the keyword. Only name and
                    // id are returned.
                    var salespersonlist = db.Queryable<OR_Person>().WhereIF(!string.IsNullOrEmpty(value) && value.ToLower() != "null", s => s.Name.Contains(value)).Select(s => new { salespersonname = s.Name, salespersonid = s.Id }).ToList();
                    return ResultData.Success(salespersonlist);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, @"销售人员列表");
                return ResultData.Fail(e.Message);
            }
        }
        /// <summary>
        /// 客户下拉列表
        /// </summary>
        /// <param name="value">搜索关键词</param>
        /// <returns>{customerid:decimal,customername:string}</returns>
        [HttpPost]
        [Route("CustomerSelectList")]
        public object CustomerSelectList(CustomerSelectReq value)
        {
            try
            {
                var sugarContext = new SqlSugarContext();
                using (var db = sugarContext.DbContext)
                {
                    var personid = GetIdPerson();
                    var ispersonalauth = DataControlMethod.GetIsAdmin(personid);
                    // Customer permissions come from GetCustomerPerm, which receives the admin
                    // flag by value, unlike the ref calls in the helpers above.
                    var conModels = DataControlMethod.GetCustomerPerm(User.Identity.Name, personid, this, ispersonalauth);
                    var selectcustomer = db.Queryable<CUS_Customer>();
                    if (!ispersonalauth)
                    {
                        selectcustomer.WhereIF(conModels.Count == 0, x => false).Where(conModels);
                    }
                    // Only active customers with ApprovalStatus 1 and type 87 or 88 are offered.
                    // These are the same two types ShareCustomer maps to permission forms 6 and 7.
                    // The id list and the name keyword narrow the list further only when they are
                    // non-null.
                    var customerlist = selectcustomer.Where(w => w.Status == true && w.ApprovalStatus == 1).Where(w => w.CustomerTypeId == 87 || w.CustomerTypeId == 88).WhereIF(value.CustomerIdList != null, w => value.CustomerIdList.Contains(w.Id)).WhereIF(value.value != null, w => w.CompanyName.Contains(value.value)).Select(s => new { customerid = s.Id, customername = s.CompanyName }).ToList();
                    return ResultData.Success(customerlist);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, @"客户下拉列表 【注意搜索时才调用】");
                return ResultData.Fail(e.Message);
            }

        }
        /// <summary>
        /// 共享内容下拉列表
        /// </summary>
        /// <returns>{共享内容下拉列表}</returns>
        [HttpGet]
        [Route("ShareContentList")]
        public object ShareContentList()
        {
            try
            {
                var sugarContext = new SqlSugarContext();
                using (var db = sugarContext.DbContext)
                {
                    // Returns every share content row unfiltered. ShareCustomer reads the same
                    // table to turn a model id into a table name.
                    var sharecontentlist = db.Queryable<Enum_ShareContent>().ToList();
                    return ResultData.Success(sharecontentlist);

                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, @"分享内容下拉");
                return ResultData.Fail(e.Message);
            }
        }
        /// <summary>
        /// 分享客户
        /// </summary>
        /// <param name="value">分享List</param>
        /// <returns>成功/失败信息</returns>
        [HttpPost]
        [Route("ShareCustomer")]
        public object ShareCustomer(ShareCustomerReq value)
        {
            try
            {
                var sugarContext = new SqlSugarContext();
                using (var db = sugarContext.DbContext)
                {
                    //管理员或销售主管或客户的销售代表才可分享客户
                    var canbeshare = CustomerCanBeSare(new CustomerCanBeSareReq { CustomerIdList = value.ShareCustomerList });
                    // Anything other than a successful ResultData, including a Fail with the names
                    // of customers the operator may not share, is returned to the client
                    // unchanged.
                    if (!(canbeshare is ResultData && ((ResultData)canbeshare).success))
                    {
                        return canbeshare;
                    }
                    // All persons are loaded once so that names and person numbers can be looked
                    // up in memory inside the loops below.
                    var sharepersonlist = db.Queryable<OR_Person>().Select(x => new { Id = x.Id, PsnNum = x.PsnNum, Name = x.Name }).ToList();
                    var sharecustomerlist = db.Queryable<CUS_Customer>().Where(x => value.ShareCustomerList.Contains(x.Id)).Select(x => new { ID = x.Id, TYPE = x.CustomerTypeId, CompanyName = x.CompanyName }).ToList();
                    var sharemodellist = db.Queryable<Enum_ShareContent>().ToList();
                    // The sharer is found by person number in the loaded list. When no person
                    // matches, the fallback is 0.
                    var shareperson = sharepersonlist.Where(x => x.PsnNum == User.Identity.Name).FirstOrDefault()?.Id ?? 0;
                    // Every target is paired with every customer. Sharing customers 5 and 6 with
                    // persons 10 and 11 processes four pairs.
                    foreach (var targetperson in value.SalesPersonList)
                    {
                        foreach (var sharecutomer in value.ShareCustomerList)
                        {
                            var sharedetailinfo = new Share_DetailInfo();
                            sharedetailinfo.CreateTime = DateTime.Now;
                            sharedetailinfo.ShareCustomer = sharecutomer;
                            sharedetailinfo.SharePerson = shareperson;
                            sharedetailinfo.TargetPerson = targetperson;

                            // Storageable splits the row by whether a row with the same customer,
                            // sharer and target already exists. AsInsertable inserts only new
                            // rows. The code treats a returned 0 as "this pair was already
                            // shared".
                            var sharedetailid = db.Storageable(sharedetailinfo).WhereColumns(it => new { it.ShareCustomer, it.SharePerson, it.TargetPerson }).ToStorage().AsInsertable.ExecuteReturnBigIdentity();

                            var sharecustomerinfo = sharecustomerlist.Where(x => x.ID == sharecutomer).FirstOrDefault();
                            var shareoperateperson = sharepersonlist.Where(x => x.Id == shareperson).FirstOrDefault();
                            var targetpersoninfo = sharepersonlist.Where(x => x.Id == targetperson).FirstOrDefault();
                            // For an existing pair, the existing id is read back and the customer
                            // permission is not created again. The selected models below are still
                            // processed for that id.
                            if (sharedetailid == 0)
                            {
                                sharedetailid = db.Queryable<Share_DetailInfo>().Where(x => x.ShareCustomer == sharecutomer && x.SharePerson == shareperson && x.TargetPerson == targetperson).First()?.Id ?? 0;
                            }
                            else
                            {
                                //客户信息权限插入
                                var content = $@"分享人[{shareoperateperson?.Name}]将客户[{sharecustomerinfo?.CompanyName}]分享给了[{targetpersoninfo?.Name}]";
                                Ref_RefRange_Content customerinfo = new Ref_RefRange_Content();
                                customerinfo.ColMatchId = 1;
                                customerinfo.ColOpeId = 6;
                                customerinfo.Connectid = 0;
                                // Type 87 uses column 3 and form 6, type 88 uses column 9 and form
                                // 7, and any other type gets 0 for both. The value is the customer
                                // id as text.
                                customerinfo.FormColId = sharecustomerinfo?.TYPE == 87 ? 3 : sharecustomerinfo?.TYPE == 88 ? 9 : 0;
                                customerinfo.order = 1;
                                customerinfo.Value = sharecutomer.ToString();
                                AutoInsertAuth(sharecustomerinfo?.TYPE == 87 ? 6 : sharecustomerinfo?.TYPE == 88 ? 7 : 0, content, sharedetailid, targetpersoninfo?.PsnNum ?? "", customerinfo);
                            }

                            // A null model list shares only the customer. Otherwise each listed
                            // model id is linked to the share detail.
                            if (value.ShareModelList != null)
                            {
                                foreach (var sharemodel in value.ShareModelList)
                                {
                                    var sharedetailmodel = new Share_DetailInfo_Model();
                                    sharedetailmodel.ShareDetailInfoId = sharedetailid;
                                    sharedetailmodel.ShareModelid = sharemodel;
                                    var insertsharemodel = db.Storageable(sharedetailmodel).WhereColumns(it => new { it.ShareDetailInfoId, it.ShareModelid }).ToStorage().AsInsertable.ExecuteReturnBigIdentity();
                                    // A 0 here means this model was already linked to this share
                                    // detail, so its permission is not inserted a second time.
                                    if (insertsharemodel == 0)
                                    {
                                        continue;
                                    }
                                    Ref_RefRange_Content othercontent = new Ref_RefRange_Content();
                                    othercontent.ColMatchId = 1;
                                    othercontent.ColOpeId = 6;
                                    othercontent.Connectid = 0;
                                    othercontent.order = 1;
                                    // An id missing from the share content table makes
                                    // FirstOrDefault return null and this line throw. The outer
                                    // catch then returns Fail, although rows for earlier pairs
                                    // have already been written.
                                    var tablename = sharemodellist.Where(x => x.Id == sharemodel).FirstOrDefault().TableName;

                                    //联系人权限插入
                                    if (tablename.ToLower() == "cus_contacts")
                                    {
                                        // The id list is taken now with the sharer's permissions,
                                        // so records created after this share are not in the
                                        // stored value.
                                        var customerscontact = GetCustomersContact(sharecutomer);
                                        var customerscontactstr = string.Join(",", customerscontact);
                                        var content1 = $@"分享人[{shareoperateperson?.Name}]将客户[{sharecustomerinfo?.CompanyName}]的联系人分享给了[{targetpersoninfo?.Name}]";
                                        othercontent.FormColId = 44;
                                        othercontent.Value = customerscontactstr;
                                        AutoInsertAuth(18, content1, sharedetailid, targetpersoninfo?.PsnNum ?? "", othercontent);

                                    }
                                    //日拜访权限插入
                                    if (tablename.ToLower() == "dv_dayvisitrecord")
                                    {
                                        // Visits and trials are looked up by company name. A
                                        // customer id not found in sharecustomerlist gives a null
                                        // name and so an empty id list.
                                        var customerdayvisit = GetCustomerDayVisit(sharecustomerinfo?.CompanyName);
                                        var customerdayvisitstr = string.Join(",", customerdayvisit);
                                        var content2 = $@"分享人[{shareoperateperson?.Name}]将客户[{sharecustomerinfo?.CompanyName}]的日拜访分享给了[{targetpersoninfo?.Name}]";
                                        othercontent.FormColId = 45;
                                        othercontent.Value = customerdayvisitstr;
                                        AutoInsertAuth(15, content2, sharedetailid, targetpersoninfo?.PsnNum ?? "", othercontent);
                                    }
                                    //产品试用权限插入
                                    if (tablename.ToLower() == "abp_producttrial")
                                    {
                                        var customerchangping = GetCustomerChangPing(sharecustomerinfo?.CompanyName);
                                        var customerchangpingstr = string.Join(",", customerchangping);
                                        var content3 = $@"分享人[{shareoperateperson?.Name}]将客户[{sharecustomerinfo?.CompanyName}]的产品试用分享给了[{targetpersoninfo?.Name}]";
                                        othercontent.FormColId = 42;
                                        othercontent.Value = customerchangpingstr;
                                        AutoInsertAuth(21, content3, sharedetailid, targetpersoninfo?.PsnNum ?? "", othercontent);
                                    }
                                }
                            }
                        }
                    }


                    // Success is returned even when individual AutoInsertAuth calls failed,
                    // because that method swallows its own errors.
                    return ResultData.Success("分享成功!");

                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, @"分享客户");
                return ResultData.Fail(e.Message);
            }

        }
        /// <summary>
        /// 取消分享
        /// </summary>
        /// <param name="value">分享Id List</param>
        /// <returns>成功/失败信息</returns>
        [HttpPost]
        [Route("CancelShare")]
        public object CancelShare(CancelShareReq value)
        {

            try
            {
                var sugarContext = new SqlSugarContext();
                using (var db = sugarContext.DbContext)
                {
                    // Both cancel modes below can run in one request. Each one deletes the share
                    // rows first and then removes the matching permission chains.
                    var shareperson = GetIdPerson();
                    if (value.CustomerIdList != null)
                    {
                        // The left join supplies each detail's customer type. The type decides
                        // whether the customer permission was created under form 6 or 7.
                        var sdlist = db.Queryable<Share_DetailInfo, CUS_Customer>((sd, cc) => new JoinQueryInfos(JoinType.Left, sd.ShareCustomer == cc.Id)).Where((sd, cc) => sd.SharePerson == shareperson && value.CustomerIdList.Contains(sd.ShareCustomer)).Select((sd, cc) => new { Id = sd.Id, CustomerType = cc.CustomerTypeId }).ToList();
                        // The model rows are read before they are deleted. Their ShareModelid is
                        // needed afterwards to pick the form whose permission chain must go.
                        var model = db.Queryable<Share_DetailInfo_Model>().Where(x => sdlist.Select(x => x.Id).Contains(x.ShareDetailInfoId)).ToList();
                        var delmodelnum = db.Deleteable<Share_DetailInfo_Model>().Where(x => sdlist.Select(x => x.Id).Contains(x.ShareDetailInfoId)).ExecuteCommand();
                        // Only shares made by the current operator are deleted. Other people's
                        // shares of the same customers stay.
                        var deletenum = db.Deleteable<Share_DetailInfo>().Where(x => x.SharePerson == shareperson && value.CustomerIdList.Contains(x.ShareCustomer)).ExecuteCommand();
                        if (deletenum > 0)
                        {
                            foreach (var sharedetail in sdlist)
                            {
                                // The share detail id is passed as the share id, matching the
                                // ShareID that ShareCustomer stored through AutoInsertAuth.
                                AutoDeleteAuth(sharedetail.CustomerType == 87 ? 6 : sharedetail.CustomerType == 88 ? 7 : 0, sharedetail.Id);
                            }
                        }
                        if (delmodelnum > 0)
                        {
                            foreach (var sharemodel in model)
                            {
                                // Here model ids 1, 2 and 3 are mapped to forms 18, 15 and 21.
                                // ShareCustomer picks the form by table name instead, so this
                                // relies on those share content ids belonging to the contact,
                                // daily visit and product trial tables.
                                if (sharemodel.ShareModelid == 1)
                                {
                                    AutoDeleteAuth(18, sharemodel.ShareDetailInfoId);
                                }
                                if (sharemodel.ShareModelid == 2)
                                {
                                    AutoDeleteAuth(15, sharemodel.ShareDetailInfoId);
                                }
                                if (sharemodel.ShareModelid == 3)
                                {
                                    AutoDeleteAuth(21, sharemodel.ShareDetailInfoId);
                                }
                            }
                        }

                    }
                    if (value.ShareDetailId != null)
                    {
                        // The request is refused only when the detail exists and belongs to
                        // someone else. An unknown id passes, deletes nothing and still reports
                        // success. If a customer list was also sent, its shares were already
                        // removed before this Fail.
                        if (db.Queryable<Share_DetailInfo>().Where(x => x.Id == value.ShareDetailId && x.SharePerson != shareperson).Count() > 0)
                        {
                            return ResultData.Fail("分享人非当前操作人无法取消分享");
                        }
                        // Same steps as the customer-list branch, restricted to one share detail
                        // id.
                        var sdlist = db.Queryable<Share_DetailInfo, CUS_Customer>((sd, cc) => new JoinQueryInfos(JoinType.Left, sd.ShareCustomer == cc.Id)).Where((sd, cc) => sd.Id == value.ShareDetailId).Select((sd, cc) => new { Id = sd.Id, CustomerType = cc.CustomerTypeId }).ToList();
                        var model = db.Queryable<Share_DetailInfo_Model>().Where(x => x.ShareDetailInfoId == value.ShareDetailId).ToList();
                        var delmodelnum = db.Deleteable<Share_DetailInfo_Model>().Where(x => x.ShareDetailInfoId == value.ShareDetailId).ExecuteCommand();
                        var deletenum = db.Deleteable<Share_DetailInfo>().Where(x => x.Id == value.ShareDetailId).ExecuteCommand();
                        if (deletenum > 0)
                        {
                            foreach (var sharedetail in sdlist)
                            {
                                AutoDeleteAuth(sharedetail.CustomerType == 87 ? 6 : sharedetail.CustomerType == 88 ? 7 : 0, sharedetail.Id);
                            }
                        }
                        if (delmodelnum > 0)
                        {
                            foreach (var sharemodel in model)
                            {
                                if (sharemodel.ShareModelid == 1)
                                {
                                    AutoDeleteAuth(18, sharemodel.ShareDetailInfoId);
                                }
                                if (sharemodel.ShareModelid == 2)
                                {
                                    AutoDeleteAuth(15, sharemodel.ShareDetailInfoId);
                                }
                                if (sharemodel.ShareModelid == 3)
                                {
                                    AutoDeleteAuth(21, sharemodel.ShareDetailInfoId);
                                }
                            }
                        }
                    }
                    // Reached after either or both branches, or when neither list nor id was sent.
                    return ResultData.Success("取消分享成功!");
                }


            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, @"取消分享");
                return ResultData.Fail(e.Message);
            }

        }
        /// <summary>
        /// 改变共享模块
        /// </summary>
        /// <param name="value">共享模块ListId</param>
        /// <returns>成功/失败信息</returns>
        [HttpPost]
        [Route("ChangeShareModel")]
        public object ChangeShareModel(ChangeShareModelReq value)
        {
            try
            {
                var sugarContext = new SqlSugarContext();
                using (var db = sugarContext.DbContext)
                {
                    var sharemodellist = db.Queryable<Enum_ShareContent>().ToList();
                    // First returns null for an unknown id. The code then fails with a
                    // NullReferenceException no later than the sharer check, and the catch below
                    // returns it as Fail.
                    var sharedetail = db.Queryable<Share_DetailInfo>().Where(x => x.Id == value.ShareDetailId).First();
                    var sharepersonlist = db.Queryable<OR_Person>().Select(x => new { Id = x.Id, PsnNum = x.PsnNum, Name = x.Name }).ToList();
                    var sharecustomerlist = db.Queryable<CUS_Customer>().Where(x => x.Id == sharedetail.ShareCustomer).Select(x => new { ID = x.Id, TYPE = x.CustomerTypeId, CompanyName = x.CompanyName }).ToList();
                    var shareperson = GetIdPerson();
                    // Only the person who made the share may change its models.
                    if (sharedetail.SharePerson != shareperson)
                    {
                        return ResultData.Fail("分享人非当前操作人无法改变共享模块");
                    }
                    var modelon = db.Queryable<Share_DetailInfo_Model>().Where(x => x.ShareDetailInfoId == value.ShareDetailId).Select(x => x.ShareModelid).ToList();
                    // The change is computed as two set differences. With current models [1,2] and
                    // requested [2,3], model 1 is removed and model 3 is added, while 2 is left
                    // alone. A null request list makes Except throw, which ends in Fail.
                    var modelnew = value.ShareModelIdList;
                    //原来的中但不在现在的
                    var allnotconcurrentlyon = modelon.Except(modelnew).ToList();
                    if (allnotconcurrentlyon.Count() > 0)
                    {
                        // The removed rows are read before deleting them, so their model ids are
                        // still available to choose the permission form.
                        var anydelete = db.Queryable<Share_DetailInfo_Model>().Where(x => x.ShareDetailInfoId == value.ShareDetailId && allnotconcurrentlyon.Contains(x.ShareModelid)).ToList();
                        var delmodelnum = db.Deleteable<Share_DetailInfo_Model>().Where(x => x.ShareDetailInfoId == value.ShareDetailId && allnotconcurrentlyon.Contains(x.ShareModelid)).ExecuteCommand();
                        if (delmodelnum > 0)
                        {
                            foreach (var sharemodel in anydelete)
                            {
                                if (sharemodel.ShareModelid == 1)
                                {
                                    AutoDeleteAuth(18, sharemodel.ShareDetailInfoId);
                                }
                                if (sharemodel.ShareModelid == 2)
                                {
                                    AutoDeleteAuth(15, sharemodel.ShareDetailInfoId);
                                }
                                if (sharemodel.ShareModelid == 3)
                                {
                                    AutoDeleteAuth(21, sharemodel.ShareDetailInfoId);
                                }
                            }
                        }


                    }
                    //现在的中但不在原来的
                    var allnotconcurrentlyon1 = modelnew.Except(modelon).ToList();
                    // The added models are inserted with plain Insertable, without the existence
                    // check ShareCustomer uses. Permissions are then created exactly as when
                    // sharing, using the stored target person.
                    if (allnotconcurrentlyon1.Count() > 0)
                    {
                        var sharecustomerinfo = sharecustomerlist.Where(x => x.ID == sharedetail.ShareCustomer).FirstOrDefault();
                        var shareoperateperson = sharepersonlist.Where(x => x.Id == shareperson).FirstOrDefault();
                        var targetpersoninfo = sharepersonlist.Where(x => x.Id == sharedetail.TargetPerson).FirstOrDefault();
                        foreach (var item in allnotconcurrentlyon1)
                        {
                            var sharedetailmodel = new Share_DetailInfo_Model();
                            sharedetailmodel.ShareDetailInfoId = value.ShareDetailId;
                            sharedetailmodel.ShareModelid = item;
                            var insertsharemodel = db.Insertable(sharedetailmodel).ExecuteReturnBigIdentity();
                            if (insertsharemodel == 0)
                            {
                                continue;
                            }
                            Ref_RefRange_Content othercontent = new Ref_RefRange_Content();
                            othercontent.ColMatchId = 1;
                            othercontent.ColOpeId = 6;
                            othercontent.Connectid = 0;
                            othercontent.order = 1;
                            var tablename = sharemodellist.Where(x => x.Id == item).FirstOrDefault().TableName;
                            //联系人权限插入
                            if (tablename.ToLower() == "cus_contacts")
                            {
                                var customerscontact = GetCustomersContact(sharedetail.ShareCustomer);
                                var customerscontactstr = string.Join(",", customerscontact);
                                var content1 = $@"分享人[{shareoperateperson?.Name}]将客户[{sharecustomerinfo?.CompanyName}]的联系人分享给了[{targetpersoninfo?.Name}]";
                                othercontent.FormColId = 44;
                                othercontent.Value = customerscontactstr;
                                AutoInsertAuth(18, content1, value.ShareDetailId, targetpersoninfo?.PsnNum ?? "", othercontent);
                            }
                            //日拜访权限插入
                            if (tablename.ToLower() == "dv_dayvisitrecord")
                            {
                                var customerdayvisit = GetCustomerDayVisit(sharecustomerinfo?.CompanyName);
                                var customerdayvisitstr = string.Join(",", customerdayvisit);
                                var content2 = $@"分享人[{shareoperateperson?.Name}]将客户[{sharecustomerinfo?.CompanyName}]的日拜访分享给了[{targetpersoninfo?.Name}]";
                                othercontent.FormColId = 45;
                                othercontent.Value = customerdayvisitstr;
                                AutoInsertAuth(15, content2, value.ShareDetailId, targetpersoninfo?.PsnNum ?? "", othercontent);

                            }
                            //产品试用权限插入
                            if (tablename.ToLower() == "abp_producttrial")
                            {
                                var customerchangping = GetCustomerChangPing(sharecustomerinfo?.CompanyName);
                                var customerchangpingstr = string.Join(",", customerchangping);
                                var content3 = $@"分享人[{shareoperateperson?.Name}]将客户[{sharecustomerinfo?.CompanyName}]的产品试用分享给了[{targetpersoninfo?.Name}]";
                                othercontent.FormColId = 42;
                                othercontent.Value = customerchangpingstr;
                                AutoInsertAuth(21, content3, value.ShareDetailId, targetpersoninfo?.PsnNum ?? "", othercontent);

                            }
                        }
                    }
                }
                // This return sits outside the using block, after the context has been disposed.
                // No database work follows it.
                return ResultData.Success("变更模块成功!");

            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, @"改变共享模块");
                return ResultData.Fail(e.Message);
            }

        }
        /// <summary>
        /// 分享前判断客户是否可被共享(管理员或销售主管或客户的销售代表可以分享客户)
        /// </summary>
        /// <param name="value">客户搜索条件</param>
        /// <returns></returns>
        [HttpPost]
        [Route("CustomerCanBeSare")]
        public object CustomerCanBeSare(CustomerCanBeSareReq value)
        {
            try
            {
                var sugarContext = new SqlSugarContext();
                using (var db = sugarContext.DbContext)
                {
                    var idPerson = GetIdPerson();
                    bool isAdmin = DataControlMethod.GetIsAdmin(idPerson);
                    // Any SalesManagerSet row naming the operator as SalesAdviser counts as
                    // manager rights, and the customers are then not checked at all.
                    var IsSalManger = db.Queryable<SalesManagerSet>().Where(x => x.SalesAdviser == idPerson).Count();
                    if (isAdmin || IsSalManger>0)
                    {
                       return ResultData.Success(true);
                    }
                    var errormessage = "客户";
                    var flag = true;
                    // A null customer list throws here, and an unknown customer id makes First
                    // return null so the property access throws. Both end as Fail with the
                    // exception text.
                    foreach (var item in value.CustomerIdList)
                    {
                        var customer = db.Queryable<CUS_Customer>().Where(x => x.Id == item).First();
                        // Every customer whose sales representative is not the operator is added
                        // to the message. For customers A (own) and B (not own), the result is
                        // Fail with 客户【B】的销售代表非当前操作人无法分享.
                        if(customer.SalesRepresentativer != idPerson)
                        {
                            errormessage += $@"【{customer.CompanyName}】";
                            flag = false;
                        }
                    }
                    errormessage += "的销售代表非当前操作人无法分享";
                    // Success requires that the representative check passed for every listed
                    // customer. An empty list therefore succeeds.
                    if (flag)
                    {
                        return ResultData.Success(true);
                    }
                    else
                    {
                        return ResultData.Fail(errormessage);
                    }
                }
               
            }
            catch(Exception e)
            {
                LogHelper.WriteLog(e.Message, "分享前判断客户是否可被共享");
                return ResultData.Fail(e.Message);
            }
        }
    }
}
