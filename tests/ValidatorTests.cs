/*
 * Checks the admin validators as resolved from a running ShopHost: configuration values at, inside
 * and just past their bounds, and account rules that switch on or off with other fields of the
 * form. Each test builds a host and calls CreateClient before resolving any validator. ErrorsAsync
 * reduces a validation result to the failing property names, so an empty string means the model
 * passed.
 */
using FluentValidation;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;
using Xunit;

namespace MelveVo.Plugin.Marketplace.Amazon.Tests;

/// <summary>
/// The rules of the admin validators (src/Areas/Admin/Validators), as the host registers them
/// </summary>
public class ValidatorTests
{
    /// <summary>
    /// Distinct lists a property that breaks two rules only once, and Order makes the text
    /// independent of rule order; failures on MaxAttempts and LogRetentionDays give
    /// "LogRetentionDays,MaxAttempts".
    /// </summary>
    static async Task<string> ErrorsAsync<T>(ShopHost host, T model) =>
        string.Join(",", (await host.Get<IValidator<T>>().ValidateAsync(model)).Errors.Select(error => error.PropertyName).Distinct().Order());

    [Fact]
    public async Task ConfigurationValuesMustBeInRange()
    {
        await using var host = new ShopHost();
        host.CreateClient();

        // Upper bounds pass here: 365 PII days, 100 attempts, 5000 listings and 10,000 price and
        // quantity updates, with zero log days also allowed.
        Assert.Equal("", await ErrorsAsync(host, new ConfigurationModel { LogRetentionDays = 0, PiiRetentionDays = 365, MaxAttempts = 100, ListingsPerRun = 5000, PriceQuantityPerRun = 10_000 }));
        // Lower bounds of 1 pass, and 999 log retention days is accepted.
        Assert.Equal("", await ErrorsAsync(host, new ConfigurationModel { LogRetentionDays = 999, PiiRetentionDays = 1, MaxAttempts = 1, ListingsPerRun = 1, PriceQuantityPerRun = 1 }));
        // Each value is one step past a bound, so all five properties fail.
        Assert.Equal("ListingsPerRun,LogRetentionDays,MaxAttempts,PiiRetentionDays,PriceQuantityPerRun",
            await ErrorsAsync(host, new ConfigurationModel { LogRetentionDays = -1, PiiRetentionDays = 366, MaxAttempts = 0, ListingsPerRun = 5001, PriceQuantityPerRun = 0 }));
        // Every other value is in range, so Single requires the PII rule to be the sole failure.
        var errors = await host.Get<IValidator<ConfigurationModel>>().ValidateAsync(new ConfigurationModel { PiiRetentionDays = 0, MaxAttempts = 1, ListingsPerRun = 1, PriceQuantityPerRun = 1 });
        Assert.Equal("Personal data retention must be between 1 and 365 days.", errors.Errors.Single().ErrorMessage);
    }

    [Fact]
    public async Task AccountRulesFollowTheFormsChoices()
    {
        await using var host = new ShopHost();
        host.CreateClient();
        // A fresh valid baseline per case, changed by a with copy, ties each failure to the
        // properties that case alters.
        AccountModel Valid() => new()
        {
            Name = "US shop", MarketplaceId = "ATVPDKIKX0DER", StoreId = 1, ClientId = "id", ClientSecret = "secret", RefreshToken = "token", SellerId = "seller",
            HandlingDays = 2, VirtualCustomerEmail = "buyer@shop.example", ImportOrders = true, UploadTracking = true, DefaultCarrierCode = "UPS"
        };

        Assert.Equal("", await ErrorsAsync(host, Valid()));
        Assert.Equal("ClientId,MarketplaceId,Name,StoreId", await ErrorsAsync(host, Valid() with { Name = "", MarketplaceId = "XX", StoreId = 0, ClientId = null }));
        Assert.Equal("DefaultProductType,DefaultQuantity,HandlingDays,MaxQuantity,PriceMarkupPercent,QuantityReserve", await ErrorsAsync(host,
            Valid() with { DefaultProductType = "shirt", HandlingDays = 31, PriceMarkupPercent = -91, QuantityReserve = -1, MaxQuantity = -1, DefaultQuantity = -1 }));

        // saved secrets need not be entered again; the sandbox needs no seller; tracking off needs no carrier
        Assert.Equal("", await ErrorsAsync(host, Valid() with { ClientSecret = "", RefreshToken = "", HasClientSecret = true, HasRefreshToken = true }));
        // Without the saved flags, blank secrets are required.
        Assert.Equal("ClientSecret,RefreshToken", await ErrorsAsync(host, Valid() with { ClientSecret = "", RefreshToken = "" }));
        Assert.Equal("", await ErrorsAsync(host, Valid() with { SellerId = "", UseSandbox = true, UploadTracking = false, DefaultCarrierCode = "" }));
        // Outside the sandbox and with tracking upload on, both seller and carrier are required.
        Assert.Equal("DefaultCarrierCode,SellerId", await ErrorsAsync(host, Valid() with { SellerId = "", DefaultCarrierCode = "" }));

        // the virtual customer's email is checked when orders are imported or an email is given
        Assert.Equal("", await ErrorsAsync(host, Valid() with { ImportOrders = false, VirtualCustomerEmail = "" }));
        // With import off, a given email is still checked for format.
        Assert.Equal("VirtualCustomerEmail", await ErrorsAsync(host, Valid() with { ImportOrders = false, VirtualCustomerEmail = "not-an-email" }));
        // Importing orders makes the email required.
        Assert.Equal("VirtualCustomerEmail", await ErrorsAsync(host, Valid() with { VirtualCustomerEmail = "" }));
    }
}
