// Replacement of the SqlSugar ORM (not served by NuGet here): see README.md, "Stand-ins".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using MySqlConnector;

namespace SqlSugar
{
    /// <summary>
    /// 数据库上下文：查询读出整表后在内存中计算，写入按主键；事务状态按异步流各自保存
    /// </summary>
    public class SugarContext
    {
        readonly string connectionString;
        readonly AsyncLocal<Tran> tran = new AsyncLocal<Tran>();
        class Tran { internal MySqlConnection Conn; internal MySqlTransaction Tx; }

        /// <summary>
        /// Takes a bare connection string, and every command goes through MySqlConnector, so only
        /// MySQL is served. SqlSugar's own SqlSugarClient and SqlSugarScope instead take a
        /// ConnectionConfig that names the database type.
        /// </summary>
        public SugarContext(string connectionString)
        {
            this.connectionString = connectionString;
            Ado = new AdoProvider(this);
        }

        public AdoProvider Ado { get; }

        public ISugarQueryable<T> Queryable<T>() => new Query<T>(new QueryCore(this, typeof(T)));
        public ISugarQueryable<T, T2> Queryable<T, T2>(Expression<Func<T, T2, JoinQueryInfos>> joinExpression) => new Query<T, T2>(QueryCore.Join(this, joinExpression));
        public ISugarQueryable<T, T2> Queryable<T, T2>(Expression<Func<T, T2, object[]>> joinExpression) => new Query<T, T2>(QueryCore.Join(this, joinExpression));
        public ISugarQueryable<T, T2> Queryable<T, T2>(Expression<Func<T, T2, bool>> joinExpression) => new Query<T, T2>(QueryCore.Join(this, joinExpression));
        public ISugarQueryable<T, T2, T3> Queryable<T, T2, T3>(Expression<Func<T, T2, T3, JoinQueryInfos>> joinExpression) => new Query<T, T2, T3>(QueryCore.Join(this, joinExpression));
        public ISugarQueryable<T, T2, T3> Queryable<T, T2, T3>(Expression<Func<T, T2, T3, bool>> joinExpression) => new Query<T, T2, T3>(QueryCore.Join(this, joinExpression));
        public ISugarQueryable<T, T2, T3, T4> Queryable<T, T2, T3, T4>(Expression<Func<T, T2, T3, T4, bool>> joinExpression) => new Query<T, T2, T3, T4>(QueryCore.Join(this, joinExpression));

        public IInsertable<T> Insertable<T>(T insertObj) => new Insertable<T>(this, new List<T> { insertObj });
        public IInsertable<T> Insertable<T>(List<T> insertObjs) => new Insertable<T>(this, insertObjs);
        public IUpdateable<T> Updateable<T>() => new Updateable<T>(this, null);
        public IUpdateable<T> Updateable<T>(T updateObj) => new Updateable<T>(this, new List<T> { updateObj });
        public IUpdateable<T> Updateable<T>(List<T> updateObjs) => new Updateable<T>(this, updateObjs);
        public IDeleteable<T> Deleteable<T>() => new Deleteable<T>(this, null);
        public IDeleteable<T> Deleteable<T>(T deleteObj) => new Deleteable<T>(this, new List<T> { deleteObj });
        public IDeleteable<T> Deleteable<T>(List<T> deleteObjs) => new Deleteable<T>(this, deleteObjs);
        public IStorageable<T> Storageable<T>(T data) => new Storageable<T>(this, new List<T> { data });
        public IStorageable<T> Storageable<T>(List<T> datas) => new Storageable<T>(this, datas);

        public void BeginTran()
        {
            var conn = new MySqlConnection(connectionString);
            conn.Open();
            tran.Value = new Tran { Conn = conn, Tx = conn.BeginTransaction() };
        }

        public void CommitTran() => EndTran(true);

        public void RollbackTran() => EndTran(false);

        void EndTran(bool commit)
        {
            var t = tran.Value;
            if (t == null) return;
            tran.Value = null;
            try { if (commit) t.Tx.Commit(); else t.Tx.Rollback(); }
            finally { t.Conn.Dispose(); }
        }

        /// <summary>
        /// 执行一条 SQL：事务中用事务的连接，否则打开并关闭自己的连接
        /// </summary>
        internal R Execute<R>(string sql, IEnumerable<KeyValuePair<string, object>> parameters, Func<MySqlCommand, R> run)
        {
            var t = tran.Value;
            var conn = t?.Conn ?? new MySqlConnection(connectionString);
            try
            {
                if (t == null) conn.Open();
                using (var cmd = new MySqlCommand(sql, conn, t?.Tx) { CommandTimeout = Ado.CommandTimeOut })
                {
                    foreach (var p in parameters) cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                    return run(cmd);
                }
            }
            finally { if (t == null) conn.Dispose(); }
        }

