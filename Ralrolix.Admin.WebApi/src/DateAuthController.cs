/*
 * Serves the api/DateAuth endpoints that create, read and edit data-permission settings, plus the
 * lookup lists an editor for them needs: form and department trees, persons, roles, form columns
 * with their operators, match types and variables, and default-value candidates. Each action
 * builds a new SqlSugarContext and uses its client inside a using block. It returns
 * ResultData.Success with the query result, or ResultData.Fail with the exception message;
 * SelectEditColumeList, SelectEditColumePermList and ColInitData instead return null on an
 * exception. A setting is one DataPerm_Setting row whose identity is the DataPermId of its member,
 * range and column-permission rows, and range content rows hang off each range's own identity.
 * SaveDataPerm writes that shape, SelectSinglePermInfo reads it back, and EditSinglePermInfo
 * replaces its child rows inside a transaction, while the two tree endpoints load a whole table
 * once and nest it through recursive helpers that return null for leaves.
 */
using Ralrolix.Admin.Dtos;
using Ralrolix.AppBase.Dtos.ResDtos;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Data;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Ralrolix.AppBase.Filters;
using HH.Project.Utils.Log;

namespace Ralrolix.Admin.WebApi
{
    /// <summary>
    /// 权限控制器
    /// </summary>
    [Route("api/DateAuth")]
    [ApiController]
    [HHAuthIdentity]
    public class DateAuthController : ControllerBase
    {

        /// <summary>
        /// 权限列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("GetPermList")]
        public object GetPermList(int formid)
        {
            try
            {
                // Every action follows this pattern: a fresh context per request, with its client
                // disposed when the using block ends, whether the action returns normally or
                // throws.
                SqlSugarContext dbcontext = new SqlSugarContext();
                using (SqlSugarClient db= dbcontext.DbContext)
                {
                    // Each DataPerm_Setting of the form is left-joined to its DataPerm_FormInfo so
                    // every row carries the form's name, and a missing form row leaves FormName
                    // null. Settings with IsShare true are left out, while false or null both pass
                    // the != true test.
                    var permlist = db.Queryable<DataPerm_Setting,DataPerm_FormInfo>((st, sc) => new JoinQueryInfos(JoinType.Left, st.FormId == sc.Id)).Where((st, sc) => st.FormId == formid&&st.IsShare!=true)
                        .Select((st, sc) => new { st.Id, st.PermName, st.PermDescribe,sc.FormName }).ToList();
                    return ResultData.Success(permlist);
                }
                
            }
            catch (Exception ex)
            {
                // Any exception, whether from the connection, the join or the projection, is
                // reported as a failed ResultData carrying only the message text.
                return ResultData.Fail(ex.Message);
            }
        }

        //递归调用获取多层级父级菜单
        private List<FormInfo> handleChildForm(List<DataPerm_FormInfo> formfullist, FormInfo parent)
        {
            //父级菜单
            List<FormInfo> formList = new List<FormInfo>();
            //查询父级菜单下的子菜单
            List<DataPerm_FormInfo> childlist = formfullist.FindAll(p => p.preId == parent.id);
            // Children are found by scanning the whole flat list for rows whose preId equals the
            // parent's id, so each call is linear in the table size and the recursion goes one
            // level deeper per generation of preId links.
            if (childlist.Count > 0)
            {
                foreach (var childitem in childlist)
                {
                    //创建父级菜单类
                    FormInfo childparentform = new FormInfo();
                    // Only id, name and canbeselect are copied. The id must be set before the
                    // recursive call below, because that call matches grandchildren against it.
                    childparentform.id = childitem.Id;
                    childparentform.name = childitem.FormName;
                    childparentform.canbeselect = childitem.CanBeSelect;
                    //查看父级菜单是否存在下级菜单,递归调用
                    childparentform.childFormlist = handleChildForm(formfullist, childparentform);
                    //合并更新
                    formList.Add(childparentform);
                }
                // Children keep the order FindAll returns them in, which is the order of the flat
                // list loaded from the table.
                return formList;
            }
            else
            {
                // A node without children gets null rather than an empty list, so a client must
                // treat a missing childFormlist as having no children.
                return null;
            }
        }

        /// <summary>
        /// 表单树形列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetFormTreeList")]
        public object GetFormTreeList()
        {
            try
            {
                SqlSugarContext dbcontext = new SqlSugarContext();
                using (SqlSugarClient db = dbcontext.DbContext)
                {
                    List<FormInfo> formList = new List<FormInfo>();
                    // The whole DataPerm_FormInfo table is read in one query; all tree building
                    // after this works in memory on this list.
                    List<DataPerm_FormInfo> formfullist = db.Queryable<DataPerm_FormInfo>().ToList();
                    // Roots are forms whose preId has no value. A form whose preId points to an Id
                    // absent from the table is neither a root nor anyone's child, so it does not
                    // appear in the tree at all.
                    List<DataPerm_FormInfo> parentList = formfullist.Where(x => !x.preId.HasValue).ToList();
                    foreach (var item in parentList)
                    {
                        FormInfo formparent = new FormInfo();
                        formparent.name = item.FormName;
                        formparent.id = item.Id;
                        formparent.canbeselect = item.CanBeSelect;
                        // Example: rows A (Id 1, no preId), B (Id 2, preId 1) and C (Id 3, preId
                        // 2). A becomes a root, handleChildForm(A) finds B, and the recursion on B
                        // finds C. The recursion on C finds nothing and returns null, giving
                        // A.childFormlist = [B], B.childFormlist = [C] and C.childFormlist = null.
                        formparent.childFormlist = handleChildForm(formfullist, formparent);
                        formList.Add(formparent);
                    }
                    return ResultData.Success(formList);
                }
            }
            catch (Exception ex)
            {
                return ResultData.Fail(ex.Message);
            }
        }

