// Stand-in for nopCommerce's EntityRepository<T>: keeps the entities of one type in a list in memory; soft-deleted entities are marked, not removed.
using System.Linq.Expressions;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Events;
using Nop.Services.Events;

namespace Nop.Data;

/// <summary>
/// In-memory entity repository
/// </summary>
public partial class MemoryRepository<T>(IEventPublisher eventPublisher) : IRepository<T> where T : BaseEntity
{
    #region Fields

    protected readonly IEventPublisher _eventPublisher = eventPublisher;
    protected readonly List<T> _items = new();
    protected readonly object _lock = new();
    protected int _lastId;

    #endregion

    #region Methods

    /// <summary>
    /// Gets a query over a snapshot of the entities
    /// </summary>
    public virtual IQueryable<T> Table
    {
        get
        {
            lock (_lock)
                return SqlLikeQueryProvider.Over(_items.ToList());
        }
    }

    public virtual Task<T> GetByIdAsync(int? id)
    {
        lock (_lock)
            return Task.FromResult(id is > 0 ? _items.FirstOrDefault(item => item.Id == id) : null);
    }

    public virtual async Task InsertAsync(T entity, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entity);

        lock (_lock)
        {
            entity.Id = ++_lastId;
            _items.Add(entity);
        }

        if (publishEvent)
            await _eventPublisher.PublishAsync(new EntityInsertedEvent<T>(entity));
    }

    public virtual async Task InsertAsync(IList<T> entities, bool publishEvent = true)
    {
        foreach (var entity in entities)
            await InsertAsync(entity, publishEvent);
    }

    public virtual async Task UpdateAsync(T entity, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entity);

        lock (_lock)
        {
            var index = _items.FindIndex(item => item.Id == entity.Id);
            // nopCommerce's repository does not throw when no row has the Id, but this stub does.
            if (index < 0)
                throw new InvalidOperationException($"{typeof(T).Name} #{entity.Id} not found");
            _items[index] = entity;
        }

        if (publishEvent)
            await _eventPublisher.PublishAsync(new EntityUpdatedEvent<T>(entity));
    }

    public virtual async Task UpdateAsync(IList<T> entities, bool publishEvent = true)
    {
        foreach (var entity in entities)
            await UpdateAsync(entity, publishEvent);
    }

    public virtual async Task DeleteAsync(T entity, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entity);

        if (entity is ISoftDeletedEntity softDeletedEntity)
        {
            softDeletedEntity.Deleted = true;
            await UpdateAsync(entity, false);
        }
        else
            lock (_lock)
                _items.RemoveAll(item => item.Id == entity.Id);

        if (publishEvent)
            await _eventPublisher.PublishAsync(new EntityDeletedEvent<T>(entity));
    }

    public virtual Task<int> DeleteAsync(Expression<Func<T, bool>> predicate)
    {
        var match = predicate.Compile();
        lock (_lock)
            return Task.FromResult(_items.RemoveAll(item => match(item)));
    }

    public virtual Task TruncateAsync(bool resetIdentity = false)
    {
        lock (_lock)
        {
            _items.Clear();
            if (resetIdentity)
                _lastId = 0;
        }

        return Task.CompletedTask;
    }

    #endregion
}
