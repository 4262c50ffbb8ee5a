// Stand-in for nopCommerce's Nop.Services.Configuration.NopSettingsDefaults.
using Nop.Core.Caching;

namespace Nop.Services.Configuration;

/// <summary>
/// Settings defaults
/// </summary>
public static partial class NopSettingsDefaults
{
    /// <summary>
    /// Gets the cache key of all settings as a dictionary
    /// </summary>
    public static CacheKey SettingsAllAsDictionaryCacheKey => new("Nop.setting.all.dictionary.");
}
