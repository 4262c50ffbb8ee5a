using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using MelveVo.Plugin.Marketplace.Amazon.Logger;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

public partial class AmazonManager
{
    protected readonly AddressSettings _addressSettings;
    protected readonly CurrencySettings _currencySettings;
    protected readonly CustomerSettings _customerSettings;
    protected readonly ZENDATRALogger _zendatraLogger;
    protected readonly IAddressService _addressService;
    protected readonly ICountryService _countryService;
    protected readonly ICurrencyService _currencyService;
    protected readonly ICustomerService _customerService;
    protected readonly ICustomNumberFormatter _customNumberFormatter;
    protected readonly IEncryptionService _encryptionService;
    protected readonly IEventPublisher _eventPublisher;
    protected readonly IGenericAttributeService _genericAttributeService;
    protected readonly ILanguageService _languageService;
    protected readonly ILogger _logger;
    protected readonly IOrderProcessingService _orderProcessingService;
    protected readonly IOrderService _orderService;
    protected readonly IProductAttributeFormatter _productAttributeFormatter;
    protected readonly IProductAttributeService _productAttributeService;
    protected readonly IProductService _productService;
    protected readonly IRepository<Product> _productRepository;
    protected readonly IRepository<ProductAttributeCombination> _productAttributeCombinationRepository;
    protected readonly ISettingService _settingService;
    protected readonly ISpecificationAttributeService _specificationAttributeService;
    protected readonly IShipmentService _shipmentService;
    protected readonly IStateProvinceService _stateProvinceService;
    protected readonly IStaticCacheManager _staticCacheManager;
    protected readonly IStoreMappingService _storeMappingService;
    protected readonly IStoreService _storeService;
    protected readonly TaxSettings _taxSettings;
    protected readonly AmazonAccountService _accountService;
    protected readonly AmazonAttributeMapService _attributeMapService;
    protected readonly AmazonHttpClient _amazonHttpClient;
    protected readonly AmazonListingBuilder _listingBuilder;
    protected readonly AmazonListingService _listingService;
    protected readonly AmazonLogService _logService;
    protected readonly AmazonOrderService _amazonOrderService;
    protected readonly TestDataPlugin _vsn;

    /// <summary>
    /// Retrieves all Amazon product types available for the specified account and marketplace.
    /// </summary>
    /// <remarks>If no Amazon credentials are available for the specified account, the returned product
    /// types collection will be empty. Errors encountered during retrieval are reported in the error output
    /// string.</remarks>
    /// <param name="account">The Amazon account whose credentials and marketplace settings are used to retrieve product type information.
    /// Cannot be null.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a collection of product types for
    /// the account and a string describing any error that occurred; the collection may be empty if no types are
    /// available or an error occurs.</returns>
    public virtual async Task<(IList<ProductTypeInfo> productTypes, string error)> GetAllProductTypesAsync(AmazonAccount account)
    {
        ArgumentNullException.ThrowIfNull(account);

        if (!AmazonAccountService.HasCredentials(account))
            return (new List<ProductTypeInfo>(), "Amazon SP-API CLIENT_ID, CLIENT_SECRET, and Refresh Token are required.");

        var key = _staticCacheManager.PrepareKeyForDefaultCache(AmazonDefaults.AllProductTypesCacheKey,
            account.MarketplaceId, account.UseSandbox);
        key.CacheTime = AmazonDefaults.ProductTypeSchemaCacheTime;

        var cachedProductTypes = await _staticCacheManager.GetAsync<List<ProductTypeInfo>>(key);
        if (cachedProductTypes != null)
            return (cachedProductTypes, null);

        var response = await _amazonHttpClient.GetAllProductTypesAsync(account);
        if (!response.IsSuccess)
        {
            await _logService.LogAsync(account, AmazonLogType.Catalog, AmazonLogLevel.Error,
                "Amazon product types could not be loaded: " + response.Error, response.FormatDetails());
            return (new List<ProductTypeInfo>(), response.Error);
        }

        var productTypes = (response.Data?.ProductTypes ?? new List<ProductTypeInfo>())
            .Where(productType => !string.IsNullOrWhiteSpace(productType.Name))
            .GroupBy(productType => productType.Name, StringComparer.InvariantCultureIgnoreCase)
            .Select(group => group.First())
            .OrderBy(productType => string.IsNullOrWhiteSpace(productType.DisplayName) ? productType.Name : productType.DisplayName,
                StringComparer.InvariantCultureIgnoreCase)
            .ToList();

        if (productTypes.Any())
            await _staticCacheManager.SetAsync(key, productTypes);

        return (productTypes, null);
    }

