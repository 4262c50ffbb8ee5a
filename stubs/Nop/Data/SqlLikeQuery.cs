// Stand-in for the database's query semantics over the in-memory lists: a string method called on a null column
// (e.g. listing.Asin.Contains(text)) reads as no match, as it does in SQL, instead of throwing.
using System.Collections;
using System.Linq.Expressions;

namespace Nop.Data;

/// <summary>
/// Runs LINQ-to-objects queries with the null string calls guarded
/// </summary>
public partial class SqlLikeQueryProvider(IQueryProvider inner) : ExpressionVisitor, IQueryProvider
{
    public static IQueryable<T> Over<T>(IEnumerable<T> items)
    {
        var query = items.AsQueryable();
        return new SqlLikeQuery<T>(new SqlLikeQueryProvider(query.Provider), query.Expression);
    }

    public IQueryable CreateQuery(Expression expression) =>
        (IQueryable)Activator.CreateInstance(typeof(SqlLikeQuery<>).MakeGenericType(expression.Type.GetGenericArguments().Last()), this, expression);

    public IQueryable<TElement> CreateQuery<TElement>(Expression expression) => new SqlLikeQuery<TElement>(this, expression);

    public object Execute(Expression expression) => inner.Execute(Visit(expression));

    public TResult Execute<TResult>(Expression expression) => inner.Execute<TResult>(Visit(expression));

    protected override Expression VisitMethodCall(MethodCallExpression node)
    {
        var call = (MethodCallExpression)base.VisitMethodCall(node);
        if (call.Object?.Type != typeof(string) || call.Object is ConstantExpression)
            return call;
        return Expression.Condition(Expression.Equal(call.Object, Expression.Constant(null, typeof(string))), Expression.Default(call.Type), call);
    }
}

/// <summary>
/// A query whose provider is <see cref="SqlLikeQueryProvider"/>
/// </summary>
public partial class SqlLikeQuery<T>(IQueryProvider provider, Expression expression) : IOrderedQueryable<T>
{
    public Type ElementType => typeof(T);
    public Expression Expression => expression;
    public IQueryProvider Provider => provider;
    public IEnumerator<T> GetEnumerator() => provider.Execute<IEnumerable<T>>(expression).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
