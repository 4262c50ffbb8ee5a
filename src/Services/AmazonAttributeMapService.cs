/*
 * Keeps each account's Amazon product type definitions, whose attribute schema is stored as JSON,
 * together with the attribute maps and per-option value maps that link those attributes to store
 * data. Product type names are trimmed and upper-cased before every lookup and write, so stored
 * keys and queries match. GetMappingAsync combines a stored definition with its maps and caches
 * the result per account and type on this instance. Every write method clears that whole cache
 * first, so the next read rebuilds from the database. Maps are never edited in place: each save
 * deletes the old value maps, then their parent maps, then inserts fresh rows.
 */
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Data;
using Nop.Data.Extensions;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Represents the Amazon product-type and attribute-map service
/// </summary>
public class AmazonAttributeMapService
{
    protected readonly IRepository<AmazonAttributeMap> _attributeMapRepository;

    protected readonly IRepository<AmazonAttributeValueMap> _attributeValueMapRepository;

    protected readonly IRepository<AmazonProductType> _productTypeRepository;

    /// <summary>
    /// Built mappings keyed as "accountId|TYPE", compared case-insensitively; entries live as long
    /// as this service instance and may hold null.
    /// </summary>
    private readonly Dictionary<string, AttributeMapping> _mappingCache = new(StringComparer.InvariantCultureIgnoreCase);

    public AmazonAttributeMapService(IRepository<AmazonAttributeMap> attributeMapRepository, IRepository<AmazonAttributeValueMap> attributeValueMapRepository, IRepository<AmazonProductType> productTypeRepository)
    {
        _attributeMapRepository = attributeMapRepository;
        _attributeValueMapRepository = attributeValueMapRepository;
        _productTypeRepository = productTypeRepository;
    }

    protected static string Normalize(string productType)
    {
        // Null becomes an empty string, and " shirt " becomes "SHIRT"; applying it again changes
        // nothing, so already normalized input is safe to pass.
        return productType?.Trim().ToUpperInvariant() ?? string.Empty;
    }

    /// <summary>
    /// Gets the account's stored product type definition by product type name
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task<AmazonProductType> GetProductTypeAsync(int accountId, string productType)
    {
        var normalizedProductType = Normalize(productType);

        // Matches only rows stored in normalized form, which is how SaveProductTypeAsync writes
        // them.
        return await _productTypeRepository.Table.FirstOrDefaultAsync(item => item.AccountId == accountId && item.ProductType == normalizedProductType);
    }

    /// <summary>
    /// Gets the loaded product types
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task<IList<(string ProductType, string DisplayName)>> GetLoadedProductTypesAsync(int accountId)
    {
        var query = _productTypeRepository.Table.Where(item => item.AccountId == accountId);

        // The query projects to an anonymous type and tuples are built in memory, because
        // expression trees cannot contain tuple literals.
        return (await query.Select(item => new { item.ProductType, item.DisplayName }).ToListAsync()).Select(item => (item.ProductType, item.DisplayName)).ToList();
    }

    /// <summary>
    /// Gets the mapped product types
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task<IList<string>> GetMappedProductTypesAsync(int accountId)
    {
        var query = _attributeMapRepository.Table.Where(map => map.AccountId == accountId);

        // Lists only product types with at least one map, whether or not a definition is stored
        // for them.
        return await query.Select(map => map.ProductType).Distinct().ToListAsync();
    }

    /// <summary>
    /// Saves the product type
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task SaveProductTypeAsync(int accountId, string productType, string displayName, IList<ProductTypeAttributeInfo> attributes)
    {
        productType = Normalize(productType);
        // Cleared before writing so GetMappingAsync cannot return the old attribute list
        // afterwards.
        _mappingCache.Clear();

        var entity = await GetProductTypeAsync(accountId, productType);
        var insert = entity == null;

        entity ??= new AmazonProductType
        {
            AccountId = accountId,
            ProductType = CommonHelper.EnsureMaximumLength(productType, 100)
        };

        entity.DisplayName = CommonHelper.EnsureMaximumLength(displayName, 400);
        // Serialized with the same settings GetAttributes uses to read the JSON back.
        entity.AttributesJson = JsonConvert.SerializeObject(attributes, AmazonHttpClient.SerializerSettings);
        entity.LoadedOnUtc = DateTime.UtcNow;
        entity.SchemaVersion = AmazonDefaults.SchemaParserVersion;

        if (insert)
            await _productTypeRepository.InsertAsync(entity, false);
        else
            await _productTypeRepository.UpdateAsync(entity, false);
    }

    /// <summary>
    /// Gets the product type attributes
    /// </summary>
    public virtual IList<ProductTypeAttributeInfo> GetAttributes(AmazonProductType productType)
    {
        // A null entity or empty JSON yields an empty list; JSON that deserializes to null also
        // yields an empty list below.
        if (string.IsNullOrEmpty(productType?.AttributesJson))
            return new List<ProductTypeAttributeInfo>();

        return JsonConvert.DeserializeObject<List<ProductTypeAttributeInfo>>(productType.AttributesJson, AmazonHttpClient.SerializerSettings) ?? new List<ProductTypeAttributeInfo>();
    }

