/*
 * Turns the data-permission tables into query filters for one person. Roles are found from the
 * person through PsnNum, then the system users with that UserName, then the user-role links.
 * GetPerm uses those role codes, the person's departments and the PsnNum to choose the permission
 * settings of a form that apply. DynamicPermissions flattens them into DynamicWhereItem rows, or
 * reports unrestricted access through its ref flag. ConvertDynamicPermissions turns the rows into
 * SqlSugar condition collections, one per range, joined by Or. Methods that query open and dispose
 * their own connection on each call.
 */
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;

namespace HH.Project.Data
{
    /// <summary>
    /// 数据权限控制
    /// 权限设置(DataPerm_Setting)按表单配置；成员(Ref_DataPerm_Member)：1部门编码 2人员编码(PsnNum) 3角色编码；
    /// 范围(Ref_DataPerm_Range)：1全部数据 4取参比较(条件见Ref_RefRange_Content)；
    /// 条件：判断符ColOpeId即SqlSugar的ConditionalType(6为In，值以逗号分隔)，连接符Connectid 0无(首个条件) 1且 2或，匹配方式ColMatchId 1固定值 2当前登录人
    /// </summary>
    public static class DataControlMethod
    {
        /// <summary>
        /// 系统管理员角色名
        /// </summary>
        private const string AdminRoleName = "系统管理员";
        /// <summary>
        /// 销售助理角色名
        /// </summary>
        private const string SalesAssistantRoleName = "销售助理";

        /// <summary>
        /// 动态权限条件项
        /// </summary>
        public class DynamicWhereItem
        {
            /// <summary>
            /// 所属范围(同一范围的条件为一组，各组之间为或)
            /// </summary>
            public long RangeId { get; set; }
            /// <summary>
            /// 与前一条件的连接：0无 1且 2或
            /// </summary>
            public int Connectid { get; set; }
            /// <summary>
            /// 字段名
            /// </summary>
            public string FieldName { get; set; }
            /// <summary>
            /// 判断符
            /// </summary>
            public int ColOpeId { get; set; }
            /// <summary>
            /// 值
            /// </summary>
            public string FieldValue { get; set; }
        }

        /// <summary>
        /// 人员的角色Id(人员编码即用户名)
        /// </summary>
        private static List<decimal> GetRoleIdList(SqlSugarClient db, decimal personId)
        {
            // Users are matched by UserName equal to this code, so a person without a matching
            // account gets no roles.
            var psnnum = db.Queryable<OR_Person>().Where(x => x.Id == personId).Select(x => x.PsnNum).First();
            var userIdList = db.Queryable<AC_SysUsers>().Where(x => x.UserName == psnnum).Select(x => x.Id).ToList();
            // The role Id list is not deduplicated.
            return db.Queryable<REF_User_Roles>().Where(x => userIdList.Contains(x.IdSysUsers)).Select(x => x.IdSysRoles).ToList();
        }

        /// <summary>
        /// 是否为系统管理员：人员的账号拥有名为“系统管理员”的角色
        /// </summary>
        /// <param name="personId">人员内码</param>
        public static bool GetIsAdmin(decimal personId)
        {
            using (var db = new SqlSugarContext().DbContext)
            {
                var roleIdList = GetRoleIdList(db, personId);
                // An empty role list gives false; otherwise any role whose Name equals
                // AdminRoleName makes the person an admin.
                return db.Queryable<AC_SysRoles>().Where(x => roleIdList.Contains(x.Id) && x.Name == AdminRoleName).Count() > 0;
            }
        }

