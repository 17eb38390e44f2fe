// Replacement of the SqlSugar ORM (not served by NuGet here): see README.md, "Stand-ins".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SqlSugar
{
    /// <summary>
    /// 查询的状态：行为各表实体组成的 object[]；联表、条件、分组、排序在内存中执行
    /// </summary>
    internal class QueryCore
    {
        internal SugarContext Db;
        internal Type[] Types;
        internal List<(int Table, bool Left, Func<object[], bool> On)> Joins = new List<(int, bool, Func<object[], bool>)>();
        internal QueryCore Parent;
        internal Func<object[], object> Projection;
        internal List<Func<object[], bool>> Filters = new List<Func<object[], bool>>();
        internal Func<object[], object> Group;
        internal List<(Func<object[], object> Key, bool Desc)> Orders = new List<(Func<object[], object>, bool)>();
        internal List<Action<System.Collections.IList>> Mappers = new List<Action<System.Collections.IList>>();

        internal QueryCore(SugarContext db, params Type[] types) { Db = db; Types = types; }

        internal QueryCore Clone()
        {
            var c = (QueryCore)MemberwiseClone();
            c.Joins = Joins.ToList(); c.Filters = Filters.ToList(); c.Orders = Orders.ToList(); c.Mappers = Mappers.ToList();
            return c;
        }

        /// <summary>
        /// 由联表表达式建查询：JoinQueryInfos / object[]（联表类型与条件成对）或 bool（内连接，按 &amp;&amp; 拆开尽早过滤）
        /// </summary>
        internal static QueryCore Join(SugarContext db, LambdaExpression e)
        {
            var core = new QueryCore(db, e.Parameters.Select(p => p.Type).ToArray());
            if (e.Body.Type == typeof(bool))
            {
                foreach (var part in Conjuncts(e.Body))
                {
                    var finder = new ParameterFinder();
                    finder.Visit(part);
                    core.Joins.Add((Math.Max(1, e.Parameters.Select((p, i) => finder.Found.Contains(p) ? i : 0).Max()), false, Predicate(Expression.Lambda(part, e.Parameters))));
                }
                return core;
            }
            var items = (e.Body is NewExpression n ? (NewArrayExpression)n.Arguments[0] : (NewArrayExpression)e.Body).Expressions;
            for (int i = 0; i + 1 < items.Count; i += 2)
            {
                var type = (JoinType)Expression.Lambda<Func<object>>(items[i]).Compile()();
                core.Joins.Add((i / 2 + 1, type == JoinType.Left, Predicate(Expression.Lambda(Strip(items[i + 1]), e.Parameters))));
            }
            return core;
        }

        internal static IEnumerable<Expression> Conjuncts(Expression e) =>
            e.NodeType == ExpressionType.AndAlso ? Conjuncts(((BinaryExpression)e).Left).Concat(Conjuncts(((BinaryExpression)e).Right)) : new[] { e };

        internal static Expression Strip(Expression e) => e.NodeType == ExpressionType.Convert ? Strip(((UnaryExpression)e).Operand) : e;

        internal List<object[]> Rows()
        {
            List<object[]> rows;
            if (Parent != null) rows = Parent.Rows().Select(r => new[] { Projection(r) }).ToList();
            else
            {
                // Each table is loaded whole and joined by nested loops in memory, whereas
                // SqlSugar builds one SQL statement and leaves joining, filtering and sorting to
                // the database.
                rows = Db.Load(Types[0]).Select(x => { var r = new object[Types.Length]; r[0] = x; return r; }).ToList();
                for (int k = 1; k < Types.Length; k++)
                {
                    var table = Db.Load(Types[k]);
                    var ons = Joins.Where(j => j.Table == k).ToList();
                    bool left = ons.Any(j => j.Left);
                    var next = new List<object[]>();
                    foreach (var r in rows)
                    {
                        bool matched = false;
                        foreach (var x in table)
                        {
                            r[k] = x;
                            if (ons.All(j => j.On(r))) { next.Add((object[])r.Clone()); matched = true; }
                        }
                        r[k] = null;
                        if (!matched && left) next.Add(r);
                    }
                    rows = next;
                }
            }
            IEnumerable<object[]> result = rows.Where(r => Filters.All(f => f(r)));
            // Grouping keeps the first row of each key and drops the rest, whereas SqlSugar adds a
            // GROUP BY clause and lets the database form the groups.
            if (Group != null) result = result.GroupBy(Group).Select(g => g.First());
            IOrderedEnumerable<object[]> ordered = null;
            foreach (var (key, desc) in Orders)
                ordered = ordered == null ? (desc ? result.OrderByDescending(key) : result.OrderBy(key))
                                          : (desc ? ordered.ThenByDescending(key) : ordered.ThenBy(key));
            return (ordered ?? result).ToList();
        }

        /// <summary>
        /// 把 lambda 的各参数换成 row[i]，编译为作用于 object[] 行的委托；nullSafe 时穿过 null 的取值得到默认值
        /// </summary>
        internal static Func<object[], R> Compile<R>(LambdaExpression e, bool nullSafe)
        {
            var row = Expression.Parameter(typeof(object[]), "row");
            var map = e.Parameters.Select((p, i) => (p, (Expression)Expression.Convert(Expression.ArrayIndex(row, Expression.Constant(i)), p.Type)))
                .ToDictionary(x => x.p, x => x.Item2);
            var body = new ParameterBinder(map).Visit(e.Body);
            if (nullSafe) body = new NullSafe().Visit(body);
            if (body.Type != typeof(R)) body = Expression.Convert(body, typeof(R));
            return Expression.Lambda<Func<object[], R>>(body, row).Compile();
        }

        /// <summary>
        /// 条件：穿过 null 的条件如同 SQL 的 NULL，视为不成立；转换不了的值(如Convert.ToInt64("abc"))同样不成立
        /// </summary>
        internal static Func<object[], bool> Predicate(LambdaExpression e)
        {
            var f = Compile<bool>(e, false);
            return r =>
            {
                try { return f(r); }
                catch (NullReferenceException) { return false; }
                catch (InvalidOperationException) { return false; }
                catch (ArgumentNullException) { return false; }
                catch (FormatException) { return false; }
            };
        }

        /// <summary>
        /// new { it.A, it.B } 或 it.A 中的列名
        /// </summary>
        internal static List<string> Names(LambdaExpression e)
        {
            var body = Strip(e.Body);
            if (body is NewExpression n) return n.Arguments.Select(a => ((MemberExpression)Strip(a)).Member.Name).ToList();
            return new List<string> { ((MemberExpression)body).Member.Name };
        }

        class ParameterBinder : ExpressionVisitor
        {
            readonly Dictionary<ParameterExpression, Expression> map;
            internal ParameterBinder(Dictionary<ParameterExpression, Expression> map) { this.map = map; }
            protected override Expression VisitParameter(ParameterExpression p) => map.TryGetValue(p, out var e) ? e : p;
        }

        class ParameterFinder : ExpressionVisitor
        {
            internal HashSet<ParameterExpression> Found = new HashSet<ParameterExpression>();
            protected override Expression VisitParameter(ParameterExpression p) { Found.Add(p); return p; }
        }

        /// <summary>
        /// 取成员、调实例方法、取 Nullable.Value 或转成非空类型时，对象为 null 则得到结果类型的默认值
        /// </summary>
        class NullSafe : ExpressionVisitor
        {
            protected override Expression VisitMember(MemberExpression m)
            {
                if (m.Expression == null) return m;
                if (IsNullable(m.Expression.Type) && m.Member.Name == "Value") return HasValue(Visit(m.Expression), n => Expression.Property(n, "Value"), m.Type);
                return Guard(m.Expression, o => Expression.MakeMemberAccess(o, m.Member), m.Type);
            }

            protected override Expression VisitMethodCall(MethodCallExpression m) =>
                m.Object == null ? base.VisitMethodCall(m) : Guard(m.Object, o => Expression.Call(o, m.Method, m.Arguments.Select(Visit)), m.Type);

            protected override Expression VisitUnary(UnaryExpression u) =>
                u.NodeType == ExpressionType.Convert && IsNullable(u.Operand.Type) && u.Type.IsValueType && !IsNullable(u.Type)
                    ? HasValue(Visit(u.Operand), n => Expression.Convert(n, u.Type), u.Type) : base.VisitUnary(u);

            /// <summary>
            /// obj 为 n.Value 时按 n.HasValue，obj 为引用时按 obj != null，决定调用 make 或取默认值
            /// </summary>
            Expression Guard(Expression obj, Func<Expression, Expression> make, Type type)
            {
                if (obj is MemberExpression v && v.Member.Name == "Value" && v.Expression != null && IsNullable(v.Expression.Type))
                    return HasValue(Visit(v.Expression), n => make(Expression.Property(n, "Value")), type);
                var o = Visit(obj);
                if (o.Type.IsValueType || o is ConstantExpression) return make(o);
                return Expression.Condition(Expression.Equal(o, Expression.Constant(null, o.Type)), Expression.Default(type), make(o));
            }

            static Expression HasValue(Expression n, Func<Expression, Expression> make, Type type) =>
                Expression.Condition(Expression.Property(n, "HasValue"), make(n), Expression.Default(type));

            static bool IsNullable(Type t) => Nullable.GetUnderlyingType(t) != null;
        }
    }
}