    /// <summary>
    /// Gets the account's attribute maps of a product type, each with its value maps
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task<IList<(AmazonAttributeMap Map, IDictionary<int, string> Values)>> GetAttributeMapsAsync(int accountId, string productType)
    {
        productType = Normalize(productType);

        var query = _attributeMapRepository.Table.Where(map => map.AccountId == accountId && map.ProductType == productType);
        var maps = await query.ToListAsync();
        var mapIds = maps.Select(map => map.Id).ToArray();

        // Skips the second query when the type has no maps.
        var values = mapIds.Any()
            ? await _attributeValueMapRepository.Table.Where(value => mapIds.Contains(value.AttributeMapId)).ToListAsync()
            : new List<AmazonAttributeValueMap>();

        // For each map, blank Amazon values are dropped and duplicate option ids keep the first
        // row; rows (map 5, option 12, "Red"), (5, 12, "Crimson"), (5, 13, " ") give {12: "Red"}.
        return maps
            .Select(map => (
                Map: map,
                Values: (IDictionary<int, string>)values
                    .Where(value => value.AttributeMapId == map.Id && !string.IsNullOrWhiteSpace(value.AmazonValue))
                    .GroupBy(value => value.SpecificationAttributeOptionId)
                    .ToDictionary(group => group.Key, group => group.First().AmazonValue)))
            .ToList();
    }

    /// <summary>
    /// Saves the account's attribute maps of a product type with their value maps, replacing the existing ones
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task SaveAttributeMapsAsync(int accountId, string productType, IList<(AmazonAttributeMap Map, IDictionary<int, string> Values)> maps)
    {
        productType = Normalize(productType);
        _mappingCache.Clear();

        // Old ids are collected first because value maps reference maps only by AttributeMapId and
        // must be deleted before their parents.
        var oldMapIds = await _attributeMapRepository.Table
            .Where(map => map.AccountId == accountId && map.ProductType == productType)
            .Select(map => map.Id)
            .ToListAsync();

        if (oldMapIds.Any())
        {
            await _attributeValueMapRepository.DeleteAsync(value => oldMapIds.Contains(value.AttributeMapId));
            await _attributeMapRepository.DeleteAsync(map => oldMapIds.Contains(map.Id));
        }

        foreach (var item in maps)
        {
            var map = item.Map;
            // Resetting the id makes every map a new row even if the caller passed a loaded
            // entity; the value rows below read map.Id after InsertAsync, so they rely on the
            // insert filling in the new key.
            map.Id = 0;
            map.AccountId = accountId;
            map.ProductType = CommonHelper.EnsureMaximumLength(productType, 100);

            // When a product field is set, it wins and the specification attribute link is
            // cleared.
            if (map.ProductFieldId != 0)
                map.SpecificationAttributeId = 0;

            map.AmazonAttribute = CommonHelper.EnsureMaximumLength(map.AmazonAttribute?.Trim(), 200);
            map.FixedValue = CommonHelper.EnsureMaximumLength(map.FixedValue?.Trim(), 1000);
            map.Unit = CommonHelper.EnsureMaximumLength(map.Unit?.Trim(), 100);

            await _attributeMapRepository.InsertAsync(map, false);

            // Null Values count as empty, and keys of zero or below or blank values are dropped;
            // {0: "X", 7: " Blue "} produces one row for option 7 with "Blue".
            var values = (item.Values ?? new Dictionary<int, string>())
                .Where(pair => pair.Key > 0 && !string.IsNullOrWhiteSpace(pair.Value))
                .Select(pair => new AmazonAttributeValueMap
                {
                    AttributeMapId = map.Id,
                    SpecificationAttributeOptionId = pair.Key,
                    AmazonValue = CommonHelper.EnsureMaximumLength(pair.Value.Trim(), 1000)
                })
                .ToList();

            // The batch insert runs only when at least one value row remains.
            if (values.Any())
                await _attributeValueMapRepository.InsertAsync(values, false);
        }
    }

    /// <summary>
    /// Gets the mapping
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task<AttributeMapping> GetMappingAsync(int accountId, string productType)
    {
        productType = Normalize(productType);

        // Account 3 with " shirt" gives the key "3|SHIRT".
        var cacheKey = $"{accountId}|{productType}";
        if (_mappingCache.TryGetValue(cacheKey, out var cached))
            return cached;

        var entity = await GetProductTypeAsync(accountId, productType);
        // Stays null when no definition is stored, and that null is cached too, so repeated misses
        // skip the database until a write clears the cache.
        AttributeMapping mapping = null;

        if (entity != null)
        {
            mapping = new AttributeMapping
            {
                Attributes = GetAttributes(entity)
                    .Where(attribute => !string.IsNullOrEmpty(attribute.Name))
                    .GroupBy(attribute => attribute.Name, StringComparer.InvariantCultureIgnoreCase)
                    .ToDictionary(group => group.Key, group => group.First(), StringComparer.InvariantCultureIgnoreCase),
                Maps = await GetAttributeMapsAsync(accountId, productType)
            };
        }

        _mappingCache[cacheKey] = mapping;

        return mapping;
    }

    /// <summary>
    /// Deletes the account's attribute maps, value maps and product types
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task DeleteByAccountAsync(int accountId)
    {
        // Clears the cache for all accounts, not only this one.
        _mappingCache.Clear();

        var mapIds = await _attributeMapRepository.Table
            .Where(map => map.AccountId == accountId)
            .Select(map => map.Id)
            .ToListAsync();

        // Value maps carry no account id, so they are found through the collected map ids and
        // deleted before the maps.
        if (mapIds.Any())
            await _attributeValueMapRepository.DeleteAsync(value => mapIds.Contains(value.AttributeMapId));

        await _attributeMapRepository.DeleteAsync(map => map.AccountId == accountId);
        // Product type definitions are deleted last, after everything that refers to their type
        // names.
        await _productTypeRepository.DeleteAsync(item => item.AccountId == accountId);
    }
}
