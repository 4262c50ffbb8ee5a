/*
 * Exposes AmazonManager's steps to tests. The subclass resolves every constructor dependency from
 * one IServiceProvider through S, so a test builds it with ActivatorUtilities over a scope of the
 * host's services and gets the same registrations the jobs use. Each public method hands its
 * arguments to one manager step. ImportAsync creates a new AmazonRunResult, lets the step fill it
 * and returns it.
 */
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using MelveVo.Plugin.Marketplace.Amazon.Logger;
using MelveVo.Plugin.Marketplace.Amazon.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Caching;
using Nop.Core.Events;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Tax;
using Nop.Data;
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

namespace MelveVo.Plugin.Marketplace.Amazon.Tests;

/// <summary>
/// The manager with the steps that the listing and order jobs run after the licence check, opened to the tests
/// </summary>
public class JobsBehindLicence(IServiceProvider p) : AmazonManager(S<AddressSettings>(p), S<CurrencySettings>(p), S<CustomerSettings>(p), S<ZENDATRALogger>(p),
    S<IAddressService>(p), S<ICountryService>(p), S<ICurrencyService>(p), S<ICustomerService>(p), S<ICustomNumberFormatter>(p), S<IEncryptionService>(p),
    S<IEventPublisher>(p), S<IGenericAttributeService>(p), S<ILanguageService>(p), S<ILogger>(p), S<IOrderProcessingService>(p), S<IOrderService>(p),
    S<IProductAttributeFormatter>(p), S<IProductAttributeService>(p), S<IProductService>(p), S<IRepository<Product>>(p), S<IRepository<ProductAttributeCombination>>(p),
    S<ISettingService>(p), S<ISpecificationAttributeService>(p), S<IShipmentService>(p), S<IStateProvinceService>(p), S<IStaticCacheManager>(p),
    S<IStoreMappingService>(p), S<IStoreService>(p), S<TaxSettings>(p), S<AmazonAccountService>(p), S<AmazonAttributeMapService>(p), S<AmazonHttpClient>(p),
    S<AmazonListingBuilder>(p), S<AmazonListingService>(p), S<AmazonLogService>(p), S<AmazonOrderService>(p), S<TestDataPlugin>(p))
{
    /// <summary>
    /// GetRequiredService throws when a type is not registered, so a missing service fails at
    /// construction instead of passing null into the manager.
    /// </summary>
    static T S<T>(IServiceProvider provider) => provider.GetRequiredService<T>();

    public async Task<AmazonRunResult> ImportAsync(AmazonAccount account)
    {
        var result = new AmazonRunResult();
        // The step writes its counts and messages into the result it is given, so this new
        // instance holds only this account's run.
        await ImportAccountOrdersAsync(account, result);
        return result;
    }

    public Task<(int Confirmed, string Error)> SendTrackingAsync(AmazonAccount account, AmazonOrder record) => SendOrderTrackingAsync(account, record);

    public Task<string> RefreshAsync(AmazonAccount account, AmazonListing listing) => RefreshListingAsync(account, listing);

    public Task<string> RemoveAsync(AmazonAccount account, AmazonListing listing) => RemoveListingAsync(account, listing);

    public Task EnqueueAsync(AmazonAccount account) => EnqueueAutomaticAsync(account);
}
