/*
 * Builds a preview of the listing data that would be sent to Amazon for one SKU and product type,
 * and on request sends it to Amazon's listings put call for validation. The SKU is first resolved
 * to a shop product, and sometimes a combination, through several lookups. The listing is then
 * taken from storage or built as an unsaved pending placeholder. Problems that block the preview
 * are set in Error and end the method early, while non-blocking observations are collected in
 * Notes. Validation runs only after the license check passes, and its outcome is logged with
 * listing diagnostics.
 */
using System.Globalization;
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Orders;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Provides manager functionalities.
/// </summary>
public partial class AmazonManager
{
    /// <summary>
    /// Prepares Amazon listing data for the UI.
    /// </summary>
    public virtual async Task<AmazonListingPreview> PreviewListingAsync(AmazonAccount account, string productType, string sku, bool validate)
    {
        // A null account throws here, before any lookup runs.
        ArgumentNullException.ThrowIfNull(account);

        // Trimming the SKU and upper-casing the product type normalize the input, so " shirt "
        // becomes "SHIRT"; null input stays null and is rejected below.
        sku = sku?.Trim();
        productType = productType?.Trim().ToUpperInvariant();

        AmazonListingPreview preview = new() { Sku = sku, ProductType = productType };
        var marketplace = AmazonAccountService.GetMarketplace(account);
        // The marketplace check runs before the SKU check, so an inactive marketplace is reported
        // even when the SKU is also missing.
        if (marketplace == null)
        {
            preview.Error = "Marketplace is not active.";
            return preview;
        }

        if (string.IsNullOrEmpty(sku) || string.IsNullOrEmpty(productType))
        {
            preview.Error = "SKU and Amazon product type are required.";
            return preview;
        }

        ProductAttributeCombination combination = null;
        AmazonListing listing = null;
        // Resolution order is product SKU, then combination SKU, then a stored listing with this
        // SKU, then a numeric product id; each step runs only while no product has been found.
        var product = await _productService.GetProductBySkuAsync(sku);
        if (product == null)
        {
            combination = await _productAttributeService.GetProductAttributeCombinationBySkuAsync(sku);
            if (combination != null)
            {
                product = await _productService.GetProductByIdAsync(combination.ProductId);
            }
        }

        if (product == null)
        {
            // A listing found here is kept, so the refresh by product and combination further down
            // is skipped.
            listing = await _listingService.GetListingBySkuAsync(account.Id, sku);
            if (listing != null)
            {
                product = await _productService.GetProductByIdAsync(listing.ProductId);
                if (listing.CombinationId > 0)
                {
                    combination = await _productAttributeService.GetProductAttributeCombinationByIdAsync(listing.CombinationId);
                }
            }
        }

        // The last fallback treats the SKU as a product id after leading '#' characters are
        // stripped, so "#42" and "##42" both give 42; NumberStyles.None rejects signs, spaces and
        // separators such as "-5" or "4,2".
        if (product == null && int.TryParse(sku.TrimStart('#'), NumberStyles.None, CultureInfo.InvariantCulture, out var productId))
        {
            product = await _productService.GetProductByIdAsync(productId);
        }

        // A deleted product is reported as not found, just like a missing one.
        if (product == null || product.Deleted)
        {
            preview.Error = $"Product with SKU \"{sku}\" was not found.";
            return preview;
        }

        preview.Product = product;
        preview.Combination = combination;
        // All combinations of the product are loaded here; they decide IsParent and supply the
        // child SKUs for the parent note.
        var combinations = await _productAttributeService.GetAllProductAttributeCombinationsAsync(product.Id);

        //refresh listing after product/combination resolution
        listing ??= await _listingService.GetListingAsync(account.Id, product.Id, combination?.Id ?? 0);
        // ListingExists reflects only a stored listing, because the placeholder is assigned after
        // this line.
        preview.ListingExists = listing != null;

        string parentSku = null;
        if (combination != null)
        {
            // A combination's parent SKU comes from the stored parent listing (combination id 0);
            // when that is missing it is computed from the product.
            var parentListing = await _listingService.GetListingAsync(account.Id, product.Id, 0);
            parentSku = parentListing?.Sku ?? _listingBuilder.GetSellerSku(account, product);
        }

        // The placeholder is never inserted. It is a parent only when no combination was resolved
        // and the product has combinations.
        listing ??= new AmazonListing
        {
            AccountId = account.Id,
            ProductId = product.Id,
            CombinationId = combination?.Id ?? 0,
            IsParent = combination == null && combinations.Any(),
            Sku = combination == null ? _listingBuilder.GetSellerSku(account, product) : _listingBuilder.GetSellerSku(account, product, combination, parentSku),
            Status = AmazonListingStatus.Pending
        };

        preview.Listing = listing;

        // An empty seller SKU from the builder means the product cannot be keyed under the
        // account's product key, so the preview stops.
        if (string.IsNullOrEmpty(listing.Sku))
        {
            preview.Error = $"Product does not meet the criteria to be listed with {account.ProductKey}.";
            return preview;
        }

        // Ineligibility adds a note only, and the preview continues.
        var ineligibilityReason = await GetIneligibilityReasonAsync(account, product);
        if (!string.IsNullOrEmpty(ineligibilityReason))
        {
            preview.Notes.Add($"Product does not meet the criteria to be listed with {account.ProductKey}: {ineligibilityReason}");
        }

        var (selectedProductType, browseNodeId) = await _listingService.GetEffectiveProductTypeAsync(account, product.Id, listing);
        preview.EffectiveProductType = selectedProductType?.Trim().ToUpperInvariant();
        // When no effective product type is found, EffectiveProductType is null and the comparison
        // is false, so the mismatch note is added.
        var sameProductType = string.Equals(preview.EffectiveProductType, productType, StringComparison.InvariantCultureIgnoreCase);
        if (!sameProductType)
        {
            preview.Notes.Add($"Product category details use {preview.EffectiveProductType}; preview uses selected product type {productType}.");
        }

        if (listing.IsParent)
        {
            // At most 10 non-blank child SKUs are shown, while the count in the note covers every
            // combination, including those with blank SKUs.
            var childSkus = combinations
                .Select(item => item.Sku)
                .Where(item => !string.IsNullOrWhiteSpace(item))
                .Take(10)
                .ToList();

            preview.Notes.Add($"This is a parent listing with {combinations.Count} eligible child variation(s). Variation relationships and child attributes are not submitted by this release." +
                (childSkus.Any() ? " (" + string.Join(", ", childSkus) + ")" : string.Empty));
        }
        else
        {
            var gtin = _listingBuilder.GetGtin(product, combination);
            // ASIN notes follow a precedence: an explicit ASIN choice other than the new-product
            // value comes first, then a previous link by GTIN, then a possible GTIN link when no
            // data hash is stored; a new-product choice suppresses all three.
            var asinChoice = await GetAsinChoiceAsync(listing);
            var createsNewAsin = string.Equals(asinChoice, AmazonDefaults.AsinChoiceNewProduct, StringComparison.InvariantCultureIgnoreCase);
            if (!string.IsNullOrEmpty(asinChoice) && !createsNewAsin)
            {
                preview.Notes.Add($"Listing is configured to link to existing ASIN {asinChoice}.");
            }
            else if (!createsNewAsin && listing.LinkedByGtin && !string.IsNullOrEmpty(listing.Asin))
            {
                preview.Notes.Add($"Listing was linked to existing ASIN {listing.Asin} by GTIN.");
            }
            else if (!createsNewAsin && account.LinkByGtin && gtin.HasValue && string.IsNullOrEmpty(listing.DataHash))
            {
                preview.Notes.Add($"Existing GTIN {gtin.Value.Value} may link to an existing ASIN.");
            }

            // This note is added whenever a GTIN is missing and the account does not allow listing
            // without one, whichever ASIN note was added.
            if (!gtin.HasValue && !account.ListProductsWithoutGtin)
            {
                preview.Notes.Add("No GTIN found; full listing creation would be skipped unless product-without-GTIN listing is enabled.");
            }
        }

        // A stored data hash with mapped attributes not yet sent means the mapped attributes would
        // not reach Amazon unless the account updates listed products.
        if (!string.IsNullOrEmpty(listing.DataHash) && !listing.MappedAttributesSent && !account.UpdateListedProducts)
        {
            preview.Notes.Add("Mapped Amazon attributes are new and require the update listed products setting.");
        }

        var language = await _listingBuilder.GetMarketplaceLanguageAsync(account, marketplace);
        // The label reads like "English (en-US)", or null when no marketplace language is found.
        preview.LanguageName = language == null ? null : $"{language.Name} ({language.LanguageCulture})";

        // The browse node is passed only when the selected product type matches the effective one,
        // so a category from another product type is never mixed in.
        var context = new AmazonListingContext
        {
            Account = account,
            Marketplace = marketplace,
            Store = await _storeService.GetStoreByIdAsync(account.StoreId),
            Listing = listing,
            Product = product,
            Combination = combination,
            ParentSku = parentSku,
            ProductType = productType,
            BrowseNodeId = sameProductType ? browseNodeId : null,
            SendMappedAttributes = true,
            LanguageId = language?.Id ?? 0
        };

        if (listing.IsParent || listing.CombinationId > 0)
        {
            // Variation themes from the product type schema are fetched only for parent and child
            // listings.
            context.SchemaThemes = (await GetProductTypeSchemaAsync(account, productType)).VariationThemes;
        }

        // The put request is derived from the prepared data, so the mapping check below looks at
        // exactly what would be sent.
        preview.Data = await _listingBuilder.PrepareListingDataAsync(context);
        preview.Request = AmazonListingBuilder.BuildPutRequest(preview.Data);

        var mapping = await _attributeMapService.GetMappingAsync(account.Id, productType);
        // Each mapped attribute missing from the request keys is listed as required or
        // conditionally required; other missing attributes and all parent listings are ignored.
        if (mapping != null && !listing.IsParent)
        {
            var attributes = preview.Request.Attributes;
            foreach (var attribute in mapping.Attributes.Values.Where(attribute => !attributes.ContainsKey(attribute.Name)))
            {
                if (attribute.IsRequired)
                {
                    preview.MissingRequired.Add(attribute.Name);
                }
                else if (attribute.IsConditionallyRequired)
                {
                    preview.MissingConditional.Add(attribute.Name);
                }
            }
        }

        // Without validation, the method returns here, with no license check and no remote call.
        if (!validate)
        {
            return preview;
        }

        // Validated is set before the license check, so a license failure still shows as a
        // validation attempt with its error.
        preview.Validated = true;
        var licenseValidationError = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(licenseValidationError))
        {
            preview.ValidationError = licenseValidationError;
            return preview;
        }