        //递归调用获取多层级父级菜单
        private List<DepartmentInfo> handleChildDepartment(List<OR_Department> departlist, DepartmentInfo parent)
        {
            //父级菜单
            List<DepartmentInfo> departList = new List<DepartmentInfo>();
            //查询父级菜单下的子菜单
            List<OR_Department> childlist = departlist.FindAll(p => p.CodeDepartment == parent.code);
            // Department parentage goes by code, not id: a child is any OR_Department whose
            // CodeDepartment equals the parent's code, found by a scan of the full list.
            if (childlist.Count > 0)
            {
                foreach (var childitem in childlist)
                {
                    //创建父级菜单类
                    DepartmentInfo childparentdep = new DepartmentInfo();
                    // code has to be assigned before the recursive call below, which uses it to
                    // look up this department's own children.
                    childparentdep.code = childitem.Code;
                    childparentdep.name = childitem.Name;
                    //查看父级菜单是否存在下级菜单,递归调用
                    childparentdep.childDepartlist = handleChildDepartment(departlist, childparentdep);
                    //合并更新
                    departList.Add(childparentdep);
                }
                // Departments appear in the order of the list loaded in GetDepTreeList.
                return departList;
            }
            else
            {
                // Leaf departments get null for childDepartlist, as in the form tree.
                return null;
            }
        }
        /// <summary>
        /// 部门树形列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetDepTreeList")]
        public object GetDepTreeList()
        {
            try
            {
                SqlSugarContext dbcontext = new SqlSugarContext();
                using (SqlSugarClient db= dbcontext.DbContext)
                {
                    List<DepartmentInfo> departList = new List<DepartmentInfo>();
                    // The full OR_Department table is loaded once and reused for every level of
                    // the tree.
                    List<OR_Department> deplist = db.Queryable<OR_Department>().ToList();
                    // Roots are departments whose CodeDepartment is null or empty, both meaning no
                    // parent. Example: rows (Code 01, CodeDepartment empty) and (Code 0101,
                    // CodeDepartment 01) give one root 01 with child 0101, and 0101's
                    // childDepartlist is null.
                    List<OR_Department> parentList = deplist.Where(x => string.IsNullOrEmpty(x.CodeDepartment)).ToList();
                    foreach (var item in parentList)
                    {
                        DepartmentInfo deparent = new DepartmentInfo();
                        deparent.name = item.Name;
                        deparent.code = item.Code;
                        // The root's code is set just above, so handleChildDepartment can find its
                        // children by it.
                        deparent.childDepartlist = handleChildDepartment(deplist, deparent);
                        departList.Add(deparent);
                    }
                    return ResultData.Success(departList);
                }
            }
            catch (Exception ex)
            {
                return ResultData.Fail(ex.Message);
            }
        }



        /// <summary>
        /// 人员列表载入
        /// </summary>
        /// <param name="Content"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetPersonTreeList")]
        public object GetPersonTreeList(string Content)
        {
            try
            {
                SqlSugarContext dbcontext = new SqlSugarContext();
                using (SqlSugarClient db = dbcontext.DbContext)
                {
                    // Returns a flat list of persons whose Name contains Content. The code field
                    // carries PsnNum, the same identifier SelectSinglePermInfo later matches
                    // member codes against when it fills in names.
                    var personlist = db.Queryable<OR_Person>().Where(x => x.Name.Contains(Content)).Select(x => new { code = x.PsnNum, name = x.Name }).ToList();
                    return ResultData.Success(personlist);
                }
                
            }
            catch (Exception ex)
            {
                return ResultData.Fail(ex.Message);
            }
        }

        /// <summary>
        /// 角色列表
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetRoleTreeList")]
        public object GetRoleTreeList(string value)
        {
            try
            {
                SqlSugarContext dbcontext = new SqlSugarContext();
                using (SqlSugarClient db = dbcontext.DbContext)
                {
                    // WhereIF adds the name filter only when value is non-empty and not the
                    // literal text "null". Both an empty value and the string "null" therefore
                    // list every AC_SysRoles row.
                    var rolelist = db.Queryable<AC_SysRoles>().WhereIF(!string.IsNullOrEmpty(value) && value != "null", x => x.Name.Contains(value))
                        .Select(x => new { code = x.Code, name = x.Name }).ToList();
                    return ResultData.Success(rolelist);
                }
                
            }
            catch (Exception ex)
            {
                return ResultData.Fail(ex.Message);
            }
        }

