/*
 * Serves HTTP endpoints that decide which customer form columns must be filled at which visit
 * stage, and that check a customer record against those rules. Each link between a stage and a
 * column is a Ref_Task_Column row. SaveCustomerColStageList rewrites these rows by set difference,
 * and GetCustomerColStageList reads them back for each column. The check endpoints take the stages
 * up to a chosen stage by Sn order, then read each linked column's FormColBack as a property name
 * on CUS_Customer through reflection. A value counts as unfilled when it is null, a zero decimal
 * or long, or a blank string. CustomerStageRequiredIsSave also records each miss in
 * Order_Customer_Required for the current person, and MobileEnterIsShowCutomerEdit later prunes
 * those rows and reads one back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrolix.AppBase.Dtos.ResDtos;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using HH.Project.Data;
using HH.Project.Dtos;
using Ralrolix.AppBase.Dtos;
using Ralrolix.AppBase.Filters;
using HH.Project.Dtos.世达;
using SqlSugar;
using Ralrolix.Admin.Dtos;
using System.Reflection;
using HH.Project.Utils.Log;


namespace Ralrolix.Admin.WebApi
{
    /// <summary>
    /// Every route sits under api/TaskStageRequired and carries the HHAuthIdentity filter
    /// attribute. The controller has no fields, so each action opens its own SqlSugarClient and
    /// shares no state with the others.
    /// </summary>
    [Route("api/TaskStageRequired")]
    [ApiController]
    [HHAuthIdentity]
    public class TaskStageRequiredController : ControllerBase
    {
       
        /// <summary>
        /// Finds the OR_Person Id whose PsnNum equals the signed-in identity name, using a
        /// parameterized query. When no row matches, FirstOrDefault gives 0, and callers then use 0
        /// as the person id. This method opens its own client, separate from the one the calling
        /// action holds.
        /// </summary>
        public decimal GetIdPerson()
        {
            SqlSugarContext sgd = new SqlSugarContext();
            using (SqlSugarClient db = sgd.DbContext)
            {
                string user = User.Identity.Name;
                var list_per = db.Ado.SqlQuery<decimal>("SELECT Id FROM  OR_Person WHERE PsnNum = @PsnNum", new { PsnNum = user });
                return list_per.FirstOrDefault();
            }
        }

        /// <summary>
        /// 阶段分类及表单id下拉
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("StageTypeSelectList")]
        public object StageTypeSelectList()
        {
            try
            {
                SqlSugarContext sgd = new SqlSugarContext();
                using (SqlSugarClient db = sgd.DbContext)
                {
                    // Finds the parent enum row whose Describe and Name are both '客户类型'. When
                    // there is no such row the value falls to 0, and the next query then looks for
                    // children whose IdParent is 0.
                    var idParent = db.Queryable<BA_SysEnType>().Where(w => w.Describe == "客户类型" && w.Name == "客户类型").Select(s => s.Id).ToList()?.FirstOrDefault() ?? 0;

                    // Only children named '渠道' or '终端' are returned, each with a fixed form id: 6
                    // for '渠道' and 7 for the other name. The stageTypeId and formid fields match
                    // the inputs of GetVisitStageSelectList and GetCustomerColStageList.
                    var stagelist = db.Queryable<BA_SysEnType>().Where(w => w.Name == "渠道" || w.Name == "终端").Where(w => w.IdParent == idParent).Select(s => new { stageTypeId = s.Id, stageTypename = s.Name, formid = (s.Name == "渠道" ? 6 : 7) }).ToList();
                    return ResultData.Success(stagelist);
                }
            }
            catch (Exception err)
            {
                // The exception is logged with the action's description as its category and
                // returned as a Fail result instead of an HTTP error status. Every other action in
                // this controller does the same.
                LogHelper.WriteLog(err.Message, "阶段分类及表单id下拉");
                return ResultData.Fail(err.Message);
            }
        }

        /// <summary>
        /// 获取拜访阶段下拉列表
        /// </summary>
        /// <param name="stageTypeId"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetVisitStageSelectList")]
        public object GetVisitStageSelectList(decimal stageTypeId)
        {
            try
            {
                SqlSugarContext sgd = new SqlSugarContext();
                using (SqlSugarClient db = sgd.DbContext)
                {
                    // Stages are filtered by IdType, so a stageTypeId from StageTypeSelectList
                    // picks the stages of that customer type. An unknown id returns an empty list,
                    // not an error.
                    var stagelist = db.Queryable<DV_VisitStage>().Where(x => x.IdType == stageTypeId).Select(x => new { stageid = x.Id, stageName = x.Name }).ToList();
                    return ResultData.Success(stagelist);
                }
            }
            catch (Exception err)
            {
                LogHelper.WriteLog(err.Message, "获取拜访阶段下拉列表");
                return ResultData.Fail(err.Message);
            }
        }

        /// <summary>
        /// 获取客户字段列表
        /// </summary>
        /// <param name="formid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetCustomerColStageList")]
        public object GetCustomerColStageList(int formid)
        {
            try
            {
                SqlSugarContext sgd = new SqlSugarContext();
                using (SqlSugarClient db = sgd.DbContext)
                {
                    // These FormColId values are the same keys stored as ColumnId in
                    // Ref_Task_Column and sent back as FormEditColId on save.
                    var collist = db.Queryable<DataPerm_FormEditColInfo>().Where(x => x.FormId == formid).Select(x => new { FormColId = x.Id, FormColDescript = x.FormColDescript }).ToList();
                    // Builds a list typed by a sample anonymous object so the loop can add items
                    // of the same anonymous shape. The sample is removed at once, so a form with
                    // no columns returns an empty array.
                    var returnvalue = (new[] { new { FormColId = 0L, FormColDescript = "", stageIdList = new List<decimal> { } } }).ToList();
                    returnvalue.RemoveAt(0);

                    // Runs one Ref_Task_Column query per column, so a form with N columns costs
                    // N+1 queries. stageIdList is empty for a column that no stage requires.
                    foreach (var item in collist)
                    {
                        returnvalue.Add(new
                        {
                            FormColId = item.FormColId,
                            FormColDescript = item.FormColDescript,
                            stageIdList = db.Queryable<Ref_Task_Column>().Where(x => x.ColumnId == item.FormColId).Select(x => x.StageId).ToList()
                        });
                    }
                    return ResultData.Success(returnvalue);
                }
            }
            catch (Exception err)
            {
                LogHelper.WriteLog(err.Message, "获取客户字段列表");
                return ResultData.Fail(err.Message);
            }
        }

        /// <summary>
        /// 保存客户字段任务必填阶段项列表
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("SaveCustomerColStageList")]
        public object SaveCustomerColStageList(List<SaveCustomerColStageReq> value)
        {
            try
            {
                SqlSugarContext sgd = new SqlSugarContext();
                using (SqlSugarClient db = sgd.DbContext)
                {
                    // For each submitted column, the stored stage ids are compared with the
                    // requested ones. Stages that were dropped are deleted, new ones are inserted,
                    // and unchanged links stay as they are. Example: stored {1,2,3} and requested
                    // {2,4} deletes 1 and 3 and inserts 4. Columns left out of the request keep
                    // their links. Each delete and insert is its own command, so if a later item
                    // throws, changes already made for earlier items remain.
                    foreach (var item in value)
                    {
                        // Reads the stage ids currently linked to this column. This snapshot is
                        // taken before any delete or insert for the column.
                        var changebefore = db.Queryable<Ref_Task_Column>().Where(x => x.ColumnId == item.FormEditColId).Select(x => x.StageId).ToList();
                        var changeafter = item.StageidList;
                        // Except is a distinct set difference, so duplicates collapse: a stage id
                        // repeated in the request is inserted only once. A null StageidList throws
                        // here and the action returns Fail.
                        var 在changebefore中但不在changeafter中的所有项 = changebefore.Except(changeafter).ToList();
                        if (在changebefore中但不在changeafter中的所有项.Count() > 0)
                        {
                            //要删除
                            db.Deleteable<Ref_Task_Column>().Where(x => x.ColumnId == item.FormEditColId && 在changebefore中但不在changeafter中的所有项.Contains(x.StageId)).ExecuteCommand();
                        }
                        // Computed from the same snapshot as the deletions, so the delete just
                        // above does not change which stages count as new.
                        var 在changeafter中但不在changebefore中的所有项 = changeafter.Except(changebefore).ToList();
                        if (在changeafter中但不在changebefore中的所有项.Count() > 0)
                        {
                            // Rows carry only ColumnId and StageId, and all new stages of this
                            // column go in one batch insert.
                            List<Ref_Task_Column> inserttemplist = new List<Ref_Task_Column>();
                            foreach (var itemvalue in 在changeafter中但不在changebefore中的所有项)
                            {
                                Ref_Task_Column modelinsert = new Ref_Task_Column();
                                modelinsert.ColumnId = item.FormEditColId;
                                modelinsert.StageId = itemvalue;
                                inserttemplist.Add(modelinsert);
                            }
                            //要新增
                            db.Insertable<Ref_Task_Column>(inserttemplist).ExecuteCommand();
                        }
                    }
                    return ResultData.Success("保存成功!");
                }
            }
            catch (Exception err)
            {
                LogHelper.WriteLog(err.Message, "保存客户字段任务必填阶段项列表");
                return ResultData.Fail(err.Message);
            }
        }

        /// <summary>
        /// Records one unfilled required field. It appends a line naming the company, the column
        /// description and the stage to errormsg. It then queues an Order_Customer_Required row
        /// keyed by column, customer, person and stage into ocrlist, and sets statues to false. It
        /// writes nothing to the database itself; the caller stores ocrlist after the whole scan.
        /// </summary>
        void ToolCustomerStageRequiredIsSave(List<Order_Customer_Required> ocrlist, long CustomerColid, decimal CustomerId, decimal personid, decimal StageId, ref string errormsg, ref bool statues, string CompanyName, string FormColDescript, string stagename)
        {
  
            Order_Customer_Required modelInsert = new Order_Customer_Required();

            errormsg = errormsg + "客户【" + CompanyName + "】的【" + FormColDescript + "】字段在阶段【" + stagename + "】中是必填项请维护!\r\n";
            modelInsert.CustomerColid = CustomerColid;
            modelInsert.CustomerId = CustomerId;
            modelInsert.personid = personid;
            modelInsert.StageId = StageId;
            ocrlist.Add(modelInsert);
            statues = false;
        }

        /// <summary>
        /// 判断客户阶段必填项是否已填写
        /// </summary>
        /// <param name="customerid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("CustomerStageRequiredIsSave")]
        public object CustomerStageRequiredIsSave(decimal customerid, decimal stageid)
        {
            try
            {
                SqlSugarContext sgd = new SqlSugarContext();
                using (SqlSugarClient db = sgd.DbContext)
                {
                    // personid is 0 when the signed-in user has no OR_Person row, and any misses
                    // are then recorded under 0.
                    decimal personid = GetIdPerson();
                    // The full Ref_Task_Column and DataPerm_FormEditColInfo tables are loaded once
                    // and then filtered in memory inside the stage loop, instead of being queried
                    // for each stage.
                    var reftaskclist = db.Queryable<Ref_Task_Column>().ToList();
                    var datapermformeditcolinfolist = db.Queryable<DataPerm_FormEditColInfo>().ToList();
                    var cus_Customer = db.Queryable<CUS_Customer>().Where(x => x.Id == customerid).First();
                    if (cus_Customer != null)
                    {
                            // These are the stages of the customer's own type; Sn gives their
                            // order.
                            var stageidlist = db.Queryable<DV_VisitStage>().Where(x => x.IdType == cus_Customer.CustomerTypeId).Select(x => new { Name = x.Name, Id = x.Id, Sn = x.Sn }).ToList();

                            // Takes the Sn of the requested stage, or -1 when stageid is not a
                            // stage of this customer type.
                            var order = stageidlist.Where(x => x.Id == stageid)?.FirstOrDefault()?.Sn ?? -1;

                            // Keeps every stage at or before the requested one. Example: with
                            // stages of Sn 1, 2 and 3 and a requested stage of Sn 2, stages 1 and
                            // 2 are checked. An order of -1 keeps only stages whose Sn is -1 or
                            // lower, so normally nothing is checked and the customer passes.
                            var stageidlistend = stageidlist.Where(x => x.Sn <= order).Select(x => new { Name = x.Name, Id = x.Id }).ToList();


                        bool statues = true;
                        string errormsg = "";
                            List<Order_Customer_Required> ocrlist = new List<Order_Customer_Required>();
                            // Uses the runtime type so that FormColBack can name any public
                            // property on the customer object.
                            Type t = cus_Customer.GetType();
                            foreach (var item in stageidlistend)
                            {
                                // Gets the columns required at this stage. A column linked to
                                // several included stages is checked, and reported, once for each
                                // of those stages.
                                var ColIdList = reftaskclist.Where(x => x.StageId == item.Id).Select(x => x.ColumnId).ToList();
                                if (ColIdList.Count > 0)
                                {
                                    // Ref_Task_Column rows whose ColumnId has no matching
                                    // DataPerm_FormEditColInfo row are dropped at this step.
                                    var fieldinfo = datapermformeditcolinfolist.Where(x => ColIdList.Contains(x.Id)).Select(x => new { x.Id, x.FormColBack, x.FormColDescript }).ToList();
                                    foreach (var item1 in fieldinfo)
                                    {
                                        // FormColBack must match a property name exactly, because
                                        // GetProperty is case-sensitive by default. A name that
                                        // matches no property gives null, GetValue on it throws,
                                        // and the whole check ends as a Fail result.
                                        PropertyInfo Property = t.GetProperty(item1.FormColBack);
                                        var valueinfo = Property.GetValue(cus_Customer);

                                        if (valueinfo == null)
                                        {
                                            // A null value counts as unfilled whatever the
                                            // property type is.
                                            ToolCustomerStageRequiredIsSave(ocrlist, item1.Id, customerid, personid, item.Id, ref errormsg, ref statues, cus_Customer.CompanyName, item1.FormColDescript, item.Name);
                                        }
                                        else
                                        {
                                            // FullName is compared for both the plain and the
                                            // nullable type. A boxed nullable that has a value is
                                            // a plain decimal, so Convert.ToDecimal handles both.
                                            // A non-null value of any type other than decimal,
                                            // long or string counts as filled.
                                            if (Property.PropertyType.FullName == typeof(decimal).FullName || Property.PropertyType.FullName == typeof(decimal?).FullName)
                                            {
                                                if (Convert.ToDecimal(valueinfo) == 0)
                                                {
                                                    ToolCustomerStageRequiredIsSave(ocrlist, item1.Id, customerid, personid, item.Id, ref errormsg, ref statues, cus_Customer.CompanyName, item1.FormColDescript, item.Name);
                                                }
                                            }
                                            // long properties follow the same rule as decimal: 0
                                            // counts as unfilled.
                                            if (Property.PropertyType.FullName == typeof(long).FullName || Property.PropertyType.FullName == typeof(long?).FullName)
                                            {
                                                if (Convert.ToInt64(valueinfo) == 0)
                                                {
                                                    ToolCustomerStageRequiredIsSave(ocrlist, item1.Id, customerid, personid, item.Id, ref errormsg, ref statues, cus_Customer.CompanyName, item1.FormColDescript, item.Name);

                                                }
                                            }
                                            if (Property.PropertyType.FullName == typeof(string).FullName)
                                            {
                                                // Whitespace-only strings count as empty because of
                                                // Trim.
                                                if (Convert.ToString(valueinfo).Trim() == "")
                                                {
                                                    ToolCustomerStageRequiredIsSave(ocrlist, item1.Id, customerid, personid, item.Id, ref errormsg, ref statues, cus_Customer.CompanyName, item1.FormColDescript, item.Name);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Storageable matches existing rows on the four key columns, and
                            // AsInsertable inserts only the rows not already stored. Running the
                            // check again for the same customer, person and stages therefore adds
                            // no duplicate records.
                            if (ocrlist.Count > 0)
                            {
                                var storage = db.Storageable(ocrlist).WhereColumns(it => new { it.CustomerColid, it.CustomerId, it.personid, it.StageId }).ToStorage();
                                storage.AsInsertable.ExecuteCommand();
                            }

                            // A record with no gaps returns plain true. Otherwise the payload
                            // still says success = true and carries the collected message and a
                            // customer kind label: type id 87 gives '渠道', 88 gives '终端', and any
                            // other gives '未识别'.
                            if (statues)
                            {
                                return ResultData.Success(true);
                            }
                            else
                            {
                                return ResultData.Success(new { success = true, errmsg = errormsg, customerid = customerid, Clientype = cus_Customer.CustomerTypeId == 87M ? "渠道" : (cus_Customer.CustomerTypeId == 88M ? "终端" : "未识别") });
                            }
                    }
                    else
                    {
                        // An unknown customer id is treated as passing and returns true.
                        return ResultData.Success(true);
                    }
                }
            }
            catch (Exception err)
            {
                LogHelper.WriteLog(err.Message, "判断客户阶段必填项是否已填写");
                return ResultData.Fail(err.Message);
            }
        }


        /// <summary>
        /// 移动端登录时判断是否显示客户编辑页
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("MobileEnterIsShowCutomerEdit")]
        public object MobileEnterIsShowCutomerEdit()
        {
            try
            {
                SqlSugarContext sgd = new SqlSugarContext();
                using (SqlSugarClient db = sgd.DbContext)
                {
                    // Sets the command timeout on this client before it loads whole tables below.
                    db.Ado.CommandTimeOut = 3000;
                    decimal personid = GetIdPerson();
                    var taskstagecollist = db.Queryable<Ref_Task_Column>().ToList();
                    // These are the misses that CustomerStageRequiredIsSave recorded for the
                    // current person.
                    var dataList = db.Queryable<Order_Customer_Required>().Where(x => x.personid == personid).ToList();
                    if (dataList.Count() > 0)
                    {
                        var deldata = new List<long>();
                        // A recorded miss is stale when its stage-and-column link no longer exists
                        // in Ref_Task_Column, for example after SaveCustomerColStageList removed
                        // that stage from the column. Stale rows are deleted. Rows whose field has
                        // since been filled are not removed here.
                        foreach (var itemvalue in dataList)
                        {
                            // The match needs both StageId and ColumnId, so a column still
                            // required at a different stage does not keep this row.
                            var count = taskstagecollist.Where(x => x.StageId == itemvalue.StageId && x.ColumnId == itemvalue.CustomerColid).Count();
                            if (!(count > 0))
                            {
                                deldata.Add(itemvalue.Id);
                            }
                        }
                        // The delete runs before the re-query so that a stale row cannot be picked
                        // as the row to report.
                        db.Deleteable<Order_Customer_Required>().Where(x => deldata.Contains(x.Id)).ExecuteCommand();
                        // Only one remaining row is used. First has no ordering, so the database
                        // decides which row comes back, and the response points to that single
                        // customer.
                        var item = db.Queryable<Order_Customer_Required>().Where(x => x.personid == personid).First();
                        if (item != null)
                        {
                            var cus_Customer = db.Queryable<CUS_Customer>().Where(x => x.Id == item.CustomerId).First();
                            if (cus_Customer != null)
                            {
                                string divtype = "";
                                decimal custypeid = cus_Customer.CustomerTypeId;
                                // Only customer types 87 and 88 get a label ('渠道' and '终端'). Any
                                // other type returns false, the same as when nothing is pending.
                                if (custypeid == 87)
                                {
                                    divtype = "渠道";
                                }
                                if (custypeid == 88)
                                {
                                    divtype = "终端";
                                }
                                if (divtype == "")
                                {
                                    return ResultData.Success(false);
                                }
                                // A missing column description becomes an empty string in the
                                // message instead of raising an error.
                                string FormColDescript = db.Queryable<DataPerm_FormEditColInfo>().Where(x => x.Id == item.CustomerColid).First()?.FormColDescript ?? "";

                                string errormsg = "客户【" + cus_Customer.CompanyName + "】的字段【" + FormColDescript + "】需维护!";
                                return ResultData.Success(new { CustomerId = item.CustomerId, divtype = divtype, errmsg = errormsg });
                            }
                            else
                            {
                                return ResultData.Success(false);
                            }
                        }
                        else
                        {
                            return ResultData.Success(false);
                        }
                    }
                    else
                    {
                        return ResultData.Success(false);
                    }
                }
            }
            catch (Exception err)
            {
                LogHelper.WriteLog(err.Message, "移动端登录时判断是否显示客户编辑页");
                return ResultData.Fail(err.Message);
            }
        }

        /// <summary>
        /// 选择前的判断是否可选 【只有渠道客户和终端】
        /// </summary>
        /// <param name="customerid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("BeforSelectJudge")]
        public object BeforSelectJudge(decimal customerid)
        {
            try
            {
                SqlSugarContext sgd = new SqlSugarContext();
                using (SqlSugarClient db = sgd.DbContext)
                {
                    db.Ado.CommandTimeOut = 3000;
                    decimal personid = GetIdPerson();
                    var reftaskclist = db.Queryable<Ref_Task_Column>().ToList();
                    var datapermformeditcolinfolist = db.Queryable<DataPerm_FormEditColInfo>().ToList();
                    // Only customers of type 87 or 88 are found. Any other customer falls to the
                    // '客户不存在!' branch, which is still a Success result that carries a message
                    // string.
                    var cus_Customer = db.Queryable<CUS_Customer>().Where(x => x.Id == customerid && (x.CustomerTypeId == 88M || x.CustomerTypeId == 87M)).First();
                    if (cus_Customer != null)
                    {
                        //判断是不是此人创建的
                        if (cus_Customer.SalesRepresentativer != personid)
                        {
                            // If the current person is not the customer's SalesRepresentativer,
                            // the customer passes with no field check. When personid is 0 it only
                            // matches a representative of 0.
                            return ResultData.Success(true);
                        }
                        //有权限操作 判断客户阶段必填项是否已填写
                        var stageidlist = db.Queryable<DV_VisitStage>().Where(x => x.IdType == cus_Customer.CustomerTypeId).Select(x => new { Name = x.Name, Id = x.Id, Sn = x.Sn }).ToList();

                        // The stage here comes from the customer's own visitStage, not from a
                        // request argument. A visitStage outside this type's stages gives -1, so
                        // nothing is checked.
                        var order = stageidlist.Where(x => x.Id == cus_Customer.visitStage)?.FirstOrDefault()?.Sn ?? -1;

                        var stageidlistend = stageidlist.Where(x => x.Sn <= order).Select(x => new { Name = x.Name, Id = x.Id }).ToList();

                        string errormsg = "";


                        Type t = cus_Customer.GetType();
                        // The loop returns as soon as a stage leaves a non-empty message, so the
                        // report covers stages up to and including the first one with a gap.
                        // stageidlistend is not sorted by Sn, so that order follows the rows as
                        // the database returned them.
                        foreach (var item in stageidlistend)
                        {
                            var ColIdList = reftaskclist.Where(x => x.StageId == item.Id).Select(x => x.ColumnId).ToList();
                            if (ColIdList.Count > 0)
                            {
                                var fieldinfo = datapermformeditcolinfolist.Where(x => ColIdList.Contains(x.Id)).Select(x => new { x.Id, x.FormColBack, x.FormColDescript }).ToList();
                                foreach (var item1 in fieldinfo)
                                {
                                    PropertyInfo Property = t.GetProperty(item1.FormColBack);
                                    var valueinfo = Property.GetValue(cus_Customer);
                                    if (valueinfo == null)
                                    {
                                        // Only the message is collected; unlike
                                        // CustomerStageRequiredIsSave, nothing is recorded in
                                        // Order_Customer_Required.
                                        errormsg = errormsg + "客户【" + cus_Customer.CompanyName + "】的【" + item1.FormColDescript + "】字段在阶段【" + item.Name + "】中需维护!\r\n";
                                    }
                                    else
                                    {
                                        if (Property.PropertyType.FullName == typeof(decimal).FullName || Property.PropertyType.FullName == typeof(decimal?).FullName)
                                        {
                                            if (Convert.ToDecimal(valueinfo) == 0)
                                            {
                                                errormsg = errormsg + "客户【" + cus_Customer.CompanyName + "】的【" + item1.FormColDescript + "】字段在阶段【" + item.Name + "】中需维护!\r\n";
                                            }
                                        }
                                        if (Property.PropertyType.FullName == typeof(long).FullName || Property.PropertyType.FullName == typeof(long?).FullName)
                                        {
                                            if (Convert.ToInt64(valueinfo) == 0)
                                            {
                                                errormsg = errormsg + "客户【" + cus_Customer.CompanyName + "】的【" + item1.FormColDescript + "】字段在阶段【" + item.Name + "】中需维护!\r\n";
                                            }
                                        }
                                        if (Property.PropertyType.FullName == typeof(string).FullName)
                                        {
                                            if (Convert.ToString(valueinfo).Trim() == "")
                                            {
                                                errormsg = errormsg + "客户【" + cus_Customer.CompanyName + "】的【" + item1.FormColDescript + "】字段在阶段【" + item.Name + "】中需维护!\r\n";
                                            }
                                        }
                                    }
                                }
                                // This test runs after each stage that has required columns. The
                                // result still has success = true, so a caller tells a gap from a
                                // pass by the payload shape (an object instead of true), not by a
                                // failure flag.
                                if (!string.IsNullOrEmpty(errormsg))
                                {
                                    return ResultData.Success(new {success=true,errormsg= errormsg });
                                }
                            }
                        }
                        return ResultData.Success(true);
                    }
                    else
                    {
                        return ResultData.Success("客户不存在!");
                    }
                }
            }
            catch (Exception err)
            {
                LogHelper.WriteLog(err.Message, "选择前的判断是否可选 【只有渠道客户和终端】");
                return ResultData.Fail(err.Message);
            }
        }

        /// <summary>
        /// 首次拜访选择阶段时判断是否可选 【只有渠道客户和终端】
        /// </summary>
        /// <param name="customerid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("BeforSelectJudgeFirst")]
        public object BeforSelectJudgeFirst(decimal customerid, decimal stageid)
        {

            // Runs the same scan as BeforSelectJudge, but for a stage chosen by the caller. It
            // skips the SalesRepresentativer ownership check, never looks up the current person,
            // and writes nothing to the database.
            try
            {

                SqlSugarContext sgd = new SqlSugarContext();
                using (SqlSugarClient db = sgd.DbContext)
                {
                    db.Ado.CommandTimeOut = 3000;

                    var reftaskclist = db.Queryable<Ref_Task_Column>().ToList();
                    var datapermformeditcolinfolist = db.Queryable<DataPerm_FormEditColInfo>().ToList();
                    var cus_Customer = db.Queryable<CUS_Customer>().Where(x => x.Id == customerid && (x.CustomerTypeId == 88M || x.CustomerTypeId == 87M)).First();
                    if (cus_Customer != null)
                    {
                        var stageidlist = db.Queryable<DV_VisitStage>().Where(x => x.IdType == cus_Customer.CustomerTypeId).Select(x => new { Name = x.Name, Id = x.Id, Sn = x.Sn }).ToList();

                        // Gives -1 when stageid is not a stage of this customer type; in that case
                        // nothing is checked and the action returns true.
                        var order = stageidlist.Where(x => x.Id == stageid)?.FirstOrDefault()?.Sn ?? -1;

                        var stageidlistend = stageidlist.Where(x => x.Sn <= order).Select(x => new { Name = x.Name, Id = x.Id }).ToList();

                        string errormsg = "";

                        Type t = cus_Customer.GetType();
                        foreach (var item in stageidlistend)
                        {
                            var ColIdList = reftaskclist.Where(x => x.StageId == item.Id).Select(x => x.ColumnId).ToList();
                            if (ColIdList.Count > 0)
                            {
                                var fieldinfo = datapermformeditcolinfolist.Where(x => ColIdList.Contains(x.Id)).Select(x => new { x.Id, x.FormColBack, x.FormColDescript }).ToList();
                                foreach (var item1 in fieldinfo)
                                {
                                    PropertyInfo Property = t.GetProperty(item1.FormColBack);
                                    var valueinfo = Property.GetValue(cus_Customer);
                                    if (valueinfo == null)
                                    {
                                        // Messages here end with \n only, while the other two
                                        // checks end theirs with \r\n.
                                        errormsg = errormsg + "客户【" + cus_Customer.CompanyName + "】的【" + item1.FormColDescript + "】字段在阶段【" + item.Name + "】中需维护!\n";
                                    }
                                    else
                                    {
                                        if (Property.PropertyType.FullName == typeof(decimal).FullName || Property.PropertyType.FullName == typeof(decimal?).FullName)
                                        {
                                            if (Convert.ToDecimal(valueinfo) == 0)
                                            {
                                                errormsg = errormsg + "客户【" + cus_Customer.CompanyName + "】的【" + item1.FormColDescript + "】字段在阶段【" + item.Name + "】中需维护!\n";
                                            }
                                        }
                                        if (Property.PropertyType.FullName == typeof(long).FullName || Property.PropertyType.FullName == typeof(long?).FullName)
                                        {
                                            if (Convert.ToInt64(valueinfo) == 0)
                                            {
                                                errormsg = errormsg + "客户【" + cus_Customer.CompanyName + "】的【" + item1.FormColDescript + "】字段在阶段【" + item.Name + "】中需维护!\n";
                                            }
                                        }
                                        if (Property.PropertyType.FullName == typeof(string).FullName)
                                        {
                                            if (Convert.ToString(valueinfo).Trim() == "")
                                            {
                                                errormsg = errormsg + "客户【" + cus_Customer.CompanyName + "】的【" + item1.FormColDescript + "】字段在阶段【" + item.Name + "】中需维护!\n";
                                            }
                                        }
                                    }
                                }
                                if (!string.IsNullOrEmpty(errormsg))
                                {
                                    // Returns early with the message built so far, the same way
                                    // BeforSelectJudge does.
                                    return ResultData.Success(new { success = true, errormsg = errormsg });
                                }
                            }
                        }
                        // Reached when every included stage had only filled columns, or when no
                        // stage had any required columns.
                        return ResultData.Success(true);
                    }
                    else
                    {
                        return ResultData.Success("客户不存在!");
                    }
                }
            }
            catch (Exception err)
            {
                LogHelper.WriteLog(err.Message, "首次拜访选择阶段时判断是否可选 【只有渠道客户和终端】");
                return ResultData.Fail(err.Message);
            }
        }

    }
}
