// Replacement of the SqlSugar ORM (not served by NuGet here): see README.md, "Stand-ins".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SqlSugar
{
    public enum OrderByType { Asc, Desc }
    public enum JoinType { Inner, Left, Right }
    public enum WhereType { And, Or }
    public enum ConditionalType { Equal, Like, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual, In, NotIn, LikeLeft, LikeRight, NoEqual, IsNullOrEmpty, IsNot, NoLike }

    /// <summary>
    /// 联表条件：依次为 JoinType 与连接条件
    /// </summary>
    public class JoinQueryInfos
    {
        public JoinQueryInfos(params object[] joinTypeAndOn) { }
    }

    public static class SqlWith
    {
        public const string NoLock = "WITH(NOLOCK) ";
    }

    public interface IConditionalModel { }

    /// <summary>
    /// 动态条件：字段名、比较方式、值（In/NotIn 为逗号分隔的值）
    /// </summary>
    public class ConditionalModel : IConditionalModel
    {
        public string FieldName { get; set; }
        public ConditionalType ConditionalType { get; set; }
        public string FieldValue { get; set; }
    }

    /// <summary>
    /// 一组带括号的动态条件，各项按 WhereType 连接；第一项的 WhereType 决定本组与前面条件的连接
    /// </summary>
    public class ConditionalCollections : IConditionalModel
    {
        public List<KeyValuePair<WhereType, ConditionalModel>> ConditionalList { get; set; }
    }

    /// <summary>
    /// 表达式中可用的函数，在内存中按 .NET 方式执行
    /// </summary>
    public static class SqlFunc
    {
        /// <summary>
        /// SqlSugar's SqlFunc methods throw NotSupportedException when called directly, since they
        /// are only meant to be translated into SQL inside expressions. These run as ordinary .NET
        /// code, so a direct call returns a value; for example, ToDecimal("2.5") gives 2.5m.
        /// </summary>
        public static DateTime ToDate(object value) => Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        public static string MergeString(params string[] values) => string.Concat(values);
        public static string ToString(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
        public static decimal ToDecimal(object value) => Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        public static bool HasValue(object value) => value != null && !"".Equals(value);
        public static bool DateIsSame(DateTime? date1, DateTime date2) => date1.HasValue && date1.Value.Date == date2.Date;
    }

    public static class EnumerableExtensions
    {
        public static IEnumerable<T> WhereIF<T>(this IEnumerable<T> source, bool isWhere, Func<T, bool> predicate) => isWhere ? source.Where(predicate) : source;
    }

    /// <summary>
    /// 动态条件在内存中的求值：外层各项以 AND 连接，首项为 Or 的条件组以 OR 连接（AND 优先，同 SQL）
    /// </summary>
    internal static class Conditions
    {
        internal static Func<object, bool> Build(List<IConditionalModel> models) =>
            Join(models.Select(m => m is ConditionalCollections c
                ? (c.ConditionalList.Count > 0 && c.ConditionalList[0].Key == WhereType.Or, Join(c.ConditionalList.Select(p => (p.Key == WhereType.Or, Test(p.Value))).ToList()))
                : (false, Test((ConditionalModel)m))).ToList());

        static Func<object, bool> Join(List<(bool Or, Func<object, bool> Test)> items) => x =>
        {
            bool result = false, term = true;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Or && i > 0) { result |= term; term = true; }
                term = term && items[i].Test(x);
            }
            return result || term;
        };

        static Func<object, bool> Test(ConditionalModel m) => x =>
        {
            object v = Meta.Property(x.GetType(), m.FieldName)?.GetValue(x);
            string s = m.FieldValue ?? "", vs = Convert.ToString(v is bool b ? (b ? 1 : 0) : v, CultureInfo.InvariantCulture);
            if (m.ConditionalType == ConditionalType.IsNullOrEmpty) return v == null || vs == "";
            if (v == null) return false;
            switch (m.ConditionalType)
            {
                case ConditionalType.Equal: return Compare(v, s) == 0;
                case ConditionalType.Like: return vs.Contains(s, StringComparison.OrdinalIgnoreCase);
                case ConditionalType.NoLike: return !vs.Contains(s, StringComparison.OrdinalIgnoreCase);
                case ConditionalType.LikeLeft: return vs.StartsWith(s, StringComparison.OrdinalIgnoreCase);
                case ConditionalType.LikeRight: return vs.EndsWith(s, StringComparison.OrdinalIgnoreCase);
                case ConditionalType.GreaterThan: return Compare(v, s) > 0;
                case ConditionalType.GreaterThanOrEqual: return Compare(v, s) >= 0;
                case ConditionalType.LessThan: return Compare(v, s) < 0;
                case ConditionalType.LessThanOrEqual: return Compare(v, s) <= 0;
                case ConditionalType.In: return s.Split(',').Any(p => Compare(v, p) == 0);
                case ConditionalType.NotIn: return !s.Split(',').Any(p => Compare(v, p) == 0);
                case ConditionalType.IsNot: return m.FieldValue == null || Compare(v, s) != 0;
                default: return Compare(v, s) != 0; // NoEqual
            }
        };

        /// <summary>
        /// 比较列值与条件值：日期按日期、两者皆为数字按数字，否则按字符串（不区分大小写）
        /// </summary>
        static int Compare(object v, string s)
        {
            if (v is DateTime d && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var sd)) return d.CompareTo(sd);
            if (bool.TryParse(s, out var sb)) s = sb ? "1" : "0";
            string vs = Convert.ToString(v is bool b ? (b ? 1 : 0) : v, CultureInfo.InvariantCulture);
            if (decimal.TryParse(vs, NumberStyles.Any, CultureInfo.InvariantCulture, out var a) && decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var c)) return a.CompareTo(c);
            return string.Compare(vs, s, StringComparison.OrdinalIgnoreCase);
        }
    }
}
