/*
 * Builds the full listing payload for one product or combination. It first copies identifiers and
 * account defaults from the context, then fills the name, brand, description, bullet points and
 * images, recording in Sources where each value came from. Parent listings get a variation theme
 * and mapped attributes and return early. Child listings add the parent SKU and their variation
 * attributes. Every non-parent listing then gets a GTIN or an exemption flag, followed by price
 * and quantity from PrepareOfferAsync.
 */
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Services.Catalog;
using Nop.Services.Directory;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

public partial class AmazonListingBuilder
{
    public virtual async Task<AmazonListingData> PrepareListingDataAsync(AmazonListingContext context)
    {
        var account = context.Account;
        var product = context.Product;
        var listing = context.Listing;
        var languageId = context.LanguageId;

        // ConditionType falls back to the plugin default when the account's value is blank.
        // HandlingDays falls back when the account value is zero or negative, so HandlingDays 0
        // becomes AmazonDefaults.DefaultHandlingDays.
        var data = new AmazonListingData
        {
            Sku = listing.Sku,
            ProductType = context.ProductType,
            Requirements = AmazonDefaults.ListingRequirements,
            MarketplaceId = context.Marketplace.Id,
            CurrencyCode = context.Marketplace.CurrencyCode,
            LanguageTag = context.Marketplace.LanguageTag,
            ConditionType = string.IsNullOrWhiteSpace(account.ConditionType) ? AmazonDefaults.DefaultConditionType : account.ConditionType,
            HandlingDays = account.HandlingDays > 0 ? account.HandlingDays : AmazonDefaults.DefaultHandlingDays
        };

        // The null-conditional Trim leaves a missing localized name as null, so the Sources entry
        // below is skipped.
        data.ItemName = (await _localizationService.GetLocalizedAsync(product, p => p.Name, languageId))?.Trim();
        data.BrowseNodeId = context.BrowseNodeId;

        data.Sources[AmazonDefaults.ConditionTypeProperty] = $"Constant {data.ConditionType}, the account's configured condition type";

        if (!string.IsNullOrWhiteSpace(data.ItemName))
            data.Sources[AmazonDefaults.ItemNameProperty] = "Localised product name";

        // The same manufacturer name fills both Brand and Manufacturer, and both share one Sources
        // label.
        var brand = await GetManufacturerNameAsync(product, languageId);
        data.Brand = brand;
        data.Manufacturer = brand;

        if (!string.IsNullOrWhiteSpace(brand))
            data.Sources[AmazonDefaults.BrandProperty] = data.Sources[AmazonDefaults.ManufacturerProperty] = "Product manufacturer";

        if (account.IncludeDescription)
        {
            // Prefer the localized full description; otherwise fall back
            // to the short description.
            var fullDescription = await _localizationService.GetLocalizedAsync(product, p => p.FullDescription, languageId);
            var shortDescription = await _localizationService.GetLocalizedAsync(product, p => p.ShortDescription, languageId);

            // The full description is used only if it still has text after HTML is stripped. A
            // full description made only of markup therefore falls back to the short description.
            var useFullDescription = !string.IsNullOrWhiteSpace(StripHtml(fullDescription, false));
            var description = StripHtml(useFullDescription ? fullDescription : shortDescription, false);

            // This is a hard cut at MaxDescriptionLength characters, with no regard for word
            // boundaries.
            data.Description = description.Length > AmazonDefaults.MaxDescriptionLength
                ? description[..AmazonDefaults.MaxDescriptionLength]
                : description;

            // Bullet points always come from the short description, even when the full description
            // supplied Description.
            data.BulletPoints = GetBulletPoints(shortDescription);

            if (!string.IsNullOrWhiteSpace(data.Description))
                data.Sources[AmazonDefaults.ProductDescriptionProperty] = useFullDescription
                    ? $"Localised full description, stripped of HTML and limited to {AmazonDefaults.MaxDescriptionLength} characters"
                    : $"Localised short description, stripped of HTML and limited to {AmazonDefaults.MaxDescriptionLength} characters";

            if (data.BulletPoints.Any())
                data.Sources[AmazonDefaults.BulletPointProperty] = $"Up to {AmazonDefaults.MaxBulletPoints} lines from the description's bulleted list, each up to {AmazonDefaults.MaxBulletPointLength} characters";
        }

        if (account.IncludeImages)
        {
            var (mainImageUrl, otherImageUrls) = await GetImageUrlsAsync(product, context.Combination, context.Store);

            data.MainImageUrl = mainImageUrl;
            data.OtherImageUrls = otherImageUrls;

            // The label depends only on whether a combination exists, not on whether one of its
            // pictures was actually picked.
            if (!string.IsNullOrWhiteSpace(mainImageUrl))
                data.Sources[AmazonDefaults.MainProductImageProperty] = context.Combination is not null ? "The combination's image, falling back to the product's first picture" : "The product's first picture";

            // Only as many other images get a source as there are slots.
            for (var i = 1; i <= Math.Min(otherImageUrls.Count, AmazonDefaults.MaxOtherImages); i++)
                data.Sources[$"{AmazonDefaults.OtherProductImageProperty}{i}"] = $"The product's #{i + 1} picture";
        }

        if (!string.IsNullOrWhiteSpace(data.BrowseNodeId))
            data.Sources[AmazonDefaults.RecommendedBrowseNodesProperty] = "The browse node configured for the product's Amazon category";

        // Parents return before the GTIN and offer steps, so a parent listing never carries a
        // GTIN, an exemption, a price or a quantity.
        if (listing.IsParent)
        {
            data.ParentageLevel = AmazonDefaults.ParentageParent;

            data.VariationTheme = await GetVariationThemeAsync(product, context.SchemaThemes);

            AddVariationSources(data);

            if (context.SendMappedAttributes)
                await PrepareMappedAttributesAsync(context, data);

            return data;
        }

        // A CombinationId above 0 marks a child listing. A value of 0 leaves a standalone listing
        // with no parentage fields.
        if (listing.CombinationId > 0)
        {
            data.ParentageLevel = AmazonDefaults.ParentageChild;
            data.ParentSku = context.ParentSku;

            data.VariationTheme = await GetVariationThemeAsync(product, context.SchemaThemes);

            // Only the attribute map is kept here. The theme tokens are discarded because the
            // theme comes from the product's first combination via GetVariationThemeAsync.
            var (_, variationAttributes) = await GetVariationAttributesAsync(context.Combination);

            data.VariationAttributes = variationAttributes;

            AddVariationSources(data);
        }

        // This runs after VariationAttributes is set, because PrepareMappedAttributesAsync skips
        // any Amazon attribute already present there.
        if (context.SendMappedAttributes)
            await PrepareMappedAttributesAsync(context, data);

        var gtin = GetGtin(product, context.Combination);

        if (gtin is not null)
        {
            data.Gtin = gtin.Value.Value;
            data.GtinType = gtin.Value.Type;

            // ClassifyGtin is run again on the combination's GTIN only to word the source. An
            // invalid combination GTIN yields "product's", matching GetGtin's fallback.
            data.Sources[AmazonDefaults.ExternalProductIdProperty] = $"The {(ClassifyGtin(context.Combination?.Gtin) is not null ? "combination's" : "product's")} {gtin.Value.Type.ToUpperInvariant()}, sanitized of non-numeric characters";
        }
        else
        {
            // Products without a GTIN request the exemption when the
            // account allows listing products without a GTIN.
            data.IdentifierExemption = account.ListProductsWithoutGtin;

            if (data.IdentifierExemption)
                data.Sources[AmazonDefaults.ProductIdentifierExemptionProperty] = "The account's setting to list products without a GTIN";
        }

        // Price and quantity are added only when the account enables their upload. A price error
        // becomes a warning rather than stopping the build.
        await PrepareOfferAsync(data, context);

        return data;
    }
}
