// Stand-in for nopCommerce's in-memory static cache manager.
using System.Collections.Concurrent;

namespace Nop.Core.Caching;

/// <summary>
/// In-memory cache manager: entries expire after the key's cache time
/// </summary>
public partial class MemoryStaticCacheManager : IStaticCacheManager
{
    protected readonly ConcurrentDictionary<string, (object Data, DateTime ExpiresUtc)> _items = new();

    /// <summary>
    /// Uses each parameter's ToString and keeps the key's own cache time, whereas nopCommerce turns
    /// entities into their Id and sets the configured default time.
    /// </summary>
    public virtual CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters) =>
        cacheKey.Create(cacheKeyParameters);

    public virtual Task<T> GetAsync<T>(CacheKey key, T defaultValue = default)
    {
        if (_items.TryGetValue(key.Key, out var item) && item.ExpiresUtc > DateTime.UtcNow && item.Data is T data)
            return Task.FromResult(data);

        return Task.FromResult(defaultValue);
    }

    public virtual Task SetAsync<T>(CacheKey key, T data)
    {
        if (data != null && key.CacheTime > 0)
            _items[key.Key] = (data, DateTime.UtcNow.AddMinutes(key.CacheTime));

        return Task.CompletedTask;
    }

    public virtual Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters)
    {
        _items.TryRemove(cacheKey.Create(cacheKeyParameters).Key, out _);
        return Task.CompletedTask;
    }

    public virtual Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
    {
        prefix = prefixParameters.Length == 0 ? prefix : $"{prefix}.{string.Join(".", prefixParameters)}";
        foreach (var key in _items.Keys.Where(key => key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            _items.TryRemove(key, out _);

        return Task.CompletedTask;
    }
}