        /// <summary>
        /// 当前人员在该表单上适用的权限设置Id
        /// </summary>
        /// <param name="psnNum">人员编码</param>
        /// <param name="personId">人员内码</param>
        /// <param name="formId">表单Id</param>
        public static List<long> GetPerm(string psnNum, decimal personId, int formId)
        {
            using (var db = new SqlSugarContext().DbContext)
            {
                var roleIdList = GetRoleIdList(db, personId);
                // Codes rather than Ids are needed here, because member rows store MemberCode
                // strings.
                var roleCodeList = db.Queryable<AC_SysRoles>().Where(x => roleIdList.Contains(x.Id)).Select(x => x.Code).ToList();
                var deptCodeList = db.Queryable<REF_Person_Department>().Where(x => x.IdPerson == personId).Select(x => x.CodeDepartment).ToList();
                // The person's own CodeDepartment is added to the linked departments, so type-1
                // member rules match either one.
                deptCodeList.Add(db.Queryable<OR_Person>().Where(x => x.Id == personId).Select(x => x.CodeDepartment).First());
                var permIdList = db.Queryable<DataPerm_Setting>().Where(x => x.FormId == formId).Select(x => x.Id).ToList();
                // A setting applies when any member row matches by type: 2 the PsnNum, 1 one of
                // the departments, 3 one of the role codes. Distinct runs in memory after ToList,
                // so a setting matched several ways appears once.
                return db.Queryable<Ref_DataPerm_Member>().Where(x => permIdList.Contains(x.DataPermId))
                    .Where(x => (x.MemberIdType == 2 && x.MemberCode == psnNum) || (x.MemberIdType == 1 && deptCodeList.Contains(x.MemberCode)) || (x.MemberIdType == 3 && roleCodeList.Contains(x.MemberCode)))
                    .Select(x => x.DataPermId).ToList().Distinct().ToList();
            }
        }

        /// <summary>
        /// 绑定权限范围：取当前人员在该表单上的全部条件；有“全部数据”范围的视同管理员
        /// </summary>
        /// <param name="psnNum">人员编码</param>
        /// <param name="personId">人员内码</param>
        /// <param name="formId">表单Id</param>
        /// <param name="controller">调用的控制器</param>
        /// <param name="isAdmin">是否管理员</param>
        public static List<DynamicWhereItem> DynamicPermissions(string psnNum, decimal personId, int formId, ControllerBase controller, ref bool isAdmin)
        {
            var whereItems = new List<DynamicWhereItem>();
            // A caller already known to be admin gets no conditions, and the flag stays true.
            if (isAdmin)
            {
                return whereItems;
            }
            var permIdList = GetPerm(psnNum, personId, formId);
            using (var db = new SqlSugarContext().DbContext)
            {
                var rangeList = db.Queryable<Ref_DataPerm_Range>().Where(x => permIdList.Contains(x.DataPermId)).ToList();
                // An all-data range on any applicable setting overrides every condition. An empty
                // list also comes back when nothing matches, with the flag left false, so only the
                // flag tells the two cases apart.
                if (rangeList.Any(x => x.RangeType == 1))
                {
                    isAdmin = true;
                    return whereItems;
                }
                // Only range type 4 contributes conditions; ranges of any other type add nothing.
                var rangeIdList = rangeList.Where(x => x.RangeType == 4).Select(x => x.Id).ToList();
                var contentList = db.Queryable<Ref_RefRange_Content>().Where(x => rangeIdList.Contains(x.RefDataPermRangeId)).ToList();
                // FormColId is converted to decimal so it can be matched against
                // DataPerm_FormColInfo.Id.
                var colIdList = contentList.Select(x => Convert.ToDecimal(x.FormColId)).ToList();
                var colList = db.Queryable<DataPerm_FormColInfo>().Where(x => colIdList.Contains(x.Id)).ToList();
                // Ordering by range and then by order fixes the configured sequence, which decides
                // which item opens each group in ConvertDynamicPermissions.
                foreach (var content in contentList.OrderBy(x => x.RefDataPermRangeId).ThenBy(x => x.order))
                {
                    var col = colList.FirstOrDefault(x => x.Id == content.FormColId);
                    if (col == null)
                    {
                        // Content whose column row is missing is dropped without error.
                        continue;
                    }
                    // A null Connectid becomes 0. With ColMatchId 1 the stored Value is used as
                    // is; any other match type puts in the person's internal Id as text, for
                    // example personId 15 gives "15".
                    whereItems.Add(new DynamicWhereItem
                    {
                        RangeId = content.RefDataPermRangeId,
                        Connectid = content.Connectid ?? 0,
                        FieldName = col.FormCol,
                        ColOpeId = content.ColOpeId,
                        FieldValue = content.ColMatchId == 1 ? content.Value : personId.ToString()
                    });
                }
            }
            return whereItems;
        }