        /// <summary>
        /// 判断符列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetConnectionOpeList")]
        public object GetConnectionOpeList()
        {
            try
            {
                SqlSugarContext dbcontext = new SqlSugarContext();
                using (SqlSugarClient db = dbcontext.DbContext)
                {
                    // Returns every Enum_ConnectionOpe row as stored, with no filter or
                    // projection.
                    List<Enum_ConnectionOpe> conopelist = db.Queryable<Enum_ConnectionOpe>().ToList();
                    return ResultData.Success(conopelist);
                }
            }
            catch (Exception ex)
            {
                return ResultData.Fail(ex.Message);
            }
        }

        /// <summary>
        /// 表单字段信息列表
        /// </summary>
        /// <param name="formid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetFormColList")]
        public object GetFormColList(long formid)
        {
            try
            {
                SqlSugarContext dbcontext = new SqlSugarContext();
                using (SqlSugarClient db = dbcontext.DbContext)
                {
                    List<DataPermFormColInfo> formcollist = new List<DataPermFormColInfo>();
                    // Loads every column definition of the form. Each one is copied field by field
                    // into a DataPermFormColInfo so that initColNameList can be returned as a list
                    // instead of one string.
                    var dataformcollist = db.Queryable<DataPerm_FormColInfo>().Where(x => x.FormId == formid).ToList();
                    foreach (var item in dataformcollist)
                    {
                        DataPermFormColInfo forminfo = new DataPermFormColInfo();
                        forminfo.ConColType = item.ConColType;
                        forminfo.FormCol = item.FormCol;
                        forminfo.FormColDescript = item.FormColDescript;
                        forminfo.FormColFromTable = item.FormColFromTable;
                        forminfo.FormColInitData = item.FormColInitData;
                        forminfo.FormColType = item.FormColType;
                        forminfo.FormId = item.FormId;
                        forminfo.Id = item.Id;
                        // initColNameList is stored as one comma-separated string, and a null or
                        // empty value becomes null rather than an empty list. Example: "a,b"
                        // becomes ["a","b"], while "a,,b" keeps an empty middle entry because
                        // Split does not drop empty parts.
                        forminfo.initColNameList = string.IsNullOrEmpty(item.initColNameList) ? null : item.initColNameList.Split(',').ToList();
                        formcollist.Add(forminfo);
                    }
                    return ResultData.Success(formcollist);
                }
            }
            catch (Exception ex)
            {
                return ResultData.Fail(ex.Message);
            }
        }


        /// <summary>
        /// 表单可编辑字段信息列表
        /// </summary>
        /// <param name="formid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetFormEditColList")]
        public object GetFormEditColList(long formid)
        {
            try
            {
                SqlSugarContext dbcontext = new SqlSugarContext();
                using (SqlSugarClient db = dbcontext.DbContext)
                {
                    // Returns the rows as stored. Their Id is what column-permission rows keep as
                    // EditColId, as the lookups in SelectSinglePermInfo and
                    // SelectEditColumePermList show.
                    var dataformcollist = db.Queryable<DataPerm_FormEditColInfo>().Where(x => x.FormId == formid).ToList();
                    return ResultData.Success(dataformcollist);
                }
            }
            catch (Exception ex)
            {
                return ResultData.Fail(ex.Message);
            }
        }

        /// <summary>
        /// 获取字段判断符号列表
        /// </summary>
        /// <param name="formcolid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetFormColOpeList")]
        public object GetFormColOpeList(long formcolid)
        {
            try
            {
                SqlSugarContext dbcontext = new SqlSugarContext();
                using (SqlSugarClient db = dbcontext.DbContext)
                {
                    // Operators come through the Ref_FormCol_ValueOpe link table filtered by
                    // FromColId, and only the Enum_ValueOpe side (Id, Description, Value) is
                    // returned.
                    var colvaluelist = db.Queryable<Ref_FormCol_ValueOpe, Enum_ValueOpe>((st, sc) => new JoinQueryInfos(JoinType.Left, st.ValueOpeId == sc.Id)).Where((st, sc) => st.FromColId == formcolid)
                        .Select((st, sc) => new { sc.Id, sc.Description, sc.Value }).ToList();
                    return ResultData.Success(colvaluelist);
                }
            }
            catch (Exception ex)
            {
                // This is the only action here that also writes the exception message to
                // LogHelper, passing "OP" as the second argument, before returning the failure.
                LogHelper.WriteLog(ex.Message, "OP");
                return ResultData.Fail(ex.Message);
            }
        }


        /// <summary>
        /// 匹配字段类型列表
        /// </summary>
        /// <param name="formcolid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetFormColMatchTypeList")]
        public object GetFormColMatchTypeList(long formcolid)
        {
            try
            {
                SqlSugarContext dbcontext = new SqlSugarContext();
                using (SqlSugarClient db = dbcontext.DbContext)
                {
                    // Follows the same link-table pattern as the operator list, going through
                    // Ref_FormCol_MatchType to Enum_ColMatchType and returning only Id and
                    // Description.
                    var matchcollist = db.Queryable<Ref_FormCol_MatchType, Enum_ColMatchType>((st, sc) => new JoinQueryInfos(JoinType.Left, st.MatchTypeId == sc.Id)).Where((st, sc) => st.FromColId == formcolid)
                        .Select((st, sc) => new { sc.Id, sc.Description }).ToList();
                    return ResultData.Success(matchcollist);
                }
            }
            catch (Exception ex)
            {
                return ResultData.Fail(ex.Message);
            }
        }


