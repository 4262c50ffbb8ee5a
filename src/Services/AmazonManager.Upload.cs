/*
 * Uploads one listing (a parent, simple or combination listing) to Amazon and records the outcome
 * on the listing. It first checks eligibility. It then chooses between linking to an existing
 * Amazon product and sending full product data built with the product type schema. The ASIN to
 * link is either chosen by hand or found by GTIN in the search results gathered by
 * UploadListingRowsAsync. The request body is hashed so that an unchanged listed listing is not
 * sent again. A failed submission goes through FailListingAsync and returns false; an accepted one
 * updates the listing, logs success and returns true; every other exit returns null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Newtonsoft.Json.Linq;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Tax;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Amazon listings orchestration
/// </summary>
public partial class AmazonManager
{
    #region Uploads

    /// <summary>
    /// Uploads a parent or a simple listing to Amazon.
    /// Returns whether Amazon accepted the submission, or <c>null</c> when no submission was made
    /// </summary>
    protected virtual async Task<bool?> UploadListingAsync(AmazonListingContext context,
        bool force, IDictionary<string, IList<CatalogItem>> catalogItems, IDictionary<string, string> searchErrors)
    {
        var account = context.Account;
        var listing = context.Listing;
        var product = context.Product;

        // These three statuses mean the listing already exists on Amazon; an ineligible or
        // unchanged listed listing then only has SubmittedOnUtc refreshed instead of being skipped
        // or resent.
        var isListed = listing.Status is AmazonListingStatus.Submitted or AmazonListingStatus.Active or AmazonListingStatus.Inactive;

        var ineligibilityReason = await GetIneligibilityReasonAsync(account, product);
        // A combination listing whose variant was deleted is treated like any other ineligible
        // product.
        if (string.IsNullOrEmpty(ineligibilityReason) && listing.CombinationId > 0 && context.Combination is null)
            ineligibilityReason = "The product variant no longer exists in the store";
        if (!string.IsNullOrEmpty(ineligibilityReason))
        {
            // Unless forced, a listing already on Amazon keeps its status when it becomes
            // ineligible; only its submission time moves.
            if (isListed && !force)
            {
                listing.SubmittedOnUtc = DateTime.UtcNow;
                await _listingService.UpdateListingAsync(listing);
            }
            else
                await SkipListingAsync(account, listing, ineligibilityReason);

            return null;
        }

        //a combination listing shares its seller SKU with its parent listing
        if (listing.CombinationId > 0)
        {
            // The parent listing is the one with combination id 0; without it the SKU is derived
            // as for the product with no combination.
            var parentListing = await _listingService.GetListingAsync(account.Id, product.Id, 0);
            context.ParentSku = parentListing?.Sku ?? _listingBuilder.GetSellerSku(account, product, null, null);
        }

        //combinations may be added or removed without another editing of the product
        if (listing.IsParent)
            await AddMissingCombinationListingsAsync(account, product, listing);

        string linkedAsin = null;
        string catalogProductType = null;

        (string Value, string Type, string ExemptionType)? gtin = listing.IsParent ? null : _listingBuilder.GetGtin(product, context.Combination);

        //ASIN specified manually
        var asinChoice = await GetAsinChoiceAsync(listing);
        // The new-product marker is compared ignoring case; any other non-empty choice is taken as
        // the ASIN to link.
        var newProductRequested = string.Equals(asinChoice, AmazonDefaults.AsinChoiceNewProduct, StringComparison.InvariantCultureIgnoreCase);
        if (!string.IsNullOrEmpty(asinChoice) && !newProductRequested)
            linkedAsin = asinChoice;
        else if (!newProductRequested && account.LinkByGtin && gtin.HasValue)
        {
            //linked by GTIN before, or no product data uploaded yet
            if (listing.LinkedByGtin || string.IsNullOrEmpty(listing.DataHash))
            {
                // An ASIN already linked by GTIN is reused without consulting the search results.
                if (listing.LinkedByGtin && !string.IsNullOrEmpty(listing.Asin))
                    linkedAsin = listing.Asin;
                else
                {
                    //search request which failed
                    if (searchErrors.TryGetValue(gtin.Value.Value, out var searchError))
                    {
                        // If the GTIN search failed, the listing fails instead of being sent as a
                        // new product.
                        await FailListingAsync(account, listing, searchError, null, null);
                        return false;
                    }

                    if (catalogItems.TryGetValue(gtin.Value.Value, out var matches) && matches.Any())
                    {
                        var (catalogItem, skipReason) = await ChooseCatalogItemAsync(context, gtin.Value.Value, matches);
                        // A skip reason from choosing among the matches skips the listing instead
                        // of creating a new product.
                        if (!string.IsNullOrEmpty(skipReason))
                        {
                            await SkipListingAsync(account, listing, skipReason);
                            return null;
                        }

                        // With no chosen item and no skip reason, linkedAsin stays null and full
                        // product data is built below.
                        linkedAsin = catalogItem?.Asin;

                        catalogProductType = GetCatalogProductType(account, catalogItem);
                    }
                }
            }
        }

        AmazonListingData data;
        if (!string.IsNullOrEmpty(linkedAsin))
        {
            data = await _listingBuilder.PrepareOfferDataAsync(context, linkedAsin);
            data.MappingNotes.Add($"an existing Amazon product ({linkedAsin}) matches the product");
        }
        else
        {
            // Parent listings never need a GTIN; other listings without one are sent only when the
            // account allows it.
            if (!listing.IsParent && !gtin.HasValue && !account.ListProductsWithoutGtin)
            {
                await SkipListingAsync(account, listing, "the product GTIN is not registered with GS1 and the account settings require it.");
                return null;
            }

            (context.ProductType, context.BrowseNodeId) = await _listingService.GetEffectiveProductTypeAsync(account, product.Id, listing);

            //parent listing and variant-specific listings are not accepted without valid variation themes
            if (listing.IsParent || listing.CombinationId > 0)
                context.SchemaThemes = (await GetProductTypeSchemaAsync(account, context.ProductType)).VariationThemes;

            //a listing which has never been uploaded gets complete data,
            //next updates keep the attributes created by Amazon templates untouched
            context.SendMappedAttributes = string.IsNullOrEmpty(listing.DataHash) ||
                listing.MappedAttributesSent || account.UpdateListedProducts;

            data = await _listingBuilder.PrepareListingDataAsync(context);

            if (!context.SendMappedAttributes)
                data.MappingNotes.Add("the listing already exists and attributes created by Amazon templates are not updated");
        }

        var listingData = AmazonListingBuilder.BuildPutRequest(data);
        // The hash covers the whole built request, so any change in it resends a listed listing;
        // an equal hash without force only refreshes SubmittedOnUtc and returns null.
        var hash = AmazonListingBuilder.ComputeDataHash(listingData);

        //no change, skip resubmitting
        if (!force && isListed && string.Equals(listing.DataHash, hash, StringComparison.InvariantCultureIgnoreCase))
        {
            listing.SubmittedOnUtc = DateTime.UtcNow;
            await _listingService.UpdateListingAsync(listing);
            return null;
        }

        var response = await _amazonHttpClient.PutListingsItemAsync(account, listing.Sku, listingData);
        //ACCEPTED status is expected, anything else is treated as a failure
        if (!response.IsSuccess || !string.Equals(response.Data?.Status, AmazonSubmissionStatus.Accepted, StringComparison.InvariantCultureIgnoreCase))
        {
            // The message is the transport error if the call failed, otherwise the first issue,
            // otherwise the status. An INVALID answer for which FormatFirstError gives null yields
            // "Unexpected Amazon submission status INVALID".
            var errorMessage = !response.IsSuccess
                ? response.Error
                : FormatFirstError(response.Data?.Issues) ?? "Unexpected Amazon submission status " + response.Data?.Status;

            await FailListingAsync(account, listing, errorMessage, SerializeIssues(response.Data?.Issues),
                FormatListingDiagnostics(data) + response.FormatDetails());
            return false;
        }

        var offerOnly = data.Requirements == AmazonDefaults.OfferOnlyRequirements;

        listing.Status = AmazonListingStatus.Submitted;
        listing.DataHash = hash;
        listing.Attempts = 0;
        listing.NextAttemptOnUtc = null;
        listing.LastError = null;
        listing.LastIssues = SerializeIssues(response.Data!.Issues);
        listing.SubmittedOnUtc = DateTime.UtcNow;
        // LinkedByGtin records that offer-only data was sent; on the next upload it lets the GTIN
        // branch reuse the stored ASIN.
        listing.LinkedByGtin = offerOnly;
        // MappedAttributesSent feeds SendMappedAttributes on the next upload, so attributes once
        // sent keep being sent.
        listing.MappedAttributesSent = !offerOnly && data.MappedAttributes.Any();
        if (!listing.ProductTypeOverride)
        {
            // Unless overridden by hand, full data sets the product type from the data. Offer-only
            // data takes the catalog match's type, then the stored type, then the default, cut to
            // 100 characters.
            listing.ProductType = offerOnly
                ? CommonHelper.EnsureMaximumLength(catalogProductType ?? (string.IsNullOrWhiteSpace(listing.ProductType) ? AmazonDefaults.DefaultProductType : listing.ProductType), 100)
                : data.ProductType;
        }

        // The ASIN Amazon reports for the account's marketplace wins over the linked ASIN, which
        // wins over the stored one.
        listing.Asin = response.Data.Identifiers?.FirstOrDefault(identifier =>
                string.Equals(identifier.MarketplaceId, account.MarketplaceId, StringComparison.InvariantCultureIgnoreCase))?.Asin
            ?? linkedAsin ?? listing.Asin;
        // Price and quantity are only overwritten when this upload sent them.
        if (data.Price.HasValue)
            listing.LastPrice = data.Price;
        if (data.Quantity.HasValue)
            listing.LastQuantity = data.Quantity;
        await _listingService.UpdateListingAsync(listing);

        // Issues of any severity but ERROR count as warnings; two warnings A and B append " With 2
        // warnings: A; B" to the message.
        var warnings = response.Data.Issues?.Where(issue => !string.Equals(issue.Severity, "ERROR", StringComparison.InvariantCultureIgnoreCase)).ToList();
        var message = (offerOnly
            ? $"Listing {listing.Sku} has been added to an existing Amazon product {linkedAsin}"
            : $"Listing {listing.Sku} has been created with the product type {data.ProductType}.")
            + (data.MappedAttributes.Any() ? $" With {data.MappedAttributes.Count} mapped attributes." : "")
            + (warnings != null && warnings.Any() ? $" With {warnings.Count} warnings: {string.Join("; ", warnings.Select(issue => issue.Message))}" : "");

        await _logService.LogAsync(account, AmazonLogType.Listing, AmazonLogLevel.Success, message,
            FormatListingDiagnostics(data) + response.FormatDetails(), productId: listing.ProductId, sku: listing.Sku);

        // Guideline warnings from the builder are logged as a separate Warning entry.
        if (data.Warnings.Any())
        {
            await _logService.LogAsync(account, AmazonLogType.Listing, AmazonLogLevel.Warning,
                $"Listing {listing.Sku} does not follow all the guidelines: " + string.Join("; ", data.Warnings),
                FormatListingDiagnostics(data), productId: listing.ProductId, sku: listing.Sku);
        }

        return true;
    }

    #endregion
}