        /// <summary>
        /// 权限条件转为SqlSugar动态条件：每个范围一组，组内按连接符，组与组之间为或
        /// </summary>
        /// <param name="whereItems">权限条件</param>
        public static List<IConditionalModel> ConvertDynamicPermissions(List<DynamicWhereItem> whereItems)
        {
            var conModels = new List<IConditionalModel>();
            // GroupBy keeps groups in the order in which they first appear.
            foreach (var group in whereItems.GroupBy(x => x.RangeId))
            {
                // The first item of the first group gets And, and the first item of each later
                // group gets Or, which is what joins the groups with Or. Later items use Or for
                // Connectid 2 and And otherwise, including 0. ColOpeId is cast straight to
                // ConditionalType. Example: range 10 with A(0), B(1), C(2) and range 11 with D(0)
                // become [And A, And B, Or C] and [Or D].
                var conditionalList = group.Select((x, i) => new KeyValuePair<WhereType, ConditionalModel>(
                    i == 0 ? (conModels.Count == 0 ? WhereType.And : WhereType.Or) : (x.Connectid == 2 ? WhereType.Or : WhereType.And),
                    new ConditionalModel { FieldName = x.FieldName, ConditionalType = (ConditionalType)x.ColOpeId, FieldValue = x.FieldValue })).ToList();
                // Each range becomes one ConditionalCollections entry; empty input yields an empty
                // list.
                conModels.Add(new ConditionalCollections { ConditionalList = conditionalList });
            }
            return conModels;
        }

        /// <summary>
        /// 客户权限：分销/直供(表单5)、渠道(表单6)、终端(表单7)三类客户的权限合并，各类条件只作用于该类客户
        /// </summary>
        /// <param name="psnNum">人员编码</param>
        /// <param name="personId">人员内码</param>
        /// <param name="controller">调用的控制器</param>
        /// <param name="isAdmin">是否管理员</param>
        public static List<IConditionalModel> GetCustomerPerm(string psnNum, decimal personId, ControllerBase controller, bool isAdmin)
        {
            var whereItems = new List<DynamicWhereItem>();
            if (isAdmin)
            {
                // Admins get an empty condition list.
                return ConvertDynamicPermissions(whereItems);
            }
            // Maps each form Id to the customer-type name looked up in BA_SysEnType.
            var formTypeList = new Dictionary<int, string> { { 5, "分销/直供" }, { 6, "渠道" }, { 7, "终端" } };
            List<BA_SysEnType> typeList;
            using (var db = new SqlSugarContext().DbContext)
            {
                // Customer-type rows are loaded once and reused for all three forms.
                typeList = db.Queryable<BA_SysEnType>().Where(w => w.Describe == "客户类型").ToList();
            }
            // Each fully visible customer type gets its own negative RangeId, counting down from
            // -1, so it forms a separate one-condition group.
            long allRangeId = -1;
            foreach (var form in formTypeList)
            {
                // The type's Id as text; when no row has that name, FirstOrDefault yields the
                // default of the Id type.
                var typeId = typeList.Where(w => w.Name == form.Value).Select(s => s.Id).FirstOrDefault().ToString();
                bool formAll = false;
                // formAll starts false for each form, so DynamicPermissions does its own lookups;
                // true means that customer type is unrestricted.
                var formItems = DynamicPermissions(psnNum, personId, form.Key, controller, ref formAll);
                if (formAll)
                {
                    //该类客户全部可见
                    whereItems.Add(new DynamicWhereItem { RangeId = allRangeId--, FieldName = "CustomerTypeId", ColOpeId = (int)ConditionalType.Equal, FieldValue = typeId });
                    continue;
                }
                foreach (var item in formItems)
                {
                    //组内每个“或”项前都加上客户类型条件
                    bool startTerm = !whereItems.Any(x => x.RangeId == item.RangeId) || item.Connectid == 2;
                    // A term starts at the first item of a range or at any Or item.
                    if (startTerm)
                    {
                        // The inserted type test takes over the item's connector, and the item is
                        // then chained with And. Example for type t and range-10 items A(0), B(1),
                        // C(2): T(0), A(1), B(1), T(2), C(1), that is T and A and B, or T and C.
                        whereItems.Add(new DynamicWhereItem { RangeId = item.RangeId, Connectid = item.Connectid, FieldName = "CustomerTypeId", ColOpeId = (int)ConditionalType.Equal, FieldValue = typeId });
                        item.Connectid = 1;
                    }
                    whereItems.Add(item);
                }
            }
            return ConvertDynamicPermissions(whereItems);
        }

