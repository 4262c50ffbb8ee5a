/*
 * Uploads a batch of listings of one account. It loads the store, marketplace language, products
 * and attribute combinations once and, when the account links by GTIN, searches Amazon's catalog
 * for all the batch's GTINs in one call. Each listing then goes through UploadListingAsync with
 * these shared lookups. Its true, false or null result is counted as succeeded, failed or skipped
 * in the caller's AmazonRunResult.
 */
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using MelveVo.Plugin.Marketplace.Amazon.Domain.Lookups;
using MelveVo.Plugin.Marketplace.Amazon.Infrastructure;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Services.Directory;
using Nop.Services.Media;
using Nop.Services.Plugins;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

public partial class AmazonManager
{
    public async Task UploadListingRowsAsync(AmazonAccount account, IList<AmazonListing> listings, bool force, AmazonRunResult result)
    {
        // An empty batch returns before any lookup.
        if (!listings.Any()) return;

        var marketplace = AmazonAccountService.GetMarketplace(account);
        var store = await _storeService.GetStoreByIdAsync(account.StoreId);
        var language = await _listingBuilder.GetMarketplaceLanguageAsync(account, marketplace);
        var products = await _productService.GetProductsByIdsAsync(listings.Select(listing => listing.ProductId).Distinct().ToArray());
        var productById = products.ToDictionary(product => product.Id);

        var combinationIds = listings.Where(listing => listing.CombinationId > 0)
            .Select(listing => listing.CombinationId).Distinct().ToArray();
        // Combinations are read in one query; with none, the empty dictionary makes every lookup,
        // including CombinationId 0, give null.
        var combinationById = combinationIds.Any()
            ? (await _productAttributeCombinationRepository.Table
                .Where(combination => combinationIds.Contains(combination.Id)).ToListAsync())
                .ToDictionary(combination => combination.Id)
            : new Dictionary<int, ProductAttributeCombination>();

        IDictionary<string, IList<CatalogItem>> catalogItems = new Dictionary<string, IList<CatalogItem>>();
        IDictionary<string, string> searchErrors = new Dictionary<string, string>();
        if (account.LinkByGtin)
        {
            // Only listings whose effective GTIN and GTIN type are both known join the search,
            // each as a value and identifier type pair.
            var gtins = listings.Select(listing =>
            {
                var gtin = _listingBuilder.GetEffectiveGtin(account, productById.GetValueOrDefault(listing.ProductId), combinationById.GetValueOrDefault(listing.CombinationId), out var gtinType);
                return gtin != null && gtinType != null ? (gtin, gtinType.Value.ToIdentifierType()) : ((string, string)?)null;
            }).Where(gtin => gtin != null).Select(gtin => gtin!.Value).ToList();
            // Search results and per-GTIN errors are keyed by GTIN value and read by
            // UploadListingAsync.
            if (gtins.Any()) (catalogItems, searchErrors) = await FindCatalogItemsByGtinAsync(account, gtins);
        }

        // Parents sort first (true before false in descending order), then by id, so a parent in
        // the batch is uploaded before its combination listings.
        foreach (var listing in listings.OrderByDescending(listing => listing.IsParent).ThenBy(listing => listing.Id))
        {
            // Counting as processed before the upload puts every listing in exactly one of
            // succeeded, failed or skipped.
            result.Processed++;

            try
            {
                var uploaded = await UploadListingAsync(new AmazonListingContext
                {
                    Account = account,
                    Marketplace = marketplace,
                    Store = store,
                    Listing = listing,
                    Product = productById.GetValueOrDefault(listing.ProductId),
                    Combination = combinationById.GetValueOrDefault(listing.CombinationId),
                    LanguageId = language?.Id ?? 0
                }, force, catalogItems, searchErrors);
                if (uploaded == true) result.Succeeded++;
                else if (uploaded == false) result.Failed++;
                else result.Skipped++;
            }
            catch (Exception exception)
            {
                result.Failed++;

                // An exception fails the listing with the full exception text as details, and the
                // batch goes on with the next listing.
                await FailListingAsync(account, listing, exception.Message, null, exception.ToString());
            }
        }
    }
}
