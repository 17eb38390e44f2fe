using System.Collections.Generic;

namespace Ralrolix.Admin.Dtos
{
    /// <summary>
    /// 表单树节点
    /// </summary>
    public class FormInfo
    {
        /// <summary>
        /// 表单Id
        /// </summary>
        public decimal id { get; set; }
        /// <summary>
        /// 表单名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 是否可选
        /// </summary>
        public bool canbeselect { get; set; }
        /// <summary>
        /// 下级表单
        /// </summary>
        public List<FormInfo> childFormlist { get; set; }
    }

    /// <summary>
    /// 部门树节点
    /// </summary>
    public class DepartmentInfo
    {
        /// <summary>
        /// 部门编码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 部门名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 下级部门
        /// </summary>
        public List<DepartmentInfo> childDepartlist { get; set; }
    }

    /// <summary>
    /// 表单字段信息
    /// </summary>
    public class DataPermFormColInfo
    {
        /// <summary>
        /// 字段Id
        /// </summary>
        public decimal Id { get; set; }
        /// <summary>
        /// 表单Id
        /// </summary>
        public long FormId { get; set; }
        /// <summary>
        /// 字段
        /// </summary>
        public string FormCol { get; set; }
        /// <summary>
        /// 字段描述
        /// </summary>
        public string FormColDescript { get; set; }
        /// <summary>
        /// 字段来源表
        /// </summary>
        public string FormColFromTable { get; set; }
        /// <summary>
        /// 字段初始数据类型
        /// </summary>
        public string FormColInitData { get; set; }
        /// <summary>
        /// 字段类型
        /// </summary>
        public string FormColType { get; set; }
        /// <summary>
        /// 条件字段类型
        /// </summary>
        public string ConColType { get; set; }
        /// <summary>
        /// 初始字段名List
        /// </summary>
        public List<string> initColNameList { get; set; }
    }

    /// <summary>
    /// 列权限
    /// </summary>
    public class Result
    {
        /// <summary>
        /// 权限(1可操作)
        /// </summary>
        public int ColPerm { get; set; }
        /// <summary>
        /// 字段
        /// </summary>
        public string FormCol { get; set; }
        /// <summary>
        /// 字段描述
        /// </summary>
        public string FormColDescript { get; set; }
    }

    /// <summary>
    /// 保存数据权限
    /// </summary>
    public class SaveDataPermValue
    {
        /// <summary>
        /// 表单Id
        /// </summary>
        public int FormId { get; set; }
        /// <summary>
        /// 权限描述
        /// </summary>
        public string PermDescribe { get; set; }
        /// <summary>
        /// 权限名
        /// </summary>
        public string PermName { get; set; }
        /// <summary>
        /// 权限成员
        /// </summary>
        public List<SaveDataPermMember> PermMember { get; set; }
        /// <summary>
        /// 权限范围
        /// </summary>
        public List<SaveDataPermRange> PermRange { get; set; }
        /// <summary>
        /// 列权限
        /// </summary>
        public List<PermSingleCol> PermCol { get; set; }
    }

    /// <summary>
    /// 保存的权限成员
    /// </summary>
    public class SaveDataPermMember
    {
        /// <summary>
        /// 成员编码
        /// </summary>
        public string MemberCode { get; set; }
        /// <summary>
        /// 成员类型
        /// </summary>
        public int MemberIdType { get; set; }
    }

    /// <summary>
    /// 保存的权限范围
    /// </summary>
    public class SaveDataPermRange
    {
        /// <summary>
        /// 范围类型(4取参比较)
        /// </summary>
        public int RangeType { get; set; }
        /// <summary>
        /// 范围条件
        /// </summary>
        public List<SaveDataPermRangeContent> RangeContentList { get; set; }
    }

    /// <summary>
    /// 保存的范围条件
    /// </summary>
    public class SaveDataPermRangeContent
    {
        /// <summary>
        /// 匹配类型Id
        /// </summary>
        public int ColMatchId { get; set; }
        /// <summary>
        /// 判断符Id
        /// </summary>
        public int ColOpeId { get; set; }
        /// <summary>
        /// 连接符Id
        /// </summary>
        public int? Connectid { get; set; }
        /// <summary>
        /// 字段Id
        /// </summary>
        public int FormColId { get; set; }
        /// <summary>
        /// 顺序
        /// </summary>
        public int order { get; set; }
        /// <summary>
        /// 值
        /// </summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// 单条权限信息
    /// </summary>
    public class SelectSinglePerm
    {
        /// <summary>
        /// 权限Id
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// 表单Id
        /// </summary>
        public int FormId { get; set; }
        /// <summary>
        /// 权限描述
        /// </summary>
        public string PermDescribe { get; set; }
        /// <summary>
        /// 权限名
        /// </summary>
        public string PermName { get; set; }
        /// <summary>
        /// 列权限
        /// </summary>
        public List<PermSingleCol> PermCol { get; set; }
        /// <summary>
        /// 权限成员
        /// </summary>
        public List<PermSingleMember> PermMember { get; set; }
        /// <summary>
        /// 权限范围
        /// </summary>
        public List<PermSingleRange> PermRange { get; set; }
    }

    /// <summary>
    /// 修改保存的权限信息(与单条权限信息同结构)
    /// </summary>
    public class EditSinglePerm : SelectSinglePerm
    {
    }

    /// <summary>
    /// 单条列权限
    /// </summary>
    public class PermSingleCol
    {
        /// <summary>
        /// Id
        /// </summary>
        public decimal id { get; set; }
        /// <summary>
        /// 可编辑字段Id
        /// </summary>
        public decimal ColId { get; set; }
        /// <summary>
        /// 权限(1可操作)
        /// </summary>
        public int ColPerm { get; set; }
        /// <summary>
        /// 字段描述
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// 单条权限成员
    /// </summary>
    public class PermSingleMember
    {
        /// <summary>
        /// Id
        /// </summary>
        public decimal id { get; set; }
        /// <summary>
        /// 成员编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 成员类型(2人员)
        /// </summary>
        public int IdType { get; set; }
        /// <summary>
        /// 成员名称
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// 单条权限范围
    /// </summary>
    public class PermSingleRange
    {
        /// <summary>
        /// Id
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// 范围类型(4取参比较)
        /// </summary>
        public int RangeType { get; set; }
        /// <summary>
        /// 范围条件
        /// </summary>
        public List<RefPermSingleRangeContent> RangeContentList { get; set; }
    }

    /// <summary>
    /// 单条范围条件
    /// </summary>
    public class RefPermSingleRangeContent
    {
        /// <summary>
        /// Id
        /// </summary>
        public decimal Id { get; set; }
        /// <summary>
        /// 匹配类型Id
        /// </summary>
        public int ColMatchId { get; set; }
        /// <summary>
        /// 判断符Id
        /// </summary>
        public int ColOpeId { get; set; }
        /// <summary>
        /// 连接符Id
        /// </summary>
        public int? Connectid { get; set; }
        /// <summary>
        /// 字段Id
        /// </summary>
        public int FormColId { get; set; }
        /// <summary>
        /// 顺序
        /// </summary>
        public int order { get; set; }
        /// <summary>
        /// 条件字段类型
        /// </summary>
        public string conColType { get; set; }
        /// <summary>
        /// 字段初始数据类型
        /// </summary>
        public string formColInitData { get; set; }
        /// <summary>
        /// 初始字段名List
        /// </summary>
        public List<string> initColNameList { get; set; }
        /// <summary>
        /// 值
        /// </summary>
        public object Value { get; set; }
    }
}
