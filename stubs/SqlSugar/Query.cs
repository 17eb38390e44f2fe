// Replacement of the SqlSugar ORM (not served by NuGet here): see README.md, "Stand-ins".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar
{
    internal class Query<T> : ISugarQueryable<T>
    {
        internal readonly QueryCore Core;
        internal Query(QueryCore core) { Core = core; }

        public ISugarQueryable<T> Where(Expression<Func<T, bool>> expression) { Core.Filters.Add(QueryCore.Predicate(expression)); return this; }
        public ISugarQueryable<T> Where(List<IConditionalModel> conditionalModels)
        {
            if (conditionalModels.Count > 0) { var test = Conditions.Build(conditionalModels); Core.Filters.Add(r => test(r[0])); }
            return this;
        }
        public ISugarQueryable<T> WhereIF(bool isWhere, Expression<Func<T, bool>> expression) => isWhere ? Where(expression) : this;
        public ISugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc) { Core.Orders.Add((QueryCore.Compile<object>(expression, true), type == OrderByType.Desc)); return this; }
        public ISugarQueryable<T> GroupBy(Expression<Func<T, object>> expression) { Core.Group = QueryCore.Compile<object>(expression, true); return this; }
        /// <summary>
        /// The hint is dropped and the query is left unchanged. SqlSugar puts the hint into the SQL
        /// it builds, for example WITH(NOLOCK) on SQL Server for SqlWith.NoLock.
        /// </summary>
        public ISugarQueryable<T> With(string withString) => this;
        public ISugarQueryable<T> Clone() => new Query<T>(Core.Clone());
        public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression) => Project<TResult>(expression);
        public ISugarQueryable<T, T2> LeftJoin<T2>(Expression<Func<T, T2, bool>> joinExpression) => new Query<T, T2>(AddJoin(joinExpression));

        /// <summary>
        /// 一对多填充：子表中 子.字段 等于 本实体主键 的行放入列表属性
        /// </summary>
        public ISugarQueryable<T> Mapper<TChild>(Expression<Func<T, List<TChild>>> mapperObject, Expression<Func<T, object>> mapperField)
        {
            var list = (PropertyInfo)((MemberExpression)mapperObject.Body).Member;
            var field = (PropertyInfo)((MemberExpression)QueryCore.Strip(mapperField.Body)).Member;
            var key = Meta.Of(typeof(T)).Keys[0];
            Core.Mappers.Add(items =>
            {
                var children = Core.Db.Load(typeof(TChild)).Cast<TChild>().ToList();
                foreach (T item in items)
                {
                    string id = Convert.ToString(key.GetValue(item), CultureInfo.InvariantCulture);
                    list.SetValue(item, children.Where(c => Convert.ToString(field.GetValue(c), CultureInfo.InvariantCulture) == id).ToList());
                }
            });
            return this;
        }

        public List<T> ToList() => Result(Core.Rows());
        /// <summary>
        /// Every matching row is built and counted before paging in memory, whereas SqlSugar runs a
        /// count query and a paged SQL query.
        /// </summary>
        public List<T> ToPageList(int pageIndex, int pageSize, ref int totalNumber)
        {
            var rows = Core.Rows();
            totalNumber = rows.Count;
            return Result(rows.Skip((pageIndex - 1) * pageSize).Take(pageSize));
        }
        public T First() => Result(Core.Rows().Take(1)).FirstOrDefault();
        public T First(Expression<Func<T, bool>> expression)
        {
            var test = QueryCore.Predicate(expression);
            return Result(Core.Rows().Where(test).Take(1)).FirstOrDefault();
        }
        public int Count() => Core.Rows().Count;

        List<T> Result(IEnumerable<object[]> rows)
        {
            var list = rows.Select(r => (T)r[0]).ToList();
            foreach (var mapper in Core.Mappers) mapper(list);
            return list;
        }

        internal ISugarQueryable<TResult> Project<TResult>(LambdaExpression expression) =>
            new Query<TResult>(new QueryCore(Core.Db) { Parent = Core.Clone(), Projection = QueryCore.Compile<object>(expression, true) });

        internal QueryCore AddJoin(LambdaExpression on)
        {
            Core.Types = Core.Types.Concat(new[] { on.Parameters.Last().Type }).ToArray();
            Core.Joins.Add((Core.Types.Length - 1, true, QueryCore.Predicate(on)));
            return Core;
        }

        internal void Filter(LambdaExpression expression) => Core.Filters.Add(QueryCore.Predicate(expression));
    }

    internal class Query<T, T2> : Query<T>, ISugarQueryable<T, T2>
    {
        internal Query(QueryCore core) : base(core) { }
        public new ISugarQueryable<T, T2> Where(Expression<Func<T, bool>> expression) { Filter(expression); return this; }
        public ISugarQueryable<T, T2> Where(Expression<Func<T, T2, bool>> expression) { Filter(expression); return this; }
        public ISugarQueryable<T, T2> WhereIF(bool isWhere, Expression<Func<T, T2, bool>> expression) => isWhere ? Where(expression) : this;
        public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, TResult>> expression) => Project<TResult>(expression);
        public ISugarQueryable<T, T2, T3> LeftJoin<T3>(Expression<Func<T, T2, T3, bool>> joinExpression) => new Query<T, T2, T3>(AddJoin(joinExpression));
    }

    internal class Query<T, T2, T3> : Query<T>, ISugarQueryable<T, T2, T3>
    {
        internal Query(QueryCore core) : base(core) { }
        public new ISugarQueryable<T, T2, T3> Where(Expression<Func<T, bool>> expression) { Filter(expression); return this; }
        public ISugarQueryable<T, T2, T3> Where(Expression<Func<T, T2, T3, bool>> expression) { Filter(expression); return this; }
        public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, T3, TResult>> expression) => Project<TResult>(expression);
        public ISugarQueryable<T, T2, T3, T4> LeftJoin<T4>(Expression<Func<T, T2, T3, T4, bool>> joinExpression) => new Query<T, T2, T3, T4>(AddJoin(joinExpression));
    }

    internal class Query<T, T2, T3, T4> : Query<T>, ISugarQueryable<T, T2, T3, T4>
    {
        internal Query(QueryCore core) : base(core) { }
        public new ISugarQueryable<T, T2, T3, T4> Where(Expression<Func<T, bool>> expression) { Filter(expression); return this; }
        public ISugarQueryable<T, T2, T3, T4> Where(Expression<Func<T, T2, T3, T4, bool>> expression) { Filter(expression); return this; }
        public ISugarQueryable<T, T2, T3, T4> WhereIF(bool isWhere, Expression<Func<T, T2, T3, T4, bool>> expression) => isWhere ? Where(expression) : this;
        public ISugarQueryable<T, T2, T3, T4> OrderBy(Expression<Func<T, T2, T3, T4, object>> expression, OrderByType type = OrderByType.Asc)
        {
            Core.Orders.Add((QueryCore.Compile<object>(expression, true), type == OrderByType.Desc));
            return this;
        }
        public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, T3, T4, TResult>> expression) => Project<TResult>(expression);
    }
}