        /// <summary>
        /// 字段的默认取参列表
        /// </summary>
        /// <param name="formcolid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetFormColVariableList")]
        public object GetFormColVariableList(long formcolid)
        {
            try
            {
                SqlSugarContext dbcontext = new SqlSugarContext();
                using (SqlSugarClient db = dbcontext.DbContext)
                {
                    // Returns the Ref_FormCol_Variablecs link rows of the column as stored,
                    // without joining any lookup table.
                    var variablelist = db.Queryable<Ref_FormCol_Variablecs>().Where(st => st.FromColId == formcolid).ToList();
                    return ResultData.Success(variablelist);
                }
            }
            catch (Exception ex)
            {
                return ResultData.Fail(ex.Message);
            }
        }


        /// <summary>
        /// 查询可编辑项目列表
        /// </summary>
        /// <param name="formid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("SelectEditColumeList")]
        public object SelectEditColumeList(int formid)
        {
            try
            {
                SqlSugarContext dbcontext = new SqlSugarContext();
                using (SqlSugarClient db = dbcontext.DbContext)
                {
                    // Lists the form's editable columns with ColPerm fixed at 0 on every row,
                    // which gives a blank column-permission template. ColEditId carries the
                    // DataPerm_FormEditColInfo Id that column-permission rows store as EditColId.
                    var collist = db.Queryable<DataPerm_FormEditColInfo>().Where(x => x.FormId == formid)
                        .Select(x => new { ColEditId = x.Id, ColPerm = 0, FormColDescript = x.FormColDescript }).ToList();
                    return ResultData.Success(collist);
                }
            }
            catch (Exception ex)
            {
                // An exception here returns null instead of a ResultData, so the client receives
                // no message.
                return null;
            }
        }


        /// <summary>
        /// 查询当前角色可查看或操作的列
        /// </summary>
        /// <param name="formid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("SelectEditColumePermList")]
        public object SelectEditColumePermList(int formid)
        {
            try
            {
                SqlSugarContext dbcontext = new SqlSugarContext();
                using (SqlSugarClient db = dbcontext.DbContext)
                {
                    // The signed-in user's Identity.Name is matched against PsnNum to find that
                    // person's Id. DataControlMethod.GetPerm then takes the name, that Id and the
                    // form, and returns the setting ids used below as DataPermId.
                    decimal personid = db.Queryable<OR_Person>().Where(x => x.PsnNum == User.Identity.Name).Select(x => x.Id).First();
                    var permidlist = HH.Project.Data.DataControlMethod.GetPerm(User.Identity.Name, personid, formid);
                    List<List<Result>> permlist = new List<List<Result>>();
                    foreach (var permid in permidlist)
                    {
                        // For each setting id, its column-permission rows are left-joined to the
                        // editable-column table so each carries the column's FormCol and
                        // description. One list per setting is added to permlist.
                        var colpermlist = db.Queryable<Ref_DataPerm_ColPerm, DataPerm_FormEditColInfo>((st, sc) => new object[] { JoinType.Left, st.EditColId == sc.Id }).Where((st, sc) => st.DataPermId == permid)
                            .Select((st, sc) => new Result { ColPerm = st.ColPerm, FormCol = sc.FormCol, FormColDescript = sc.FormColDescript }).ToList();
                        permlist.Add(colpermlist);
                    }
                    // The per-setting lists are merged by FormCol: the first occurrence of a
                    // column is kept, and a later occurrence can only raise its ColPerm to 1,
                    // never lower it. Example: if setting A gives column X perm 0 and setting B
                    // gives X perm 1, X ends at 1. In the reverse order X also ends at 1, because
                    // the first row added is never overwritten with 0.
                    List<Result> result = new List<Result>();
                    foreach (var item in permlist)
                    {
                        foreach (var items in item)
                        {
                            if (result.Count > 0)
                            {
                                // Each check scans result linearly, so the merge grows with the
                                // product of the total rows and the distinct columns.
                                if (result.Where(x => x.FormCol == items.FormCol).Count() > 0)
                                {
                                    if (items.ColPerm == 1)
                                    {
                                        // The entry found is the same Result object that was added
                                        // from an earlier list, so setting ColPerm here changes it
                                        // in place.
                                        result.Where(x => x.FormCol == items.FormCol).FirstOrDefault().ColPerm = 1;
                                    }
                                }
                                else
                                {
                                    result.Add(items);
                                }
                            }
                            else
                            {
                                result.Add(items);
                            }
                        }

                    }
                    return ResultData.Success(result);
                }
                
            }
            catch (Exception ex)
            {
                // As in SelectEditColumeList, an exception returns null rather than a ResultData
                // failure.
                return null;
            }
        }



