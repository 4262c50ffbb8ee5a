/*
 * Shared plumbing for the plugin manager. The constructor stores the injected services in fields
 * used across the partial class, and the helpers cover debug logging, hidden order notes, the
 * license check, active account selection and retry delays. FormatProductTypeAttributes renders a
 * readable text report of a product type's attributes. ParseSchema pulls the required attribute
 * names and variation theme names out of a downloaded schema. SearchProductTypesAsync queries
 * Amazon's product type search and caches the results per marketplace, search text and sandbox
 * mode.
 */
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Tax;
using System.Text.RegularExpressions;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Messages;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Orders;
using Nop.Core.Events;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Customers;
using Nop.Services.Seo;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Tracking;
using Nop.Services.Stores;
using System.Net.Http;
using Microsoft.Extensions.Http;
using MelveVo.Plugin.Marketplace.Amazon;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Data;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using MelveVo.Plugin.Marketplace.Amazon.Logger;
using Microsoft.AspNetCore.Http;
using Nop.Core.Caching;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Catalog;
using Nop.Services.Security;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Authentication;
using Nop.Services.Media;
using Nop.Services.Tax;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Represents plugin manager
/// </summary>
public partial class AmazonManager
{
    /// <summary>
    /// Builds a plain-text report: five summary lines that group attribute names by role, a blank
    /// line, then one line per attribute listing its traits. Attributes filled by the plugin that
    /// are overridable appear under their own summary line rather than under 'Filled by plugin'.
    /// </summary>
    protected static string FormatProductTypeAttributes(IList<ProductTypeAttributeInfo> attributes)
    {
        // Joins the names with commas, or gives a dash when the group is empty.
        static string names(IEnumerable<ProductTypeAttributeInfo> items)
        {
            return items.Any() ? string.Join(", ", items.Select(attribute => attribute.Name)) : "-";
        }
        var lines = new List<string>
        {
            "Required: " + names(attributes.Where(attribute => attribute.IsRequired)),
            "Conditionally required: " + names(attributes.Where(attribute => attribute.IsConditionallyRequired)),
            "Filled by plugin: " + names(attributes.Where(attribute => attribute.IsFilledByPlugin && !AmazonDefaults.IsOverridable(attribute.Name))),
            "Plugin overridable: " + names(attributes.Where(attribute => attribute.IsFilledByPlugin && AmazonDefaults.IsOverridable(attribute.Name))),
            "Not supported (saved empty): " + names(attributes.Where(attribute => !attribute.IsSupported)),
            string.Empty
        };
        foreach (var attribute in attributes)
        {
            // The value type leads the trait list and defaults to 'string'; e.g. a supported,
            // required attribute with no value type, three allowed values, no other values allowed
            // and no further flags prints 'name [group]: string required 3 allowed-values'.
            var traits = new List<string> { string.IsNullOrEmpty(attribute.ValueType) ? "string" : attribute.ValueType };
            if (attribute.IsRequired)
                traits.Add("required");
            if (attribute.IsConditionallyRequired)
                traits.Add("conditionally required");
            // The value part is shown only when it differs from the default value property.
            if (!string.IsNullOrEmpty(attribute.ValuePart) && attribute.ValuePart != AmazonDefaults.ValueProperty)
                traits.Add("part " + attribute.ValuePart);
            if (attribute.HasCurrency)
                traits.Add("currency");
            if (attribute.HasMeasures)
                traits.Add("measures " + string.Join(",", attribute.MeasureParts));
            if (attribute.AllowedValues.Any())
                traits.Add(attribute.AllowsOtherValues
                    ? $"{attribute.AllowedValues.Count} allowed-values+other"
                    : $"{attribute.AllowedValues.Count} allowed-values");
            // Unit attributes name the unit part when the unit is an object, then list the allowed
            // unit values, or a dash when there are none.
            if (attribute.HasUnit)
                traits.Add((attribute.HasUnitObject ? "required unit part " + attribute.UnitPart + " " : "required unit ") +
                    (attribute.Units.Any() ? string.Join(",", attribute.Units.Select(unit => unit.Value)) : "-"));
            if (attribute.HasLanguageTag)
                traits.Add("languageTag");
            if (attribute.HasMarketplaceId)
                traits.Add("marketplaceId");
            // A MaxItems of 0 or less is not printed.
            if (attribute.MaxItems > 0)
                traits.Add($"maxItems {attribute.MaxItems}");
            if (attribute.IsFilledByPlugin)
                traits.Add(AmazonDefaults.IsOverridable(attribute.Name) ? "filled by plugin (overridable)" : "filled by plugin");
            if (!attribute.IsSupported)
                traits.Add("NOT SUPPORTED (saved empty)");
            lines.Add($"{attribute.Name} [{attribute.Group}]: {string.Join(" ", traits)}");
        }
        // The report ends with two line breaks after the last attribute line.
        return string.Join(Environment.NewLine, lines) + Environment.NewLine + Environment.NewLine;
    }

    #region Ctor

