// Stand-in for nopCommerce's Nop.Services.Configuration.ISettingService / SettingService (settings objects kept in memory).
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nop.Core.Configuration;

namespace Nop.Services.Configuration;

/// <summary>
/// Setting service
/// </summary>
public partial interface ISettingService
{
    Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
    Task<ISettings> LoadSettingAsync(Type type, int storeId = 0);
    Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
    Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true)
        where T : ISettings, new();
    Task DeleteSettingAsync<T>() where T : ISettings, new();
    Task ClearCacheAsync();
}

/// <summary>
/// Keeps a copy of each saved settings object per store; loading gives a fresh copy (a new object when none is saved).
/// Register as a singleton.
/// </summary>
public partial class SettingService : ISettingService
{
    protected static readonly JsonSerializerSettings _jsonSettings = new() { ObjectCreationHandling = ObjectCreationHandling.Replace };
    protected readonly ConcurrentDictionary<(Type Type, int StoreId), JObject> _settings = new();

    public virtual async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new() =>
        (T)await LoadSettingAsync(typeof(T), storeId);

    public virtual Task<ISettings> LoadSettingAsync(Type type, int storeId = 0)
    {
        var saved = _settings.TryGetValue((type, storeId), out var value) || _settings.TryGetValue((type, 0), out value)
            ? value.ToString() : "{}";
        return Task.FromResult((ISettings)JsonConvert.DeserializeObject(saved, type, _jsonSettings));
    }

    public virtual Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
    {
        _settings[(typeof(T), storeId)] = JObject.FromObject(settings);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Saves one property of the settings
    /// </summary>
    public virtual Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true)
        where T : ISettings, new()
    {
        if (keySelector.Body is not MemberExpression { Member: PropertyInfo property })
            throw new ArgumentException($"Expression '{keySelector}' refers to a method or field, not a property.");

        var saved = _settings.GetOrAdd((typeof(T), storeId), _ => JObject.FromObject(new T()));
        var value = property.GetValue(settings);
        saved[property.Name] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
        return Task.CompletedTask;
    }

    public virtual Task DeleteSettingAsync<T>() where T : ISettings, new()
    {
        foreach (var key in _settings.Keys.Where(key => key.Type == typeof(T)))
            _settings.TryRemove(key, out _);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Nothing is cached beside the saved settings themselves
    /// </summary>
    public virtual Task ClearCacheAsync() => Task.CompletedTask;
}