        /// <summary>
        /// 保存数据权限
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("SaveDataPerm")]
        public object SaveDataPerm(SaveDataPermValue value)
        {
            try
            {
                SqlSugarContext dbcontext = new SqlSugarContext();
                using (SqlSugarClient db = dbcontext.DbContext)
                {
                    // Only FormId, PermName and PermDescribe are filled on the new setting;
                    // IsShare is not assigned here.
                    DataPerm_Setting setting = new DataPerm_Setting();
                    setting.FormId = value.FormId;
                    setting.PermDescribe = value.PermDescribe;
                    setting.PermName = value.PermName;
                    // The setting is inserted first because ExecuteReturnBigIdentity returns its
                    // new identity, which every member, range and column-permission row below
                    // stores as DataPermId.
                    Int64 settingid = db.Insertable<DataPerm_Setting>(setting).ExecuteReturnBigIdentity();
                    // Members are copied as sent, one insert per entry, with MemberCode and
                    // MemberIdType taken straight from the request.
                    foreach (var item in value.PermMember)
                    {
                        Ref_DataPerm_Member permmember = new Ref_DataPerm_Member();
                        permmember.DataPermId = settingid;
                        permmember.MemberCode = item.MemberCode;
                        permmember.MemberIdType = item.MemberIdType;
                        db.Insertable(permmember).ExecuteCommand();
                    }
                    foreach (var item in value.PermRange)
                    {
                        Ref_DataPerm_Range permrange = new Ref_DataPerm_Range();
                        permrange.DataPermId = settingid;
                        permrange.RangeType = item.RangeType;
                        // Each range is inserted on its own to obtain its identity. That identity
                        // links the range's content rows through RefDataPermRangeId, so the
                        // content must be written after its range.
                        Int64 rangeid = db.Insertable(permrange).ExecuteReturnBigIdentity();
                        foreach (var itemcontent in item.RangeContentList)
                        {
                            Ref_RefRange_Content rangecontent = new Ref_RefRange_Content();
                            rangecontent.ColMatchId = itemcontent.ColMatchId;
                            rangecontent.ColOpeId = itemcontent.ColOpeId;
                            // A null Connectid is stored as 0. Every other content field,
                            // including Value and order, is copied unchanged.
                            rangecontent.Connectid = itemcontent.Connectid == null ? 0 : itemcontent.Connectid;
                            rangecontent.FormColId = itemcontent.FormColId;
                            rangecontent.order = itemcontent.order;
                            rangecontent.RefDataPermRangeId = rangeid;
                            rangecontent.Value = itemcontent.Value;
                            db.Insertable(rangecontent).ExecuteCommand();
                        }
                    }
                    // The request's ColId becomes EditColId, the DataPerm_FormEditColInfo Id that
                    // SelectSinglePermInfo resolves back to a column name.
                    foreach (var item in value.PermCol)
                    {
                        Ref_DataPerm_ColPerm colperm = new Ref_DataPerm_ColPerm();
                        colperm.DataPermId = settingid;
                        colperm.EditColId = item.ColId;
                        colperm.ColPerm = item.ColPerm;
                        db.Insertable(colperm).ExecuteCommand();
                    }
                    // Success is returned only after every insert above has run; any failing
                    // insert jumps to the catch instead.
                    return ResultData.Success("保存成功!");

                }
            }
            catch (Exception ex)
            {
                return ResultData.Fail(ex.Message);
            }
        }