        /// <summary>
        /// 项目负责人所带人员：本人、本人为销售顾问时配置的人员、本人负责的项目的项目成员
        /// </summary>
        /// <param name="personId">人员内码</param>
        public static List<decimal> GetProjectLeaderNum(decimal personId)
        {
            using (var db = new SqlSugarContext().DbContext)
            {
                var personList = new List<decimal> { personId };
                var setIdList = db.Queryable<SalesManagerSet>().Where(x => x.SalesAdviser == personId).Select(x => x.Id).ToList();
                personList.AddRange(db.Queryable<Ref_SalesManger_Person>().Where(x => setIdList.Contains(x.SalesManagerId)).Select(x => x.PersonId).ToList());
                var projectIdList = db.Queryable<PR_Project>().Where(x => x.IdProjectLeader == personId).Select(x => x.Id).ToList();
                personList.AddRange(db.Queryable<PR_ProjectPerson>().Where(x => projectIdList.Contains(x.IdProject)).Select(x => x.IdPerson).ToList());
                // Distinct removes overlaps, such as the person also listed as a project member.
                return personList.Distinct().ToList();
            }
        }

        /// <summary>
        /// 人员的地区角色Id(地区角色以省、市名称命名)
        /// </summary>
        /// <param name="personId">人员内码</param>
        public static List<decimal> GetAreaIdList(decimal personId)
        {
            using (var db = new SqlSugarContext().DbContext)
            {
                // Returns every role of the person, with no filter on role names.
                return GetRoleIdList(db, personId);
            }
        }

        /// <summary>
        /// 人员可见的事业部Id(事业部为角色)：管理员为全部角色，其他人为本人的角色
        /// </summary>
        /// <param name="personId">人员内码</param>
        public static List<decimal> GetBUIdList(decimal personId)
        {
            // Checked first on its own connection, so two connections are opened one after the
            // other.
            bool isAdmin = GetIsAdmin(personId);
            using (var db = new SqlSugarContext().DbContext)
            {
                // Admins get every role Id; others get only their own.
                return isAdmin ? db.Queryable<AC_SysRoles>().Select(x => x.Id).ToList() : GetRoleIdList(db, personId);
            }
        }

        /// <summary>
        /// 销售助理所在的事业部Id：拥有“销售助理”角色的人员，其所属事业部角色；否则为空
        /// </summary>
        /// <param name="personId">人员内码</param>
        public static List<decimal> GetBUIdList_SalesAssistant(decimal personId)
        {
            using (var db = new SqlSugarContext().DbContext)
            {
                var roleIdList = GetRoleIdList(db, personId);
                var roleList = db.Queryable<AC_SysRoles>().Where(x => roleIdList.Contains(x.Id)).ToList();
                // Without a role named SalesAssistantRoleName the result is empty.
                if (!roleList.Any(x => x.Name == SalesAssistantRoleName))
                {
                    return new List<decimal>();
                }
                // Of the person's own roles, only those in the given RoleGroup and with a non-null
                // BuName are returned.
                return roleList.Where(x => x.RoleGroup == "销售业务" && x.BuName != null).Select(x => x.Id).ToList();
            }
        }

