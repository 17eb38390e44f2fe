/*
 * Creates a terminal customer from a multipart form post, together with its contacts and links to
 * already uploaded attachments, and may start a DingTalk approval for it. The request is checked
 * for a duplicate and for required fields before a transaction is opened on the shared
 * AllCore.sqlContext. The customer row is inserted first, and its new identity is used as the key
 * for the contact rows and as the SourceId of each attachment. An approval is raised only when
 * neither the creator's area roles contain the submitted city nor the sales representative's area
 * roles contain the submitted province. The transaction is then committed or rolled back depending
 * on the result of that push.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using HH.Project.Data;
using System;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using System.Collections.Generic;
using Ralrolix.TorsaNex.Dtos.CustomerDto;
using Newtonsoft.Json;
using System.Linq;
using Ralrolix.AppBase.Dtos;
using HH.Project.Utils.Log;
using SqlSugar;
using Ralrolix.TorsaNex.Dtos;
using HH.Dingtalk.Core;
using static HH.Dingtalk.Core.DingTalks;
using Syncfusion.XlsIO;

namespace Ralrolix.TorsaNex.WebApi
{
    public partial class CustomerController : ControllerBase
    {
        /// <summary>
        /// 新增-终端客户
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("AddTerminalCustomer")]
        public object AddTerminalCustomer([FromForm] AddTerminalCustoerParamModel param, List<IFormFile> picFileList)
        {
            try
            {
                // The raw parameters are logged as JSON under the "OP" category before anything is
                // checked, so even rejected requests leave a trace.
                LogHelper.WriteLog("新增 终端 客户：" + JsonConvert.SerializeObject(param), "OP");
                // The same shared SqlSugarScope is used in the catch block to roll back, so the
                // transaction begun further down belongs to this context rather than a local one.
                SqlSugarScope db = AllCore.sqlContext;
                // The whole enum/type dictionary is loaded once and reused in memory for the
                // customer type, company nature, org type, product type, department and position
                // lookups.
                var dicData = db.Queryable<BA_SysEnType>().ToList();
                #region 判断客户是否添加

                int buId = param.pUId;

                // A customer counts as a duplicate only when both the business division and the
                // exact company name match, so the same company may exist under another division.
                var CUS_ExCustomer = db.Queryable<CUS_Customer>().First(
                 w =>

                w.BusinessDivision == buId &&
                 w.CompanyName == param.companyName
                 );




                #endregion

                if (CUS_ExCustomer != null)
                {
                    return ResultData.Fail("当前事业部下该客户已存在，请勿重复添加！");
                }


                // contacts arrives as a JSON array string inside the form; any parse error, or a
                // null list reaching the loop below, ends up in the catch block.
                var linkmans = JsonConvert.DeserializeObject<List<ContactsModel>>(param.contacts);

                #region 参数校验
                #region 公司信息
                if (string.IsNullOrWhiteSpace(param.companyName))
                {
                    return ResultData.Fail("客户名称未填写！");
                }

                // An area of 0 is treated as "not selected".
                if (param.area == 0)
                {
                    return ResultData.Fail("地区/组织未选择！");
                }
                #endregion

                #region 联系人信息
                // Validation stops at the first incomplete contact, and nothing has been written
                // yet because the transaction starts only after this loop.
                foreach (ContactsModel item in linkmans)
                {
                    if (string.IsNullOrWhiteSpace(item.name))
                    {
                        return ResultData.Fail("客户联系人姓名未填写！");
                    }

                    // Department and position type ids use 0 as the "not chosen" value.
                    if (item.deptTypeId == new decimal(0))
                    {
                        return ResultData.Fail("客户联系人部门类别未选择！");
                    }

                    if (item.positionType == new decimal(0))
                    {
                        return ResultData.Fail("客户联系人职位类别未选择！");
                    }

                    if (string.IsNullOrWhiteSpace(item.phone))
                    {
                        return ResultData.Fail("请填写客户联系人手机号");
                    }
                }
                #endregion
                #endregion
                // Everything from here to CommitTran or RollbackTran (customer, contacts,
                // attachment links, approval status) is one unit of work.
                db.BeginTran();
                #region 客户信息提交
                var areas = db.Queryable<BA_SysArea>().ToList();
                #region 客户分类
                // The dictionary must contain a row named 终端 whose Describe is 客户类型; otherwise
                // FirstOrDefault returns null, reading Id throws and the request falls into the
                // catch block.
                var typeTerminalOrg = dicData.FirstOrDefault(w => w.Name == "终端" && w.Describe == "客户类型").Id;
                #endregion

                #region 客户添加
                #region 客户编码生成
                // The creator is the current user, and the matching OR_Person row must exist
                // because pers.Name is read without a null check.
                var idPerson = GetIdPerson();
                var pers = db.Queryable<OR_Person>().First(f => f.Id == idPerson);
                // The code is "U", the eight-digit current date and a number from Random.Next(100,
                // 999), which is 100 to 998, so a code is always 12 characters long and there are
                // 899 possible codes per day.
                var custNumber = "U" + DateTime.Now.ToString("yyyyMMdd") + new Random().Next(100, 999);

                // New random suffixes are drawn until no existing customer has the same CusCode.
                while (db.Queryable<CUS_Customer>().First(f=>f.CusCode==custNumber)!=null)
                {
                    custNumber = "U" + DateTime.Now.ToString("yyyyMMdd") + new Random().Next(100, 999);

                }
                #endregion
                // Province and City are stored as area ids found by matching names, so an unknown
                // name leaves them null. Address and coordinates sent as the literal text "null"
                // become empty strings. GoodsAmount falls back to 0 when blank. CustomerType is
                // true only when custTypeId is 1, and ApprovalStatus starts at 1.
                var cus = new CUS_Customer()
                {
                    IdCreater = idPerson,
                    Creater = pers.Name,
                    CreateTime = DateTime.Now,
                    Ps = false,
                    CusCode = custNumber,
                    SalesRepresentativer = param.sales,
                    BusinessDivision = param.pUId,
                    AreaId = param.area,
                    CompanyName = param.companyName,
                    Province =areas.FirstOrDefault(w=>w.Name ==param.province)?.Id,
                    City =  areas.FirstOrDefault(w => w.Name == param.city)?.Id,
                    Address=param.address=="null"?"":param.address,
                    Longtiude =param.Longtiude=="null"?"":param.Longtiude,
                    Latitude=param.Latitude=="null"?"":param.Latitude,
                    Tel = param.companyPhone,
                    PostCode = param.zipCode,
                    Nature = param.companyTypeId,
                    CustomerTypeId = typeTerminalOrg,
                    Scale = param.scale,
                    Industry = param.industryId,
                    AnnualPurchasingVolum = param.yearProcurement,
                    TeminalCompetingGoods = param.cP_TerminalId,
                    GoodsTypeId = param.goodsTypeId,
                    GoodsAmount=string.IsNullOrWhiteSpace(param.goodsAmount)?0:Convert.ToDecimal(param.goodsAmount),
                    TeminalLevel = param.terminalLevelId==null?"":param.terminalLevelId.ToString(),
                    ProductDemand = param.productDemandId,
                    Brand = param.operatingBrandName,
                    InfomationSource = param.sourceInfoId==null? "":param.sourceInfoId.ToString(),
                    Type = param.typeId,
                    Memo = param.memo,
                    Status = true,
                    CustomerType = param.custTypeId == 1 ? true : false,
                    ApprovalStatus = 1,
                    CustomerSize=param.CustomerSize,
                    BiddingMonth=param.BiddingMonth,
                    BiddingForm=param.BiddingForm,
                    PlatForm=param.PlatForm,
                    Supplier=param.Supplier,
                };

                // ExecuteReturnIdentity returns the database-generated id. It becomes the foreign
                // key for the contacts and the SourceId of the attachments.
                var idCustomer = db.Insertable(cus).ExecuteReturnIdentity();
                #endregion
                #region 客户联系人添加
                // Only a positive identity leads to writing contacts, attachments and the
                // approval.
                if (idCustomer > 0)
                {
                    foreach (var item in linkmans)
                    {
                        var cont = new CUS_Contacts()
                        {
                            PS = false,
                            IdCreater = idPerson,
                            Creater = pers.Name,
                            CreateTime = DateTime.Now,
                            SN = Guid.NewGuid().ToString(),
                            IdDivision = param.pUId,
                            IdCustomer = (decimal)idCustomer,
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
                        // Each contact gets a fresh GUID in SN and copies the division and sales
                        // representative from the customer form.
                        var res = db.Insertable(cont).ExecuteCommand();
                    }
                    #region 将终端客户附件存入数据库
                    // The numbered "OP" log entries here and below ("77", "100", "180", "190_a"
                    // and so on) only mark how far the request got.
                    LogHelper.WriteLog("77","OP");
                    // idAttaList is a comma-separated list of attachment ids, for example "12,15".
                    // Each listed BA_Attachment row gets the new customer id as its SourceId.
                    if(param.idAttaList!=""&&param.idAttaList!=null)
                    {
                        string[] idAttaID= param.idAttaList.Split(',');
                        for (int i=0;i<idAttaID.Length;i++)
                        {
                            string idatta = idAttaID[i];
                            // A piece that is not a number, such as the empty piece from a
                            // trailing comma, makes Convert.ToDecimal throw. An id with no
                            // matching row makes the next line throw. Both cases go to the catch
                            // block, which rolls back.
                            var attachment = db.Queryable<BA_Attachment>().First(f => f.Id == Convert.ToDecimal(idatta));
                            attachment.SourceId = idCustomer.ToString();
                            db.Updateable(attachment).ExecuteCommand();
                        }
                    }
                    #endregion
                    #region 发起提交钉钉审核流程
                    // Role ids from GetAreaIdList are turned into role names, and these names are
                    // compared with the plain province and city names sent by the client.
                    var roleIdList = DataControlMethod.GetAreaIdList(idPerson);
                    List<string> persAreaList = db.Queryable<AC_SysRoles>().Where(w => roleIdList.Contains(w.Id))
                   .Select(s => s.Name).ToList();

                    var rolesalesIdList = DataControlMethod.GetAreaIdList(param.sales);
                    List<string> persSalesAreaList = db.Queryable<AC_SysRoles>().Where(w => rolesalesIdList.Contains(w.Id))
                   .Select(s => s.Name).ToList();

                    LogHelper.WriteLog("当前人员全部地区角色:" + JsonConvert.SerializeObject(persAreaList), "OP");
                    LogHelper.WriteLog("当前人员全部地区角色:" + param.city, "OP");
                    // Approval is needed only when both checks fail. For example, if the creator
                    // holds a role named after the submitted city, the customer is accepted
                    // directly with status 1.
                    if (!persAreaList.Contains(param.city) && !persSalesAreaList.Contains(param.province))
                    {


                        // The id list is wrapped in an anonymous object, and the list inside it is
                        // filled from the comma-separated goodsTypeId.
                        var data = new
                        {
                            idProTypeList = new List<decimal>(),
                        };
                        // Each display name falls back to "" when its record is missing, so the
                        // approval form never receives null for these fields.
                        var pU = db.Queryable<AC_SysRoles>().First(f => f.Id == param.pUId)?.Name ?? "";
                        var coType = dicData.FirstOrDefault(f => f.Id == param.companyTypeId)?.Name ?? "";
                        var orgName = dicData.FirstOrDefault(f => f.Id == param.orgType)?.Name ?? "";
                        var persName = db.Queryable<OR_Person>().First(f => f.Id == param.sales)?.Name ?? "";

                        if (!string.IsNullOrWhiteSpace(param.goodsTypeId))
                        {
                            string[] proList = param.goodsTypeId.Split(',');

                            LogHelper.WriteLog("100", "OP");
                            foreach (string thisItem in proList)
                            {
                                data.idProTypeList.Add(Convert.ToDecimal(thisItem));
                            }
                        }
                        List<string> proTypeNameList = dicData.Where(w => data.idProTypeList.Contains(w.Id)).Select(s => s.Name).ToList();
                        var proTypeStrs = proTypeNameList != null && proTypeNameList.Count > 0 ? string.Join("、", proTypeNameList) : "";

                        var industryName = db.Queryable<SFA_Industry>().First(f => f.Id == param.industryId)?.IndustryName ?? "";
                        // These lookups search by the name the client sent and return that same
                        // name, so the result is either that name, when a row with the given
                        // Describe has it, or "".
                        var category = dicData.FirstOrDefault(f => f.Describe == "客户分类" && f.Name == param.typeName)?.Name ?? "";
                        var levelName = dicData.FirstOrDefault(f => f.Describe == "终端客户级别" && f.Name == param.terminalLevelName)?.Name ?? "";
                        var infoName = dicData.FirstOrDefault(f => f.Describe == "客户信息来源" && f.Name == param.sourceInfoName)?.Name ?? "";


                        var data2 = new
                        {
                            idList = new List<decimal>(),
                        };
                        #region 判断竞品
                        if (!string.IsNullOrWhiteSpace(param.cP_TerminalId))
                        {
                            string[] proList = param.cP_TerminalId.Split(',');
                            foreach (string thisItem in proList)
                            {
                                data2.idList.Add(Convert.ToDecimal(thisItem));
                            }
                        }
                        // Competitor ids from cP_TerminalId are resolved to BrandName in
                        // SFA_CompetingGoods, not in the type dictionary.
                        List<string> competingTerminalList = db.Queryable<SFA_CompetingGoods>().Where(w => data2.idList.Contains(w.Id)).Select(s => s.BrandName).ToList();
                        var competingTerminalStrs = competingTerminalList != null && competingTerminalList.Count > 0 ? string.Join("、", competingTerminalList) : "";
                        #endregion

                        var dataPro = new
                        {
                            idProList = new List<decimal>(),
                        };
                        #region 产品需求
                        if (!string.IsNullOrWhiteSpace(param.productDemandId))
                        {
                            string[] proList = param.productDemandId.Split(',');
                            foreach (string thisItem in proList)
                            {
                                dataPro.idProList.Add(Convert.ToDecimal(thisItem));
                            }
                        }
                        LogHelper.WriteLog("180", "OP");
                        // Product demand ids are resolved by a fresh database query on
                        // BA_SysEnType rather than through the cached dicData list.
                        List<string> productDemandList = db.Queryable<BA_SysEnType>().Where(w => dataPro.idProList.Contains(w.Id)).Select(s => s.Name).ToList();
                        var productDemandStrs = productDemandList != null && productDemandList.Count > 0 ? string.Join("、", productDemandList) : "";
                        LogHelper.WriteLog("190", "OP");
                        #endregion

                        // The keys are the field labels of the approval form. Values are flattened
                        // to strings, with nulls turned into "". The customer type shows 新 for
                        // custTypeId 1 and 老 for any other value.
                        Dictionary<string, string> formValue = new Dictionary<string, string>() {
                        {"公司名称",param.companyName??"" },
                        {"事业部",pU },
                        {"公司电话",param.companyPhone??"" },
                        {"公司性质",coType },
                        {"地区/组织",orgName },
                        {"邮编",param.zipCode??"" },
                        {"销售代表",persName },
                        {"省份",param.province??"" },
                        {"城市",param.city??"" },
                        {"地址",param.address??"" },
                        {"规模",(param.scale==null?"":param.scale.ToString())??"" },
                        {"年采购量",(param.yearProcurement==null?"":param.yearProcurement.ToString())??"" },
                        {"竞品",competingTerminalStrs },
                        {"产品类型",proTypeStrs },
                        {"产品金额",(param.goodsAmount==null?"":param.goodsAmount+"")??"" },
                        {"行业",industryName },
                        {"产品需求",productDemandStrs },
                        {"经营品牌",param.operatingBrandName??"" },
                        {"分类",category },
                        {"级别",levelName },
                        {"客户类型",param.custTypeId==1?"新":"老" },
                        {"信息来源",infoName },
                        {"备注",param.memo??"" },
                    };
                        LogHelper.WriteLog("190_a", "OP");

                        // The detail table is keyed 联系人 and holds one row dictionary per contact,
                        // in the same order as the deserialized list.
                        Dictionary<string, List<Dictionary<string, string>>> table = new Dictionary<string, List<Dictionary<string, string>>>();
                        LogHelper.WriteLog("190_b", "OP");
                        List<Dictionary<string, string>> tableList = new List<Dictionary<string, string>>();
                        LogHelper.WriteLog("190_c", "OP");
                        foreach (var item in linkmans)
                        {
                            LogHelper.WriteLog("190_d", "OP");

                            // Department and position ids are shown by their dictionary names, or
                            // "" when not found.
                            var dept = dicData.FirstOrDefault(f => f.Id == item.deptTypeId)?.Name ?? "";
                            var position = dicData.FirstOrDefault(f => f.Id == item.positionType)?.Name ?? "";
                            LogHelper.WriteLog("190_e", "OP");
                            tableList.Add(new Dictionary<string, string>()
                        {
                            { "姓名",item.name},
                            { "部门类型",dept},
                            { "部门描述",item.deptDescribe},
                            { "职位类别",position},
                            { "职位描述",item.positionDescribe},
                            { "座机号码",item.landline},
                            { "手机号码",item.phone},
                            { "邮箱",item.mail},
                        });
                            LogHelper.WriteLog("190_f", "OP");
                        }
                        table.Add("联系人", tableList);
                        LogHelper.WriteLog("200", "OP");

                        // An empty CC list is passed, so the push names no extra people.
                        List<AuditItem> CCList = new List<AuditItem>();//涉及人员

                        #region 创建审批实例
                        // The creator is queried again here. PsnNum and CodeDepartment, converted
                        // to an int, identify the initiator of the approval, and a non-numeric
                        // department code throws into the catch block.
                        var persSales = db.Queryable<OR_Person>().First(f => f.Id == idPerson);
                        // The returned tuple is read as a status code in Item1, the process
                        // instance id in Item2 and error text in Item3.
                        var resultText = DingTalks.sataPushApproval(CCList, AllCore.createCustProcCode, formValue, persSales.PsnNum, Convert.ToInt32(persSales.CodeDepartment), table);


                        // A status of 0 is taken as success. The instance id is saved,
                        // ApprovalStatus moves from 1 to 0, and only then is the transaction
                        // committed.
                        if (resultText.Item1 == 0)
                        {
                            var record = db.Queryable<CUS_Customer>().First(f => f.Id == idCustomer);
                            LogHelper.WriteLog(resultText.Item2, "终端客户 发起钉钉审批的实例id");
                            db.Updateable<CUS_Customer>()
                                .SetColumns(it => new CUS_Customer()
                                {
                                    ProcessInstanceId = resultText.Item2,
                                    ApprovalStatus = 0
                                })
                                .Where(it => it.Id == record.Id).ExecuteCommand();
                            db.CommitTran();
                            return ResultData.Success("提交成功！");
                        }
                        else
                        {
                            //提交失败
                            db.RollbackTran();
                            // After the rollback above, the customer, its contacts and the
                            // attachment links are all undone, so a failed push leaves no customer
                            // behind.
                            LogHelper.WriteLog(resultText.Item3, "终端客户 发起钉钉审批失败");
                            return ResultData.Fail("提交失败！");
                        }

                        #endregion
                    }

                    #endregion
                    // This path is reached when an approval is not needed. ApprovalStatus is
                    // stored as 1, then all writes are committed.
                    CUS_Customer cusdata = db.Queryable<CUS_Customer>().First(f => f.Id == idCustomer);
                    cusdata.ApprovalStatus = 1;
                    db.Updateable(cusdata).ExecuteCommand();
                    db.CommitTran();
                    return ResultData.Success("提交成功！");

                }
                #endregion
                #endregion
                // Reached only when the insert returned an identity of 0 or less.
                return ResultData.Success("提交失败！");
            }
            catch (Exception ex)
            {
                // Any exception in the method ends here, including those thrown before BeginTran.
                // The exception message itself is returned as the response body instead of a
                // ResultData.
                AllCore.sqlContext.RollbackTran();
                LogHelper.WriteLog(ex.Message, "新增 终端 客户");
                return ex.Message;
            }
        }
    }
}
