/*
 * Checks an Amazon marketplace account form model using FluentValidation rules declared once in
 * the constructor. Each rule pairs a check with an error text fetched from the localization
 * service, under a key that starts with AmazonDefaults.ResourceName. Several requirements depend
 * on other fields of the same model, such as the sandbox flag, the stored-credential flags and the
 * order-import and tracking switches. As a result, a field can be optional in one configuration
 * and required in another.
 */
using FluentValidation;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Validators;

/// <summary>
/// Represents a validator of the <see cref="AccountModel"/>.
/// </summary>
public class AccountValidator : BaseNopValidator<AccountModel>
{
    /// <summary>
    /// Rules are only registered here and run each time the model is validated; the localization
    /// service is used only to produce message texts.
    /// </summary>
    public AccountValidator(ILocalizationService localizationService)
    {
        RuleFor(model => model.Name)
            .NotEmpty()
            .WithMessageAwait(localizationService
                .GetResourceAsync($"{AmazonDefaults.ResourceName}Account.Fields.Name.Required"));

        // A marketplace id passes only when AmazonDefaults.GetMarketplace returns an entry for it,
        // so an unknown id fails with the Required message.
        RuleFor(model => model.MarketplaceId)
            .Must(marketplaceId => AmazonDefaults.GetMarketplace(marketplaceId) != null)
            .WithMessageAwait(localizationService
                .GetResourceAsync($"{AmazonDefaults.ResourceName}Account.Fields.MarketplaceId.Required"));

        // A StoreId of 0 fails and 1 passes.
        RuleFor(model => model.StoreId)
            .GreaterThan(0)
            .WithMessageAwait(localizationService
                .GetResourceAsync($"{AmazonDefaults.ResourceName}Account.Fields.StoreId.Required"));

        RuleFor(model => model.ClientId)
            .NotEmpty()
            .WithMessageAwait(localizationService
                .GetResourceAsync($"{AmazonDefaults.ResourceName}Account.Fields.ClientId.Required"));

        // When HasClientSecret is true, an empty ClientSecret passes; the RefreshToken rule below
        // follows the same pattern with HasRefreshToken.
        RuleFor(model => model.ClientSecret)
            .NotEmpty()
            .When(model => !model.HasClientSecret)
            .WithMessageAwait(localizationService
                .GetResourceAsync($"{AmazonDefaults.ResourceName}Account.Fields.ClientSecret.Required"));

        RuleFor(model => model.RefreshToken)
            .NotEmpty()
            .When(model => !model.HasRefreshToken)
            .WithMessageAwait(localizationService
                .GetResourceAsync($"{AmazonDefaults.ResourceName}Account.Fields.RefreshToken.Required"));

        // SellerId may be left blank only when UseSandbox is set.
        RuleFor(model => model.SellerId)
            .NotEmpty()
            .When(model => !model.UseSandbox)
            .WithMessageAwait(localizationService
                .GetResourceAsync($"{AmazonDefaults.ResourceName}Account.Fields.SellerId.Required"));

        // Blank or whitespace values skip the pattern check; any other value must match
        // AmazonDefaults.ProductTypeRegexPattern.
        RuleFor(model => model.DefaultProductType)
            .Matches(AmazonDefaults.ProductTypeRegexPattern)
            .When(model => !string.IsNullOrWhiteSpace(model.DefaultProductType))
            .WithMessageAwait(localizationService
                .GetResourceAsync($"{AmazonDefaults.ResourceName}Account.Fields.DefaultProductType.Validation"));

        // Bounds are inclusive: 1 and 30 pass, while 0 and 31 fail.
        RuleFor(model => model.HandlingDays)
            .InclusiveBetween(1, 30)
            .WithMessageAwait(localizationService
                .GetResourceAsync($"{AmazonDefaults.ResourceName}Account.Fields.HandlingDays.Validation"));

        // Negative markups are allowed down to -90 inclusive; -91 and 1001 fail.
        RuleFor(model => model.PriceMarkupPercent)
            .InclusiveBetween(-90, 1000)
            .WithMessageAwait(localizationService
                .GetResourceAsync($"{AmazonDefaults.ResourceName}Account.Fields.PriceMarkupPercent.Validation"));

        // Zero passes and only negative values fail; the MaxQuantity and DefaultQuantity rules
        // below use the same bound.
        RuleFor(model => model.QuantityReserve)
            .GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService
                .GetResourceAsync($"{AmazonDefaults.ResourceName}Account.Fields.QuantityReserve.Validation"));

        RuleFor(model => model.MaxQuantity)
            .GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService
                .GetResourceAsync($"{AmazonDefaults.ResourceName}Account.Fields.MaxQuantity.Validation"));

        RuleFor(model => model.DefaultQuantity)
            .GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService
                .GetResourceAsync($"{AmazonDefaults.ResourceName}Account.Fields.DefaultQuantity.Validation"));

        // The When condition covers both NotEmpty and IsEmailAddress, because FluentValidation
        // applies a condition to every preceding validator in the chain by default. For example,
        // ImportOrders false with a blank email skips both checks, while ImportOrders true with a
        // blank email fails NotEmpty.
        RuleFor(model => model.VirtualCustomerEmail)
            .NotEmpty()
            .WithMessageAwait(localizationService
                .GetResourceAsync($"{AmazonDefaults.ResourceName}Account.Fields.VirtualCustomerEmail.Validation"))
            .IsEmailAddress()
            .When(model => model.ImportOrders || !string.IsNullOrWhiteSpace(model.VirtualCustomerEmail))
            .WithMessageAwait(localizationService
                .GetResourceAsync($"{AmazonDefaults.ResourceName}Account.Fields.VirtualCustomerEmail.Validation"));

        // A carrier code is required only when UploadTracking is set.
        RuleFor(model => model.DefaultCarrierCode)
            .NotEmpty()
            .When(model => model.UploadTracking)
            .WithMessageAwait(localizationService
                .GetResourceAsync($"{AmazonDefaults.ResourceName}Account.Fields.DefaultCarrierCode.Required"));
    }
}
