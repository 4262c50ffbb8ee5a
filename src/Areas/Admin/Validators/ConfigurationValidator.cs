/*
 * Checks the admin configuration form for this Amazon marketplace plugin by registering one
 * FluentValidation rule per numeric setting in the constructor, each paired with an error text
 * looked up from the localization service by resource key.
 */
using FluentValidation;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Validators;

/// <summary>
/// Validator for <see cref="ConfigurationModel"/>.
/// </summary>
public class ConfigurationValidator : BaseNopValidator<ConfigurationModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationValidator"/> class.
    /// </summary>
    /// <param name="localizationService">Localization service.</param>
    public ConfigurationValidator(ILocalizationService localizationService)
    {
        // Unlike the other settings here, zero passes this check, and no upper limit is set.
        RuleFor(model => model.LogRetentionDays)
            .GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.MelveVo.Marketplace.Amazon.Error.LogRetentionMin"));

        // Both ends are inclusive, so 1 and 365 pass while 0 and 366 fail.
        RuleFor(model => model.PiiRetentionDays)
            .InclusiveBetween(1, 365)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.MelveVo.Marketplace.Amazon.Error.PiiRetentionRange"));

        // Values from 1 to 100 pass.
        RuleFor(model => model.MaxAttempts)
            .InclusiveBetween(1, 100)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.MelveVo.Marketplace.Amazon.Error.MaxAttemptsRange"));

        // Values from 1 to 5000 pass.
        RuleFor(model => model.ListingsPerRun)
            .InclusiveBetween(1, 5000)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.MelveVo.Marketplace.Amazon.Error.ListingsPerRunRange"));

        // This cap of 10,000 is twice the listings-per-run cap.
        RuleFor(model => model.PriceQuantityPerRun)
            .InclusiveBetween(1, 10_000)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.MelveVo.Marketplace.Amazon.Error.PriceQuantityPerRunRange"));
    }
}
