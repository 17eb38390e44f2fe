// Replacement of the SqlSugar ORM (not served by NuGet here): see README.md, "Stand-ins".
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SqlSugar
{
    /// <summary>
    /// 查询：条件等方法修改本查询并返回它本身，Clone 复制一份
    /// </summary>
    public interface ISugarQueryable<T>
    {
        /// <summary>
        /// Only part of SqlSugar's ISugarQueryable is declared here; members of the real interface
        /// such as Any, Take, Skip or ToListAsync are absent, so code calling them builds against
        /// SqlSugar but not against this stub.
        /// </summary>
        ISugarQueryable<T> Where(Expression<Func<T, bool>> expression);
        ISugarQueryable<T> Where(List<IConditionalModel> conditionalModels);
        ISugarQueryable<T> WhereIF(bool isWhere, Expression<Func<T, bool>> expression);
        ISugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc);
        ISugarQueryable<T> GroupBy(Expression<Func<T, object>> expression);
        ISugarQueryable<T> With(string withString);
        ISugarQueryable<T> Clone();
        ISugarQueryable<T> Mapper<TChild>(Expression<Func<T, List<TChild>>> mapperObject, Expression<Func<T, object>> mapperField);
        ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression);
        ISugarQueryable<T, T2> LeftJoin<T2>(Expression<Func<T, T2, bool>> joinExpression);
        List<T> ToList();
        List<T> ToPageList(int pageIndex, int pageSize, ref int totalNumber);
        T First();
        T First(Expression<Func<T, bool>> expression);
        int Count();
    }

    public interface ISugarQueryable<T, T2> : ISugarQueryable<T>
    {
        new ISugarQueryable<T, T2> Where(Expression<Func<T, bool>> expression);
        ISugarQueryable<T, T2> Where(Expression<Func<T, T2, bool>> expression);
        ISugarQueryable<T, T2> WhereIF(bool isWhere, Expression<Func<T, T2, bool>> expression);
        ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, TResult>> expression);
        ISugarQueryable<T, T2, T3> LeftJoin<T3>(Expression<Func<T, T2, T3, bool>> joinExpression);
    }

    public interface ISugarQueryable<T, T2, T3> : ISugarQueryable<T>
    {
        new ISugarQueryable<T, T2, T3> Where(Expression<Func<T, bool>> expression);
        ISugarQueryable<T, T2, T3> Where(Expression<Func<T, T2, T3, bool>> expression);
        ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, T3, TResult>> expression);
        ISugarQueryable<T, T2, T3, T4> LeftJoin<T4>(Expression<Func<T, T2, T3, T4, bool>> joinExpression);
    }

    public interface ISugarQueryable<T, T2, T3, T4> : ISugarQueryable<T>
    {
        new ISugarQueryable<T, T2, T3, T4> Where(Expression<Func<T, bool>> expression);
        ISugarQueryable<T, T2, T3, T4> Where(Expression<Func<T, T2, T3, T4, bool>> expression);
        ISugarQueryable<T, T2, T3, T4> WhereIF(bool isWhere, Expression<Func<T, T2, T3, T4, bool>> expression);
        ISugarQueryable<T, T2, T3, T4> OrderBy(Expression<Func<T, T2, T3, T4, object>> expression, OrderByType type = OrderByType.Asc);
        ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, T3, T4, TResult>> expression);
    }

    public interface IInsertable<T>
    {
        int ExecuteCommand();
        int ExecuteReturnIdentity();
        long ExecuteReturnBigIdentity();
    }

    public interface IUpdateable<T>
    {
        IUpdateable<T> SetColumns(Expression<Func<T, T>> columns);
        IUpdateable<T> SetColumns(Expression<Func<T, bool>> columns);
        IUpdateable<T> UpdateColumns(Expression<Func<T, object>> columns);
        IUpdateable<T> Where(Expression<Func<T, bool>> expression);
        int ExecuteCommand();
    }

    public interface IDeleteable<T>
    {
        IDeleteable<T> Where(Expression<Func<T, bool>> expression);
        int ExecuteCommand();
    }

    public interface IStorageable<T>
    {
        IStorageable<T> WhereColumns(Expression<Func<T, object>> columns);
        StorageableResult<T> ToStorage();
    }

    /// <summary>
    /// Storageable 的结果：AsInsertable 只含库中尚无（按 WhereColumns 比较）的行
    /// </summary>
    public class StorageableResult<T>
    {
        public IInsertable<T> AsInsertable { get; set; }
    }
}