        /// <summary>
        /// 单条权限信息
        /// </summary>
        /// <param name="permid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("SelectSinglePermInfo")]
        public object SelectSinglePermInfo(long permid)
        {
            try
            {
                SqlSugarContext dbcontext = new SqlSugarContext();
                using (SqlSugarClient db = dbcontext.DbContext)
                {
                    // Loads the setting by id. Everything after this reads setvalue's fields, so
                    // an id with no row ends in the catch with the exception message.
                    DataPerm_Setting setvalue = db.Queryable<DataPerm_Setting>().Where(x => x.Id == permid).First();
                    SelectSinglePerm sinperm = new SelectSinglePerm();
                    sinperm.FormId = setvalue.FormId;
                    sinperm.Id = setvalue.Id;
                    sinperm.PermDescribe = setvalue.PermDescribe;
                    sinperm.PermName = setvalue.PermName;
                    // The three child lists start empty, so a setting without child rows returns
                    // empty lists, not null.
                    sinperm.PermCol = new List<PermSingleCol>();
                    sinperm.PermMember = new List<PermSingleMember>();
                    sinperm.PermRange = new List<PermSingleRange>();
                    var permcol = db.Queryable<Ref_DataPerm_ColPerm>().Where(x => x.DataPermId == setvalue.Id).ToList();
                    var permmember = db.Queryable<Ref_DataPerm_Member>().Where(x => x.DataPermId == setvalue.Id).ToList();
                    var permrange = db.Queryable<Ref_DataPerm_Range>().Where(x => x.DataPermId == setvalue.Id).ToList();
                    foreach (var item in permcol)
                    {
                        PermSingleCol colitem = new PermSingleCol();
                        colitem.ColId = item.EditColId;
                        colitem.ColPerm = item.ColPerm;
                        colitem.id = item.Id;
                        // Each column's display name is fetched with its own query by EditColId,
                        // so there is one extra round trip per column.
                        colitem.Name = db.Queryable<DataPerm_FormEditColInfo>().Where(x => x.Id == item.EditColId).Select(x => x.FormColDescript).First();
                        sinperm.PermCol.Add(colitem);
                    }
                    foreach (var item in permmember)
                    {
                        PermSingleMember memitem = new PermSingleMember();
                        memitem.Code = item.MemberCode;
                        memitem.id = item.Id;
                        memitem.IdType = item.MemberIdType;
                        // Only members whose MemberIdType is 2 get a Name, looked up from
                        // OR_Person by PsnNum. For any other type, Name stays unset.
                        if (item.MemberIdType == 2)
                        {
                            memitem.Name = db.Queryable<OR_Person>().Where(x => x.PsnNum == item.MemberCode).Select(x => x.Name).First();
                        }
                        sinperm.PermMember.Add(memitem);
                    }
                    foreach (var item in permrange)
                    {
                        PermSingleRange rangeitem = new PermSingleRange();
                        rangeitem.id = item.Id;
                        rangeitem.RangeType = item.RangeType;
                        rangeitem.RangeContentList = new List<RefPermSingleRangeContent>();
                        // Content rows of each range are loaded by RefDataPermRangeId, with one
                        // query per range.
                        var permcontent = db.Queryable<Ref_RefRange_Content>().Where(x => x.RefDataPermRangeId == item.Id).ToList();
                        foreach (var contentitem in permcontent)
                        {

                            RefPermSingleRangeContent recontent = new RefPermSingleRangeContent();
                            recontent.ColMatchId = contentitem.ColMatchId;
                            recontent.ColOpeId = contentitem.ColOpeId;
                            recontent.Connectid = contentitem.Connectid;
                            recontent.FormColId = contentitem.FormColId;
                            recontent.Id = contentitem.Id;
                            recontent.order = contentitem.order;
                            // The column definition is looked up by both the setting's FormId and
                            // the content's FormColId. If none matches, reading its fields below
                            // throws and the whole request fails.
                            var forminfo = db.Queryable<DataPerm_FormColInfo>().Where(x => x.FormId == setvalue.FormId && x.Id == contentitem.FormColId).First();
                            recontent.conColType = forminfo.ConColType;
                            recontent.formColInitData = forminfo.FormColInitData;
                            // Uses the same comma-split rule as GetFormColList, with null or empty
                            // becoming null.
                            recontent.initColNameList = string.IsNullOrEmpty(forminfo.initColNameList) ? null : forminfo.initColNameList.Split(',').ToList();
                            // For a column whose ConColType is "selectvalue", the stored Value is
                            // passed with the column's init data and ColMatchId to
                            // DataControlMethod.ColInitData, and the result replaces the raw
                            // value. Every other type returns the stored Value unchanged.
                            switch (forminfo.ConColType)
                            {
                                case "selectvalue":
                                    recontent.Value = DataControlMethod.ColInitData(recontent.formColInitData, contentitem.Value, contentitem.ColMatchId);
                                    break;
                                default:
                                    recontent.Value = contentitem.Value;
                                    break;
                            }
                            rangeitem.RangeContentList.Add(recontent);
                        }
                        sinperm.PermRange.Add(rangeitem);
                    }
                    return ResultData.Success(sinperm);
                }
                
            }
            catch (Exception ex)
            {
                return ResultData.Fail(ex.Message);
            }
        }




