// Stand-in for nopCommerce's entity events (Nop.Core.Events).
namespace Nop.Core.Events;

/// <summary>
/// An entity was inserted
/// </summary>
public partial class EntityInsertedEvent<T>(T entity) where T : BaseEntity
{
    public T Entity { get; } = entity;
}

/// <summary>
/// An entity was updated
/// </summary>
public partial class EntityUpdatedEvent<T>(T entity) where T : BaseEntity
{
    public T Entity { get; } = entity;
}

/// <summary>
/// An entity was deleted
/// </summary>
public partial class EntityDeletedEvent<T>(T entity) where T : BaseEntity
{
    public T Entity { get; } = entity;
}