        // A failed call keeps the error text for the UI and logs it at Error level with
        // diagnostics, tied to the product and SKU.
        var validation = await _amazonHttpClient.PutListingsItemAsync(account, listing.Sku, preview.Request, true);
        if (!validation.IsSuccess)
        {
            preview.ValidationError = validation.Error;
            await _logService.LogAsync(account, AmazonLogType.ValidationListingsItemsSchema, AmazonLogLevel.Error,
                $"ValidationListingsItemsSchema for listing {listing.Sku} failed ({productType}): {validation.Error}",
                FormatListingDiagnostics(preview.Data) + validation.FormatDetails(), productId: product.Id, sku: listing.Sku);

            return preview;
        }

        preview.ValidationStatus = validation.Data?.Status;
        // A response without data gives a null status and an empty issue list.
        preview.ValidationIssues = validation.Data?.Issues ?? [];

        // Only ERROR-severity issues count, compared case-insensitively. For example, 3 issues
        // with one ERROR log at Warning and say "3 issue(s)" followed by the first issue.
        var validationIssueCount = preview.ValidationIssues.Count(issue => string.Equals(issue.Severity, "ERROR", StringComparison.InvariantCultureIgnoreCase));
        await _logService.LogAsync(account, AmazonLogType.ValidationListingsItemsSchema,
            validationIssueCount > 0 ? AmazonLogLevel.Warning : AmazonLogLevel.Info,
            $"ValidationListingsItemsSchema for listing {listing.Sku} completed ({productType}): {preview.ValidationStatus}, {preview.ValidationIssues.Count} issue(s)." +
                (validationIssueCount > 0 ? " First issue: " + FormatFirstError(preview.ValidationIssues): string.Empty),
            FormatListingDiagnostics(preview.Data) + validation.FormatDetails(), productId: product.Id, sku: listing.Sku);

        return preview;
    }
}