    /// <summary>
    /// Loads the definition and attributes for the specified product type from Amazon.
    /// </summary>
    /// <remarks>This method downloads the product type definition and its schema from Amazon, parses the
    /// attributes, and saves them for future use. Errors during retrieval or parsing are logged for
    /// troubleshooting.</remarks>
    /// <param name="account">The Amazon account to use for authenticating and retrieving the product type definition. Cannot be null.</param>
    /// <param name="productType">The identifier of the product type for which to load attributes. Cannot be null or whitespace.</param>
    /// <returns>A tuple containing the number of attributes loaded and an error message if the operation fails. If the
    /// operation is successful, the error message will be null; otherwise, the count of attributes will be zero and the
    /// error message will describe the failure.</returns>
    public virtual async Task<(int attributesCount, string error)> LoadProductTypeAttributesAsync(
        AmazonAccount account,
        string productType)
    {
        ArgumentNullException.ThrowIfNull(account);

        productType = productType?.Trim().ToUpperInvariant();
        if (string.IsNullOrEmpty(productType))
            return (0, "Amazon product type is required.");

        if (!AmazonAccountService.HasCredentials(account))
            return (0, "Amazon SP-API CLIENT_ID, CLIENT_SECRET, and Refresh Token are required.");

        var definitionResponse = await _amazonHttpClient.GetProductTypeDefinitionAsync(account, productType);
        var schemaLink = definitionResponse.Data?.Schema?.Link?.Resource;
        if (!definitionResponse.IsSuccess || string.IsNullOrWhiteSpace(schemaLink))
        {
            var error = definitionResponse.IsSuccess ? "Amazon did not return a schema link." : definitionResponse.Error;
            await _logService.LogAsync(account, AmazonLogType.Catalog, AmazonLogLevel.Error,
                $"Amazon product type definition {productType} could not be loaded: {error}",
                definitionResponse.FormatDetails());
            return (0, error);
        }

        var (schemaJson, downloadError) = await _amazonHttpClient.DownloadSchemaAsync(schemaLink);
        if (string.IsNullOrEmpty(schemaJson))
        {
            await _logService.LogAsync(account, AmazonLogType.Catalog, AmazonLogLevel.Error,
                $"Amazon product type definition {productType} schema download failed: {downloadError}",
                definitionResponse.FormatDetails());
            return (0, downloadError);
        }

        List<ProductTypeAttributeInfo> attributes;
        try
        {
            attributes = ProductTypeSchemaParser.Parse(schemaJson);
        }
        catch (Exception ex)
        {
            await _logService.LogAsync(account, AmazonLogType.Catalog, AmazonLogLevel.Error,
                $"Amazon product type definition {productType} could not be loaded: {ex.Message}",
                $"{ex}{Environment.NewLine}{Environment.NewLine}JSON Start:{Environment.NewLine}{GetStart(schemaJson)}");
            return (0, ex.Message);
        }

        if (!attributes.Any())
        {
            var error = $"Amazon product type definition {productType} returned no attributes.";
            await _logService.LogAsync(account, AmazonLogType.Catalog, AmazonLogLevel.Error,
                error,
                $"JSON Start:{Environment.NewLine}{GetStart(schemaJson)}{Environment.NewLine}{Environment.NewLine}{definitionResponse.FormatDetails()}");
            return (0, error);
        }

        await _attributeMapService.SaveProductTypeAsync(account.Id, productType,
            string.IsNullOrWhiteSpace(definitionResponse.Data.DisplayName) ? productType : definitionResponse.Data.DisplayName,
            attributes);

        await _logService.LogAsync(account, AmazonLogType.Catalog, AmazonLogLevel.Information,
            $"Amazon product type {productType} was loaded with {attributes.Count} properties ({attributes.Count(attribute => attribute.IsRequired)} required).",
            FormatProductTypeAttributes(attributes) + definitionResponse.FormatDetails());

        return (attributes.Count, null);
    }

    protected static string GetStart(string text)
    {
        if (!string.IsNullOrEmpty(text) && text.Length > 2000)
            return text.Substring(0, 2000) + " ...";

        return text;
    }
}
