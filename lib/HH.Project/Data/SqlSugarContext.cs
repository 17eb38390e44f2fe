/*
 * Each instance builds a new SqlSugarClient from AllCore.ConnectionString, as set by Load.
 */
using HH.Dingtalk.Core;
using SqlSugar;

namespace HH.Project.Data
{
    /// <summary>
    /// 数据库上下文：每次new一个独立连接，用完释放
    /// </summary>
    public class SqlSugarContext
    {
        public SqlSugarClient DbContext { get; } = new SqlSugarClient(AllCore.ConnectionString);
    }
}