        /// <summary>
        /// 修改保存
        /// </summary>
        /// <param name="perm"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("EditSinglePermInfo")]
        public object EditSinglePermInfo(EditSinglePerm perm)
        {
            try
            {
                SqlSugarContext dbcontext = new SqlSugarContext();
                using (SqlSugarClient db = dbcontext.DbContext)
                {
                    // A fresh entity is built from the request instead of being loaded.
                    // UpdateColumns limits the update to PermDescribe and PermName, so FormId is
                    // not changed even if the request sends a different one.
                    DataPerm_Setting setvalue = new DataPerm_Setting();
                    setvalue.Id = perm.Id;
                    setvalue.FormId = perm.FormId;
                    setvalue.PermDescribe = perm.PermDescribe;
                    setvalue.PermName = perm.PermName;
                    // The edit runs in one transaction: an exception leaves the using block before
                    // CommitTran, and disposing the client rolls every change back.
                    db.BeginTran();
                    db.Updateable<DataPerm_Setting>(setvalue).UpdateColumns(it => new { it.PermDescribe, it.PermName }).ExecuteCommand();

                    var permcol = perm.PermCol;
                    var permmember = perm.PermMember;
                    var permrange = perm.PermRange;
                    // Column permissions are replaced, not merged: all existing rows of the
                    // setting are deleted, then the request's rows are inserted. Sending an empty
                    // list therefore clears them.
                    db.Deleteable<Ref_DataPerm_ColPerm>().Where(x => x.DataPermId == perm.Id).ExecuteCommand();
                    foreach (var item in permcol)
                    {
                        Ref_DataPerm_ColPerm colitem = new Ref_DataPerm_ColPerm();
                        colitem.EditColId = item.ColId;
                        colitem.ColPerm = item.ColPerm;
                        colitem.DataPermId = perm.Id;
                        db.Insertable<Ref_DataPerm_ColPerm>(colitem).ExecuteCommand();
                    }
                    // Members are replaced the same way, delete first and then insert each entry
                    // from the request.
                    db.Deleteable<Ref_DataPerm_Member>().Where(x => x.DataPermId == perm.Id).ExecuteCommand();
                    foreach (var item in permmember)
                    {
                        Ref_DataPerm_Member memitem = new Ref_DataPerm_Member();
                        memitem.DataPermId = perm.Id;
                        // The request's Code and IdType map to MemberCode and MemberIdType, the
                        // same field names SelectSinglePermInfo returns, so a read result can be
                        // sent back here as is.
                        memitem.MemberCode = item.Code;
                        memitem.MemberIdType = item.IdType;
                        db.Insertable<Ref_DataPerm_Member>(memitem).ExecuteCommand();
                    }
                    // Range ids are read before the ranges are deleted, because content rows are
                    // found only through RefDataPermRangeId; once the ranges are gone, their
                    // content could no longer be located.
                    List<long> rangeidlist = db.Queryable<Ref_DataPerm_Range>().Where(x => x.DataPermId == perm.Id).Select(x => x.Id).ToList();
                    // With no existing ranges there is no content to remove, so the content delete
                    // is skipped.
                    if (rangeidlist.Count > 0)
                    {
                        db.Deleteable<Ref_RefRange_Content>().Where(x => rangeidlist.Contains(x.RefDataPermRangeId)).ExecuteCommand();
                    }
                    db.Deleteable<Ref_DataPerm_Range>().Where(x => x.DataPermId == perm.Id).ExecuteCommand();
                    // Unlike SaveDataPerm, which writes content for every range, only RangeType 4
                    // stores its RangeContentList here. Other types are inserted as bare range
                    // rows even if the request carries content.
                    foreach (var item in permrange)
                    {
                        Ref_DataPerm_Range rangeitem = new Ref_DataPerm_Range();
                        rangeitem.DataPermId = perm.Id;
                        rangeitem.RangeType = item.RangeType;
                        int rangetype = item.RangeType;
                        switch (rangetype)
                        {
                            //取参比较
                            case 4:
                                // Only this branch needs the new range identity, which links the
                                // content rows written in the loop below.
                                long rangeid = db.Insertable(rangeitem).ExecuteReturnBigIdentity();
                                foreach (var itemcontent in item.RangeContentList)
                                {
                                    Ref_RefRange_Content rangecontent = new Ref_RefRange_Content();
                                    rangecontent.ColMatchId = itemcontent.ColMatchId;
                                    rangecontent.ColOpeId = itemcontent.ColOpeId;
                                    rangecontent.Connectid = itemcontent.Connectid == null ? 0 : itemcontent.Connectid;
                                    rangecontent.FormColId = itemcontent.FormColId;
                                    rangecontent.order = itemcontent.order;
                                    rangecontent.RefDataPermRangeId = rangeid;
                                    // Value goes through Convert.ToString, so it is stored as text
                                    // whatever type it arrives as.
                                    rangecontent.Value = Convert.ToString(itemcontent.Value);
                                    db.Insertable(rangecontent).ExecuteCommand();
                                }
                                break;
                            default:
                                db.Insertable(rangeitem).ExecuteCommand();
                                break;
                        }
                    }
                    db.CommitTran();
                    return ResultData.Success("更新成功!");
                }
            }
            catch (Exception ex)
            {
                return ResultData.Fail(ex.Message);
            }
        }

