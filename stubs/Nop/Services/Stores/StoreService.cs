// Stand-in for nopCommerce's Nop.Services.Stores.IStoreService / StoreService (in memory, over IRepository).
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Stores;

/// <summary>
/// Store service
/// </summary>
public partial interface IStoreService
{
    Task<IList<Store>> GetAllStoresAsync();
    Task<Store> GetStoreByIdAsync(int storeId);
}

/// <summary>
/// Store service over the store repository
/// </summary>
public partial class StoreService : IStoreService
{
    protected readonly IRepository<Store> _storeRepository;

    public StoreService(IRepository<Store> storeRepository)
    {
        _storeRepository = storeRepository;
    }

    public virtual Task<IList<Store>> GetAllStoresAsync() =>
        Task.FromResult<IList<Store>>(_storeRepository.Table.OrderBy(s => s.DisplayOrder).ThenBy(s => s.Id).ToList());

    public virtual Task<Store> GetStoreByIdAsync(int storeId) => _storeRepository.GetByIdAsync(storeId);
}
