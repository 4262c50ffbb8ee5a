// Stand-in for nopCommerce's Nop.Core.Caching.IStaticCacheManager.
namespace Nop.Core.Caching;

/// <summary>
/// Cache manager
/// </summary>
public partial interface IStaticCacheManager
{
    CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);

    /// <summary>
    /// nopCommerce also has overloads that take an acquire function, which are not declared here.
    /// </summary>
    Task<T> GetAsync<T>(CacheKey key, T defaultValue = default);

    Task SetAsync<T>(CacheKey key, T data);

    Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters);

    Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters);
}
