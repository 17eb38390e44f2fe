// Replacement of the SqlSugar ORM (not served by NuGet here): see README.md, "Stand-ins".
using System;

namespace SqlSugar
{
    /// <summary>
    /// 实体列的映射设置：主键、自增、非数据库列
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsIgnore { get; set; }
    }
}