    /// <summary>
    /// Dependencies are only stored here; no service is called during construction.
    /// </summary>
    public AmazonManager(AddressSettings addressSettings,
        CurrencySettings currencySettings,
        CustomerSettings customerSettings,
        ZENDATRALogger zendatraLogger,
        IAddressService addressService,
        ICountryService countryService,
        ICurrencyService currencyService,
        ICustomerService customerService,
        ICustomNumberFormatter customNumberFormatter,
        IEncryptionService encryptionService,
        IEventPublisher eventPublisher,
        IGenericAttributeService genericAttributeService,
        ILanguageService languageService,
        ILogger logger,
        IOrderProcessingService orderProcessingService,
        IOrderService orderService,
        IProductAttributeFormatter productAttributeFormatter,
        IProductAttributeService productAttributeService,
        IProductService productService,
        IRepository<Product> productRepository,
        IRepository<ProductAttributeCombination> productAttributeCombinationRepository,
        ISettingService settingService,
        ISpecificationAttributeService specificationAttributeService,
        IShipmentService shipmentService,
        IStateProvinceService stateProvinceService,
        IStaticCacheManager staticCacheManager,
        IStoreMappingService storeMappingService,
        IStoreService storeService,
        TaxSettings taxSettings,
        AmazonAccountService accountService,
        AmazonAttributeMapService attributeMapService,
        AmazonHttpClient amazonHttpClient,
        AmazonListingBuilder listingBuilder,
        AmazonListingService listingService,
        AmazonLogService logService,
        AmazonOrderService amazonOrderService,
        TestDataPlugin vsn)
    {
        _addressSettings = addressSettings;
        _currencySettings = currencySettings;
        _customerSettings = customerSettings;
        _zendatraLogger = zendatraLogger;
        _addressService = addressService;
        _countryService = countryService;
        _currencyService = currencyService;
        _customerService = customerService;
        _customNumberFormatter = customNumberFormatter;
        _encryptionService = encryptionService;
        _eventPublisher = eventPublisher;
        _genericAttributeService = genericAttributeService;
        _languageService = languageService;
        _logger = logger;
        _orderProcessingService = orderProcessingService;
        _orderService = orderService;
        _productAttributeFormatter = productAttributeFormatter;
        _productAttributeService = productAttributeService;
        _productService = productService;
        _productRepository = productRepository;
        _productAttributeCombinationRepository = productAttributeCombinationRepository;
        _settingService = settingService;
        _specificationAttributeService = specificationAttributeService;
        _shipmentService = shipmentService;
        _stateProvinceService = stateProvinceService;
        _staticCacheManager = staticCacheManager;
        _storeMappingService = storeMappingService;
        _storeService = storeService;
        _taxSettings = taxSettings;
        _accountService = accountService;
        _attributeMapService = attributeMapService;
        _amazonHttpClient = amazonHttpClient;
        _listingBuilder = listingBuilder;
        _listingService = listingService;
        _logService = logService;
        _amazonOrderService = amazonOrderService;
        // In this part, _vsn serves the license check.
        _vsn = vsn;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Writes to the injected logger only when showDebugInfo is on; the settings are loaded on
    /// every call.
    /// </summary>
    protected async Task LogMessageAsync(string message)
    {
        var settings = await LoadSettingsAsync();
        if (settings.showDebugInfo)
            await _zendatraLogger.LogMessageAsync(message);
    }

    protected async Task AddOrderNoteAsync(int orderId, string note)
    {
        // Notes get an '[Amazon] ' prefix, are hidden from the customer and are stamped with the
        // current UTC time.
        await _orderService.InsertOrderNoteAsync(new OrderNote
        {
            OrderId = orderId,
            Note = "[Amazon] " + note,
            DisplayToCustomer = false,
            CreatedOnUtc = DateTime.UtcNow
        });
    }

    /// <summary>
    /// Wraps the license-expired guard. Returns null while valid, otherwise a message (also when the check itself fails).
    /// </summary>
    protected async Task<string> CheckLicenseAsync()
    {
        try
        {
            var licenseStatus = await _vsn.GetLicenseStatusAsync();
            // Only Expired and TrialExpired produce a message; every other status returns null and
            // counts as valid.
            if (licenseStatus == LicenseStatus.Expired || licenseStatus == LicenseStatus.TrialExpired)
                return await _vsn.GetMessageAboutLicenceAsync();
            return null;
        }
        catch (Exception exception)
        {
            return exception.Message;
        }
    }

    /// <summary>
    /// Starts from active accounts only, then filters by Id and by the optional predicate.
    /// </summary>
    protected async Task<IList<AmazonAccount>> GetActiveAccountsAsync(int? accountId = null, Func<AmazonAccount, bool> predicate = null)
    {
        // 'is not > 0' is true for null, 0 and negative values, so e.g. accountId 0 returns every
        // active account, while 5 returns at most account 5.
        var accounts = (await _accountService.GetAllAccountsAsync(activeOnly: true))
            .Where(account => accountId is not > 0 || account.Id == accountId.Value);
        return accounts.Where(account => predicate == null || predicate(account)).ToList();
    }

    /// <summary>
    /// Maps an attempt count to an entry of AmazonDefaults.RetryDelays. Attempts are clamped to
    /// 1..Length, so 0 or less uses the first delay and anything beyond the table uses the last;
    /// e.g. with four entries, attempt 3 uses index 2 and attempt 9 uses index 3.
    /// </summary>
    protected static TimeSpan GetRetryDelay(int attempts) =>
        AmazonDefaults.RetryDelays[Math.Clamp(attempts, 1, AmazonDefaults.RetryDelays.Length) - 1];

    /// <summary>
    /// Parses the downloaded product type schema into the metadata only: required attributes and allowed variation themes.
    /// </summary>
    protected static void ParseSchema(string json, ProductTypeSchemaInfo schema)
    {
        var root = JsonConvert.DeserializeObject<JObject>(json, AmazonHttpClient.SerializerSettings);
        // A null root, e.g. from the JSON literal null, leaves the schema untouched.
        if (root == null)
            return;
        // Names are appended to the schema's existing collections without clearing them, and blank
        // entries are skipped.
        if (root["required"] is JArray required)
            foreach (var property in required)
            {
                var name = property?.ToString();
                if (!string.IsNullOrWhiteSpace(name))
                    schema.RequiredAttributes.Add(name);
            }
        // Of the tokens under the variation theme property that match the names path, the first
        // array supplies the theme names; when there is none, no themes are added.
        if (root["properties"]?[AmazonDefaults.VariationThemeProperty] is JToken themeProperty &&
            themeProperty.SelectTokens(AmazonDefaults.VariationThemeNamesPath).OfType<JArray>().FirstOrDefault() is JArray themes)
            foreach (var theme in themes)
            {
                var themeName = theme?.ToString();
                if (!string.IsNullOrWhiteSpace(themeName))
                    schema.VariationThemes.Add(themeName);
            }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Loads the plugin settings
    /// </summary>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the settings
    /// </returns>
    public virtual async Task<AmazonMarketplaceSettings> LoadSettingsAsync()
    {
        return await _settingService.LoadSettingAsync<AmazonMarketplaceSettings>();
    }

    /// <summary>
    /// Searches the SP-API category tree and caches the result briefly for the product type picker.
    /// </summary>
    public virtual async Task<(IList<ProductTypeInfo> productTypes, string error)> SearchProductTypesAsync(AmazonAccount account, string keywords, string itemName)
    {
        // A null account throws, while missing search text or missing credentials return an empty
        // list instead.
        ArgumentNullException.ThrowIfNull(account);
        // With both inputs blank nothing is searched and no error is reported.
        if (string.IsNullOrWhiteSpace(keywords) && string.IsNullOrWhiteSpace(itemName))
            return (new List<ProductTypeInfo>(), null);
        // Without credentials an error message is returned and Amazon is not called.
        if (!AmazonAccountService.HasCredentials(account))
            return (new List<ProductTypeInfo>(), "Save the account refresh token, Client ID and Client Secret first");

        // An item name takes precedence over keywords in the cache key, and the text is trimmed
        // and lowercased, so 'Shoes ' and 'shoes' share one entry; when an item name is given,
        // differing keywords map to the same key.
        var searchInput = string.IsNullOrWhiteSpace(itemName)
            ? "keywords:" + keywords.Trim().ToLowerInvariant()
            : "name:" + itemName.Trim().ToLowerInvariant();
        // The key also separates marketplaces and sandbox from production, and it uses a hash of
        // the search text.
        var cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(AmazonDefaults.ProductTypeSearchCacheKey,
            account.MarketplaceId, AmazonHttpClient.GetHash(searchInput), account.UseSandbox);
        // The cache time is set on this key, so this entry gets its own lifetime.
        cacheKey.CacheTime = AmazonDefaults.ProductTypeSearchCacheTime;

        var cachedProductTypes = await _staticCacheManager.GetAsync<List<ProductTypeInfo>>(cacheKey);
        if (cachedProductTypes != null)
            return (cachedProductTypes, null);

        var response = await _amazonHttpClient.SearchProductTypesAsync(account, keywords, itemName);
        // Failures are logged and returned but not cached, so the next search calls Amazon again.
        if (!response.IsSuccess)
        {
            await _logService.LogAsync(account, AmazonLogType.Catalog, AmazonLogLevel.Error, "Amazon product type search failed: " + response.Error, response.FormatDetails());
            return (new List<ProductTypeInfo>(), response.Error);
        }

        // A missing list is treated as empty and entries without a name are dropped; the result is
        // cached even when it is empty.
        var productTypes = (response.Data?.ProductTypes ?? new List<ProductTypeInfo>())
            .Where(productType => !string.IsNullOrWhiteSpace(productType.Name)).ToList();
        await _staticCacheManager.SetAsync(cacheKey, productTypes);
        return (productTypes, null);
    }

    #endregion
}
