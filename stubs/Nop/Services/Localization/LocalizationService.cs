// Stand-in for nopCommerce's Nop.Services.Localization.ILocalizationService / LocalizationService (resources kept in memory).
using System.Collections.Concurrent;
using System.Linq.Expressions;
using Nop.Core;

namespace Nop.Services.Localization;

/// <summary>
/// Localization service
/// </summary>
public partial interface ILocalizationService
{
    Task<string> GetResourceAsync(string resourceKey);
    Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);
    /// <summary>
    /// In this stub languageCulture is ignored and every resource belongs to the one language,
    /// while nopCommerce writes the value for each language, or for those of the given culture.
    /// </summary>
    Task AddOrUpdateLocaleResourceAsync(string resourceName, string resourceValue, string languageCulture = null);
    Task DeleteLocaleResourceAsync(string resourceName);
    Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null);
    /// <summary>
    /// In this stub a missing resource gives the value's plain name, while nopCommerce splits that
    /// name into words and throws ArgumentException when TEnum is not an enum.
    /// </summary>
    Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue, int? languageId = null) where TEnum : struct;
    Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector,
        int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TEntity : BaseEntity;
}

/// <summary>
/// Keeps locale resources in memory (one language); a missing key reads as the key. Register as a singleton.
/// </summary>
public partial class LocalizationService : ILocalizationService
{
    protected readonly ConcurrentDictionary<string, string> _resources = new(StringComparer.InvariantCultureIgnoreCase);

    public virtual Task<string> GetResourceAsync(string resourceKey) =>
        Task.FromResult(_resources.TryGetValue(resourceKey?.Trim() ?? string.Empty, out var value) ? value : resourceKey);

    public virtual async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
    {
        foreach (var (name, value) in resources)
            await AddOrUpdateLocaleResourceAsync(name, value);
    }

    public virtual Task AddOrUpdateLocaleResourceAsync(string resourceName, string resourceValue, string languageCulture = null)
    {
        _resources[resourceName.Trim()] = resourceValue;
        return Task.CompletedTask;
    }

    public virtual Task DeleteLocaleResourceAsync(string resourceName)
    {
        _resources.TryRemove(resourceName.Trim(), out _);
        return Task.CompletedTask;
    }

    public virtual Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null)
    {
        foreach (var name in _resources.Keys.Where(key => key.StartsWith(resourceNamePrefix, StringComparison.InvariantCultureIgnoreCase)))
            _resources.TryRemove(name, out _);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Reads the resource "Enums.{enum type}.{value}", else the value's name
    /// </summary>
    public virtual Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue, int? languageId = null) where TEnum : struct =>
        Task.FromResult(_resources.TryGetValue($"Enums.{typeof(TEnum)}.{enumValue}", out var value) ? value : enumValue.ToString());

    /// <summary>
    /// Gets the property's value (no localized values are kept)
    /// </summary>
    public virtual Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector,
        int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TEntity : BaseEntity =>
        Task.FromResult(returnDefaultValue ? keySelector.Compile()(entity) : default);
}
