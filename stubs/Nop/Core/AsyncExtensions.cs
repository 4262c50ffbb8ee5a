// Stand-in for nopCommerce's async query extensions (ToListAsync, FirstOrDefaultAsync, CountAsync, ToPagedListAsync) over in-memory queries.
using System.Linq.Expressions;

namespace Nop.Core;

/// <summary>
/// Async extensions of IQueryable over in-memory data
/// </summary>
public static partial class AsyncIQueryableExtensions
{
    public static Task<List<T>> ToListAsync<T>(this IQueryable<T> source) => Task.FromResult(source.ToList());

    public static Task<T> FirstOrDefaultAsync<T>(this IQueryable<T> source) => Task.FromResult(source.FirstOrDefault());

    public static Task<T> FirstOrDefaultAsync<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate) =>
        Task.FromResult(source.FirstOrDefault(predicate));

    public static Task<int> CountAsync<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate) =>
        Task.FromResult(source.Count(predicate));

    /// <summary>
    /// Gets a page of the query
    /// </summary>
    public static Task<IPagedList<T>> ToPagedListAsync<T>(this IQueryable<T> source, int pageIndex, int pageSize, bool getOnlyTotalCount = false)
    {
        var count = source.Count();
        var items = getOnlyTotalCount ? new List<T>() : source.Skip(pageIndex * pageSize).Take(pageSize).ToList();
        return Task.FromResult<IPagedList<T>>(new PagedList<T>(items, pageIndex, pageSize, count));
    }
}