        /// <summary>
        /// 默认值赋值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("ColInitData")]
        public object ColInitData(string colinitDataType, string value)
        {
            try
            {
                SqlSugarContext dbcontext = new SqlSugarContext();
                using (SqlSugarClient db = dbcontext.DbContext)
                {
                    // colinitDataType selects the lookup source. Most cases filter by value with
                    // Contains and return Id and Name pairs, while cases 103, 106, 108 and 110
                    // return Code, taken from CusCode, in place of Id.
                    switch (colinitDataType)
                    {
                        //角色
                        case "100":
                            // Ignores value and lists every AC_SysRoles row in the RoleGroup given
                            // by the literal in the Where.
                            var rolelist = db.Queryable<AC_SysRoles>().Where(w => w.RoleGroup == "销售业务").Select(s => new { Id = s.Id, Name = s.Name }).ToList();//这里必须指定返回对象
                            return ResultData.Success(rolelist);
                        //地区
                        case "101":
                            // Only areas whose LevelType is 2 or 3 are kept, and the two Where
                            // calls combine with AND, so the name filter applies on top.
                            var arealist = db.Queryable<BA_SysArea>().Where(w => w.LevelType == 2 || w.LevelType == 3).Where(w => w.Name.Contains(value)).Select(s => new { Id = s.Id, Name = s.Name }).ToList();
                            return ResultData.Success(arealist);
                        //行业
                        case "111":
                            // The first ToList runs the database query; the second Select then
                            // runs in memory. For each row with a Parent it issues one more query
                            // for the parent's name, so a row "B" whose parent is "A" becomes
                            // "A-B", while a row without a parent keeps its own name and only one
                            // parent level is ever prefixed.
                            var jlist = db.Queryable<BA_SysEnType>().Where(w => w.Name.Contains(value)).Select(x => new { Id = x.Id, Name = x.Name, Parent = x.IdParent }).ToList()//这里必须指定返回对象
                                .Select(x =>
                                {
                                    decimal id = x.Id;

                                    var name = (x.Parent == null ? "" : (db.Queryable<BA_SysEnType>().Where(s => s.Id == x.Parent).Select(x => x.Name).First() + "-")) + x.Name;
                                    return new { Id = id, Name = name };
                                }).ToList();
                            return ResultData.Success(jlist);
                        //客户代码
                        case "102":
                            // The customer cases 102, 103 and 105 to 110 differ only in the
                            // CustomerTypeId filter (86, 87, 88 or none) and in whether Id or
                            // CusCode is returned; all of them search CompanyName.
                            var cuscodelist = db.Queryable<CUS_Customer>().Where(w => w.CustomerTypeId == 86).Where(w => w.CompanyName.Contains(value)).Select(s => new { Id = s.Id, Name = s.CompanyName }).ToList();
                            return ResultData.Success(cuscodelist);
                        //客户编码
                        case "103":
                            var cuslist = db.Queryable<CUS_Customer>().Where(w => w.CustomerTypeId == 86).Where(w => w.CompanyName.Contains(value)).Select(s => new { Code = s.CusCode, Name = s.CompanyName }).ToList();
                            return ResultData.Success(cuslist);
                        //联系人
                        case "104":
                            var perlist = db.Queryable<OR_Person>().Where(w => w.Name.Contains(value)).Select(s => new { Id = s.Id, Name = s.Name }).ToList();
                            return ResultData.Success(perlist);
                        //客户代码-供应商
                        case "105":
                            var cuscodelist1 = db.Queryable<CUS_Customer>().Where(w => w.CustomerTypeId == 87).Where(w => w.CompanyName.Contains(value)).Select(s => new { Id = s.Id, Name = s.CompanyName }).ToList();
                            return ResultData.Success(cuscodelist1);
                        //客户编码-供应商
                        case "106":
                            var cuslist1 = db.Queryable<CUS_Customer>().Where(w => w.CustomerTypeId == 87).Where(w => w.CompanyName.Contains(value)).Select(s => new { Code = s.CusCode, Name = s.CompanyName }).ToList();
                            return ResultData.Success(cuslist1);
                        //客户代码-代理商
                        case "107":
                            var cuscodelist2 = db.Queryable<CUS_Customer>().Where(w => w.CustomerTypeId == 88).Where(w => w.CompanyName.Contains(value)).Select(s => new { Id = s.Id, Name = s.CompanyName }).ToList();
                            return ResultData.Success(cuscodelist2);
                        //客户编码-代理商
                        case "108":
                            var cuslist2 = db.Queryable<CUS_Customer>().Where(w => w.CustomerTypeId == 88).Where(w => w.CompanyName.Contains(value)).Select(s => new { Code = s.CusCode, Name = s.CompanyName }).ToList();
                            return ResultData.Success(cuslist2);
                        //询单公司
                        case "109":
                            var cuslist3 = db.Queryable<CUS_Customer>().Where(w => w.CompanyName.Contains(value)).Select(s => new { Id = s.Id, Name = s.CompanyName }).ToList();
                            return ResultData.Success(cuslist3);
                        //客户编码
                        case "110":
                            var cuslist4 = db.Queryable<CUS_Customer>().Where(w => w.CompanyName.Contains(value)).Select(s => new { Code = s.CusCode, Name = s.CompanyName }).ToList();
                            return ResultData.Success(cuslist4);
                        //联系人id
                        case "112":
                            // Case 112 ignores value and returns every person's Id and Name.
                            var perrlist = db.Queryable<OR_Person>().Select(s => new { Id = s.Id, Name = s.Name }).ToList();
                            return ResultData.Success(perrlist);
                        //项目
                        case "113":
                            var prolist = db.Queryable<PR_Project>().Where(w => w.ProjectName.Contains(value)).Select(s => new { Id = s.Id, Name = s.ProjectName }).ToList();
                            return ResultData.Success(prolist);
                        //订单编号
                        case "119":
                            // Case 119 ignores value and returns every order upload, with its Id
                            // converted to text as the Name.
                            var orderaulist = db.Queryable<SU_OrderUpload>().Select(s => new { Id = s.Id, Name = SqlFunc.ToString(s.Id) }).ToList();
                            return ResultData.Success(orderaulist);
                        //询单编号
                        case "199":
                            var asklist = db.Queryable<ABP_ProductTrial>().Where(w => w.serialNumber.Contains(value)).Select(s => new { Id = s.Id, Name = s.serialNumber }).ToList();
                            return ResultData.Success(asklist);
                        //联系人
                        case "201":
                            var dvperlist = db.Queryable<CUS_Contacts>().Where(w => w.Name.Contains(value)).Select(s => new { Id = s.Id, Name = s.Name }).ToList();
                            return ResultData.Success(dvperlist);
                        //拜访记录编号
                        case "202":
                            // Case 202 matches only the record whose Id, as text, equals value
                            // exactly, and returns that Id as both Id and Name.
                            var dvrelist = db.Queryable<DV_DayVisitRecord>().Where(s => SqlFunc.ToString(s.Id) == value).Select(s => new { Id = s.Id, Name = s.Id }).ToList();
                            return ResultData.Success(dvrelist);

                        default:
                            // An unknown type still counts as success, with an empty string as
                            // data instead of a list.
                            return ResultData.Success("");
                    }
                }
                
            }
            catch (Exception ex)
            {
                // An exception returns null rather than a ResultData failure, as in the two
                // column-permission queries.
                return null;
            }
        }
    }
}
