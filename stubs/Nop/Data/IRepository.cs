// Stand-in for nopCommerce's Nop.Data.IRepository<T>.
using System.Linq.Expressions;
using Nop.Core;

namespace Nop.Data;

/// <summary>
/// Entity repository
/// </summary>
public partial interface IRepository<T> where T : BaseEntity
{
    /// <summary>
    /// Gets a query over the entities
    /// </summary>
    IQueryable<T> Table { get; }

    Task<T> GetByIdAsync(int? id);

    Task InsertAsync(T entity, bool publishEvent = true);

    Task InsertAsync(IList<T> entities, bool publishEvent = true);

    Task UpdateAsync(T entity, bool publishEvent = true);

    Task UpdateAsync(IList<T> entities, bool publishEvent = true);

    Task DeleteAsync(T entity, bool publishEvent = true);

    /// <summary>
    /// Deletes the entities matching the predicate (no events); returns their number
    /// </summary>
    Task<int> DeleteAsync(Expression<Func<T, bool>> predicate);

    /// <summary>
    /// Deletes all entities
    /// </summary>
    Task TruncateAsync(bool resetIdentity = false);
}
