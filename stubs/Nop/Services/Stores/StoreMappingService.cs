// Stand-in for nopCommerce's Nop.Services.Stores.IStoreMappingService / StoreMappingService (in memory, over IRepository).
using Nop.Core;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Stores;

/// <summary>
/// Store mapping service
/// </summary>
public partial interface IStoreMappingService
{
    Task<IQueryable<TEntity>> ApplyStoreMapping<TEntity>(IQueryable<TEntity> query, int storeId) where TEntity : BaseEntity, IStoreMappingSupported;
    Task<bool> AuthorizeAsync<TEntity>(TEntity entity, int storeId) where TEntity : BaseEntity, IStoreMappingSupported;
}

/// <summary>
/// An entity limited to stores is available only in the stores it is mapped to
/// </summary>
public partial class StoreMappingService : IStoreMappingService
{
    protected readonly IRepository<StoreMapping> _storeMappingRepository;

    public StoreMappingService(IRepository<StoreMapping> storeMappingRepository)
    {
        _storeMappingRepository = storeMappingRepository;
    }

    /// <summary>
    /// Filters the query to the entities available in the store (all when storeId is 0)
    /// </summary>
    public virtual Task<IQueryable<TEntity>> ApplyStoreMapping<TEntity>(IQueryable<TEntity> query, int storeId)
        where TEntity : BaseEntity, IStoreMappingSupported
    {
        var entityName = typeof(TEntity).Name;
        return Task.FromResult(storeId == 0 ? query : query.Where(e => !e.LimitedToStores || _storeMappingRepository.Table
            .Any(sm => sm.EntityName == entityName && sm.EntityId == e.Id && sm.StoreId == storeId)));
    }

    public virtual Task<bool> AuthorizeAsync<TEntity>(TEntity entity, int storeId) where TEntity : BaseEntity, IStoreMappingSupported =>
        Task.FromResult(entity != null && (storeId == 0 || !entity.LimitedToStores || _storeMappingRepository.Table
            .Any(sm => sm.EntityName == typeof(TEntity).Name && sm.EntityId == entity.Id && sm.StoreId == storeId)));
}
