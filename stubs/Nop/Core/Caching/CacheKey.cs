// Stand-in for nopCommerce's Nop.Core.Caching.CacheKey.
namespace Nop.Core.Caching;

/// <summary>
/// Cache key with its prefixes and cache time (minutes)
/// </summary>
public partial class CacheKey
{
    public CacheKey(string key, params string[] prefixes)
    {
        Key = key;
        Prefixes = prefixes.ToList();
    }

    /// <summary>
    /// Creates a copy of this key with the parameters appended
    /// </summary>
    public virtual CacheKey Create(params object[] keyObjects)
    {
        var key = keyObjects.Length == 0 ? Key : $"{Key}.{string.Join(".", keyObjects.Select(item => item?.ToString()))}";
        return new CacheKey(key, Prefixes.ToArray()) { CacheTime = CacheTime };
    }

    public string Key { get; protected set; }

    public List<string> Prefixes { get; protected set; }

    public int CacheTime { get; set; } = 60;
}