        /// <summary>
        /// 下拉取值字段的已存值转为选项(Id/编码与名称)，取值类型同DateAuth/ColInitData；非固定值原样返回
        /// </summary>
        /// <param name="formColInitData">取值类型</param>
        /// <param name="value">已存值(逗号分隔)</param>
        /// <param name="colMatchId">匹配方式</param>
        public static object ColInitData(string formColInitData, string value, int colMatchId)
        {
            // Only match type 1 stores fixed codes; other match types, and null or empty values,
            // come back unchanged.
            if (colMatchId != 1 || string.IsNullOrEmpty(value))
            {
                return value;
            }
            var codeList = value.Split(',').ToList();
            // Entries that don't parse become -1. Example: "12,abc" gives codeList [12, abc] and
            // idList [12, -1].
            var idList = codeList.Select(x => decimal.TryParse(x, out decimal id) ? id : -1).ToList();
            using (var db = new SqlSugarContext().DbContext)
            {
                // Cases listed together share one query; Id-based cases filter by idList, and
                // code-based ones filter by the raw codeList strings.
                switch (formColInitData)
                {
                    //角色
                    case "100":
                        return db.Queryable<AC_SysRoles>().Where(w => idList.Contains(w.Id)).Select(s => new { Id = s.Id, Name = s.Name }).ToList();
                    //地区
                    case "101":
                        return db.Queryable<BA_SysArea>().Where(w => idList.Contains(w.Id)).Select(s => new { Id = s.Id, Name = s.Name }).ToList();
                    //行业
                    case "111":
                        return db.Queryable<BA_SysEnType>().Where(w => idList.Contains(w.Id)).Select(s => new { Id = s.Id, Name = s.Name }).ToList();
                    //客户代码
                    case "102":
                    case "105":
                    case "107":
                    case "109":
                        return db.Queryable<CUS_Customer>().Where(w => idList.Contains(w.Id)).Select(s => new { Id = s.Id, Name = s.CompanyName }).ToList();
                    //客户编码
                    case "103":
                    case "106":
                    case "108":
                    case "110":
                        // Matches on CusCode and returns Code in place of Id.
                        return db.Queryable<CUS_Customer>().Where(w => codeList.Contains(w.CusCode)).Select(s => new { Code = s.CusCode, Name = s.CompanyName }).ToList();
                    //人员
                    case "104":
                    case "112":
                        return db.Queryable<OR_Person>().Where(w => idList.Contains(w.Id)).Select(s => new { Id = s.Id, Name = s.Name }).ToList();
                    //项目
                    case "113":
                        return db.Queryable<PR_Project>().Where(w => idList.Contains(w.Id)).Select(s => new { Id = s.Id, Name = s.ProjectName }).ToList();
                    //询单编号
                    case "199":
                        return db.Queryable<ABP_ProductTrial>().Where(w => idList.Contains(w.Id)).Select(s => new { Id = s.Id, Name = s.serialNumber }).ToList();
                    //联系人
                    case "201":
                        return db.Queryable<CUS_Contacts>().Where(w => idList.Contains(w.Id)).Select(s => new { Id = s.Id, Name = s.Name }).ToList();
                    //订单编号、拜访记录编号：编号即名称
                    case "119":
                    case "202":
                        // No query runs here: each parsed number serves as both Id and Name, so
                        // entries that don't parse appear as -1.
                        return idList.Select(s => new { Id = s, Name = s }).ToList();
                    default:
                        // Unknown value types return the stored string.
                        return value;
                }
            }
        }
    }
}