        internal int Execute(string sql, IEnumerable<KeyValuePair<string, object>> parameters) => Execute(sql, parameters, c => c.ExecuteNonQuery());

        /// <summary>
        /// 读出整张表（表名 = 类名）
        /// </summary>
        internal List<object> Load(Type type) => Execute($"SELECT * FROM `{type.Name}`", new KeyValuePair<string, object>[0], c => Read(c, type));

        internal static List<object> Read(MySqlCommand cmd, Type type)
        {
            var list = new List<object>();
            using (var rd = cmd.ExecuteReader())
            {
                bool scalar = Meta.IsSimple(type);
                var props = scalar ? null : Enumerable.Range(0, rd.FieldCount)
                    .Select(i => Meta.Property(type, rd.GetName(i))).ToArray();
                while (rd.Read())
                {
                    if (scalar) { list.Add(Meta.To(rd.GetValue(0), type)); continue; }
                    var obj = Activator.CreateInstance(type);
                    for (int i = 0; i < props.Length; i++)
                        if (props[i] != null && props[i].CanWrite) props[i].SetValue(obj, Meta.To(rd.GetValue(i), props[i].PropertyType));
                    list.Add(obj);
                }
            }
            return list;
        }
    }

    public class SqlSugarScope : SugarContext
    {
        public SqlSugarScope(string connectionString) : base(connectionString) { }
    }

    public class SqlSugarClient : SugarContext, IDisposable
    {
        public SqlSugarClient(string connectionString) : base(connectionString) { }

        public void Dispose() => RollbackTran();
    }

    /// <summary>
    /// 直接执行 SQL，匿名对象的属性作为 @参数
    /// </summary>
    public class AdoProvider
    {
        readonly SugarContext db;
        internal AdoProvider(SugarContext db) { this.db = db; }

        public int CommandTimeOut { get; set; } = 30;

        public List<T> SqlQuery<T>(string sql, object parameters) => db.Execute(sql, Parameters(parameters), c => SugarContext.Read(c, typeof(T))).Cast<T>().ToList();

        public int ExecuteCommand(string sql, object parameters) => db.Execute(sql, Parameters(parameters));

        static IEnumerable<KeyValuePair<string, object>> Parameters(object parameters) =>
            parameters?.GetType().GetProperties().Select(p => new KeyValuePair<string, object>("@" + p.Name, p.GetValue(parameters))) ?? new KeyValuePair<string, object>[0];
    }

    /// <summary>
    /// 实体的列（非 IsIgnore 的简单类型属性）、主键、自增列，以及库值到属性类型的转换
    /// </summary>
    internal class Meta
    {
        internal PropertyInfo[] Columns, Keys;
        internal PropertyInfo Identity;
        static readonly ConcurrentDictionary<Type, Meta> cache = new ConcurrentDictionary<Type, Meta>();

        internal static Meta Of(Type type) => cache.GetOrAdd(type, t =>
        {
            var cols = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && IsSimple(p.PropertyType) && p.GetCustomAttribute<SugarColumn>()?.IsIgnore != true).ToArray();
            var keys = cols.Where(p => p.GetCustomAttribute<SugarColumn>()?.IsPrimaryKey == true).ToArray();
            if (keys.Length == 0) keys = cols.Where(p => p.Name.Equals("Id", StringComparison.OrdinalIgnoreCase)).ToArray();
            return new Meta { Columns = cols, Keys = keys.Length > 0 ? keys : cols, Identity = cols.FirstOrDefault(p => p.GetCustomAttribute<SugarColumn>()?.IsIdentity == true) };
        });

        /// <summary>
        /// 按名称取属性：先区分大小写，找不到再不区分
        /// </summary>
        internal static PropertyInfo Property(Type type, string name) =>
            type.GetProperty(name) ?? type.GetProperties().FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

        internal static bool IsSimple(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid) || t == typeof(TimeSpan) || t == typeof(byte[]);
        }

        internal static object To(object value, Type type)
        {
            if (value == null || value is DBNull) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsInstanceOfType(value)) return value;
            if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt64(value));
            if (t == typeof(string)) return value is byte[] b ? System.Text.Encoding.UTF8.GetString(b) : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (t == typeof(Guid)) return Guid.Parse(value.ToString());
            if (t == typeof(TimeSpan)) return value is DateTime d ? d.TimeOfDay : TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture);
            if (t == typeof(bool) && value is string s) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 按列名取值组成 WHERE 条件（&lt;=&gt; 使 NULL 也能相等）
        /// </summary>
        internal static string KeyWhere(IEnumerable<PropertyInfo> keys, object entity, List<KeyValuePair<string, object>> ps)
        {
            return string.Join(" AND ", keys.Select(k =>
            {
                ps.Add(new KeyValuePair<string, object>("@k" + ps.Count, k.GetValue(entity)));
                return $"`{k.Name}` <=> @k{ps.Count - 1}";
            }));
        }
    }
}
