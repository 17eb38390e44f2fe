// Replacement of the SqlSugar ORM (not served by NuGet here): see README.md, "Stand-ins".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SqlSugar
{
    /// <summary>
    /// 插入：除自增列外的全部列，自增值写回实体并返回
    /// </summary>
    internal class Insertable<T> : IInsertable<T>
    {
        readonly SugarContext db;
        readonly List<T> items;
        internal Insertable(SugarContext db, List<T> items) { this.db = db; this.items = items; }

        public int ExecuteCommand() => items.Sum(x => Insert(x).Rows);
        public int ExecuteReturnIdentity() => (int)ExecuteReturnBigIdentity();
        public long ExecuteReturnBigIdentity()
        {
            long id = 0;
            foreach (var item in items) id = Insert(item).Id;
            return id;
        }

        (int Rows, long Id) Insert(T item)
        {
            var meta = Meta.Of(typeof(T));
            var cols = meta.Columns.Where(p => p != meta.Identity).ToList();
            var ps = cols.Select((p, i) => new KeyValuePair<string, object>("@p" + i, p.GetValue(item))).ToList();
            var sql = $"INSERT INTO `{typeof(T).Name}` ({string.Join(",", cols.Select(p => $"`{p.Name}`"))}) VALUES ({string.Join(",", ps.Select(p => p.Key))})";
            var result = db.Execute(sql, ps, c => (c.ExecuteNonQuery(), c.LastInsertedId));
            // This stores the new auto-increment value back into the entity on every insert,
            // ExecuteCommand included. In SqlSugar, ExecuteCommand leaves the entity unchanged,
            // and only ExecuteCommandIdentityIntoEntity writes the identity back.
            meta.Identity?.SetValue(item, Meta.To(result.LastInsertedId, meta.Identity.PropertyType));
            return result;
        }
    }

    /// <summary>
    /// 更新：无 Where 时按主键更新给定实体；有 Where 时读出满足条件的行，按主键逐行更新
    /// </summary>
    internal class Updateable<T> : IUpdateable<T>
    {
        readonly SugarContext db;
        readonly List<T> items;
        List<string> only;
        readonly List<(string Column, Func<object[], object> Value)> sets = new List<(string, Func<object[], object>)>();
        Func<object[], bool> where;
        internal Updateable(SugarContext db, List<T> items) { this.db = db; this.items = items; }

        public IUpdateable<T> SetColumns(Expression<Func<T, T>> columns)
        {
            var get = QueryCore.Compile<T>(columns, false);
            foreach (var b in ((MemberInitExpression)columns.Body).Bindings)
            {
                var prop = typeof(T).GetProperty(b.Member.Name);
                sets.Add((b.Member.Name, r => prop.GetValue(get(r))));
            }
            return this;
        }

        public IUpdateable<T> SetColumns(Expression<Func<T, bool>> columns)
        {
            foreach (BinaryExpression part in QueryCore.Conjuncts(columns.Body))
                sets.Add((((MemberExpression)QueryCore.Strip(part.Left)).Member.Name, QueryCore.Compile<object>(Expression.Lambda(part.Right, columns.Parameters), false)));
            return this;
        }

        public IUpdateable<T> UpdateColumns(Expression<Func<T, object>> columns) { only = QueryCore.Names(columns); return this; }
        public IUpdateable<T> Where(Expression<Func<T, bool>> expression) { where = QueryCore.Predicate(expression); return this; }

        public int ExecuteCommand()
        {
            var meta = Meta.Of(typeof(T));
            // SqlSugar sends a single UPDATE whose WHERE clause is the translated expression. Here
            // the whole table is read and each row is tested in memory, then one UPDATE is sent
            // per matching row, keyed by its primary key.
            var targets = where == null ? items : db.Load(typeof(T)).Cast<T>().Where(x => where(new object[] { x })).ToList();
            int count = 0;
            foreach (var row in targets)
            {
                var source = where != null && items != null ? items[0] : row;
                var values = sets.Count > 0 ? sets.Select(s => (s.Column, s.Value(new object[] { row })))
                    : meta.Columns.Where(p => !meta.Keys.Contains(p) && (only == null || only.Contains(p.Name))).Select(p => (p.Name, p.GetValue(source)));
                var ps = new List<KeyValuePair<string, object>>();
                var set = string.Join(",", values.Select(v => { ps.Add(new KeyValuePair<string, object>("@v" + ps.Count, v.Item2)); return $"`{v.Item1}`=@v{ps.Count - 1}"; }).ToList());
                count += db.Execute($"UPDATE `{typeof(T).Name}` SET {set} WHERE {Meta.KeyWhere(meta.Keys, row, ps)}", ps);
            }
            return count;
        }
    }

    /// <summary>
    /// 删除：给定实体按主键；Where 时读出满足条件的行按主键删除
    /// </summary>
    internal class Deleteable<T> : IDeleteable<T>
    {
        readonly SugarContext db;
        readonly List<T> items;
        Func<object[], bool> where;
        internal Deleteable(SugarContext db, List<T> items) { this.db = db; this.items = items; }

        public IDeleteable<T> Where(Expression<Func<T, bool>> expression) { where = QueryCore.Predicate(expression); return this; }

        public int ExecuteCommand()
        {
            var meta = Meta.Of(typeof(T));
            // This works the same way as the update: every row is tested in memory and matches are
            // deleted one by one by key, rather than with a single DELETE statement. The result is
            // the sum of the per-row counts.
            var targets = where == null ? items : db.Load(typeof(T)).Cast<T>().Where(x => where(new object[] { x })).ToList();
            return targets.Sum(row =>
            {
                var ps = new List<KeyValuePair<string, object>>();
                return db.Execute($"DELETE FROM `{typeof(T).Name}` WHERE {Meta.KeyWhere(meta.Keys, row, ps)}", ps);
            });
        }
    }

    /// <summary>
    /// 存在则不插入：按 WhereColumns（默认主键）比较库中已有的行
    /// </summary>
    internal class Storageable<T> : IStorageable<T>
    {
        readonly SugarContext db;
        readonly List<T> items;
        List<string> columns;
        internal Storageable(SugarContext db, List<T> items) { this.db = db; this.items = items; }

        public IStorageable<T> WhereColumns(Expression<Func<T, object>> columns) { this.columns = QueryCore.Names(columns); return this; }

        public StorageableResult<T> ToStorage()
        {
            var props = columns?.Select(c => typeof(T).GetProperty(c)).ToArray() ?? Meta.Of(typeof(T)).Keys;
            var existing = db.Load(typeof(T));
            var inserts = items.Where(x => !existing.Any(e => props.All(p => Equals(p.GetValue(e), p.GetValue(x))))).ToList();
            return new StorageableResult<T> { AsInsertable = new Insertable<T>(db, inserts) };
        }
    }
}
