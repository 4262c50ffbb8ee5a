/*
 * Keeps the local listing queue for an Amazon account. It decides whether a catalog product may be
 * listed, then writes one listing row for the product and one for each of its attribute
 * combinations. It also formats Amazon issue lists for storage, caches product type schemas
 * fetched from the API, clears the plugin cache and prunes old log records. EnqueueProductAsync
 * checks eligibility, derives the parent SKU, and calls SaveListingRowAsync for the parent before
 * any child, because child SKUs are built from the parent row's stored SKU.
 * AddMissingCombinationListingsAsync takes the same route for a parent that already exists, but
 * fills only the gaps.
 */
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Logging;
using Nop.Services.Stores;
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Newtonsoft.Json;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

public partial class AmazonManager
{
    #region Catalog Types

    /// <summary>Returns the product type schema (useful product attributes + definitions) with temporary cache.</summary>
    public virtual async Task<ProductTypeSchemaInfo> GetProductTypeSchemaAsync(AmazonAccount account, string productType)
    {
        // Without a product type or credentials an empty, unavailable schema is returned and
        // nothing is cached.
        if (string.IsNullOrWhiteSpace(productType) || !AmazonAccountService.HasCredentials(account))
            return new ProductTypeSchemaInfo();

        // Normalizing first lets " shirt" and "SHIRT" share one cache entry and one request.
        productType = productType.Trim().ToUpperInvariant();

        // The key includes the marketplace and the sandbox flag, so each combination keeps its own
        // schema.
        var cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(AmazonDefaults.ProductTypeSchemaCacheKey,
            account.MarketplaceId, productType, account.UseSandbox);
        cacheKey.CacheTime = AmazonDefaults.ProductTypeSchemaCacheTime;

        // Failed lookups are cached too (see below), so a hit may be an empty schema; callers
        // should check IsAvailable.
        var cached = await _staticCacheManager.GetAsync<ProductTypeSchemaInfo>(cacheKey);
        if (cached is not null)
            return cached;

        var schema = new ProductTypeSchemaInfo();
        try
        {
            // Fetching takes two steps: the definition only carries a link, and the schema itself
            // is downloaded from that link.
            var definition = await _amazonHttpClient.GetProductTypeDefinitionAsync(account, productType);
            var schemaLink = definition.Data?.Schema?.Link?.Resource;

            if (!definition.IsSuccess || string.IsNullOrWhiteSpace(schemaLink))
            {
                await _logService.LogAsync(account, AmazonLogType.Catalog, AmazonLogLevel.Warning,
                    $"Could not retrieve schema for product type '{productType}': {definition.Error}", definition.FormatDetails());
            }
            else
            {
                // An empty download counts as a failure, and the returned error text is logged.
                var (schemaContent, schemaError) = await _amazonHttpClient.DownloadSchemaAsync(schemaLink);
                if (string.IsNullOrEmpty(schemaContent))
                    await _logService.LogAsync(account, AmazonLogType.Catalog, AmazonLogLevel.Warning,
                        $"Could not download schema for product type '{productType}': {schemaError}");
                else
                {
                    // IsAvailable is set only after parsing returns; if ParseSchema throws, the
                    // catch logs the error and the schema stays unavailable.
                    ParseSchema(schemaContent, schema);
                    schema.IsAvailable = true;
                }
            }
        }
        catch (Exception exception)
        {
            await _logService.LogAsync(account, AmazonLogType.Catalog, AmazonLogLevel.Warning,
                $"Could not download schema for product type '{productType}': {exception.Message}", exception.ToString());
        }

        // An unavailable schema is still cached, but with a short time of 60 instead of
        // ProductTypeSchemaCacheTime, so a retry happens sooner.
        if (!schema.IsAvailable)
            cacheKey.CacheTime = 60;
        await _staticCacheManager.SetAsync(cacheKey, schema);

        return schema;
    }

    public virtual async Task ClearCacheAsync()
    {
        // Removes every entry under the plugin prefix, including the cached schemas.
        await _staticCacheManager.RemoveByPrefixAsync(AmazonDefaults.CacheKeyPrefix);
    }

    #endregion

    public virtual async Task DeleteOldLogRecordsAsync()
    {
        var settings = await LoadSettingsAsync();
        // A retention of zero or less disables pruning; with 30, records older than now minus 30
        // days are deleted.
        if (settings.LogRetentionDays <= 0)
            return;
        await _logService.DeleteOlderThanAsync(DateTime.UtcNow.AddDays(-settings.LogRetentionDays));
    }

    protected virtual async Task<string?> GetIneligibilityReasonAsync(AmazonAccount account, Product? product)
    {
        // The checks run in order and the first failing one gives the reason; null means the
        // product is eligible.
        if (product is null || product.Deleted)
            return "The product no longer exists.";
        if (product.ProductType != ProductType.SimpleProduct)
            return "Only simple products are sent; grouped products are skipped.";
        if (!product.Published && !account.ListUnpublishedProducts)
            return "The product is not published and the account does not send unpublished products.";
        if (!product.VisibleIndividually)
            return "The product is not visible individually.";
        // The store mapping is checked against the account's StoreId.
        if (!await _storeMappingService.AuthorizeAsync(product, account.StoreId))
            return "The product is not available in the account's store.";
        return null;
    }

    protected static string? FormatFirstError(IList<ListingsIssue>? issues)
    {
        // Only issues with severity ERROR count, compared case-insensitively; warnings are
        // ignored. The result looks like "[CODE] message (attributes: a, b)".
        var error = issues?.FirstOrDefault(item => string.Equals(item.Severity, "ERROR", StringComparison.InvariantCultureIgnoreCase));
        if (error is null)
            return null;
        var attributes = error.AttributeNames?.Any() ?? false ? $" (attributes: {string.Join(", ", error.AttributeNames)})" : string.Empty;
        return $"[{error.Code}] {error.Message}{attributes}";
    }

    protected static string? SerializeIssues(IList<ListingsIssue>? issues)
    {
        // Returns null rather than "[]" when the list is null or empty.
        return issues?.Any() ?? false
            ? JsonConvert.SerializeObject(issues, Formatting.Indented)
            : null;
    }

    protected virtual async Task<(AmazonListing? Listing, string? Error)> SaveListingRowAsync(AmazonAccount account, int productId,
        int combinationId, bool isParent, string sku, bool requeue)
    {
        var utcNow = DateTime.UtcNow;
        // CombinationId 0 identifies the parent row of a product.
        var listing = await _listingService.GetListingAsync(account.Id, productId, combinationId);

        if (listing is null)
        {
            // A new row is created only if the SKU is not yet used within the account; otherwise
            // the error names the product that owns it.
            var existingBySku = await _listingService.GetListingBySkuAsync(account.Id, sku);
            if (existingBySku is not null)
                return (null, $"The SKU '{sku}' is already mapped to ProductId={existingBySku.ProductId}{(existingBySku.CombinationId > 0 ? $" CombinationId={existingBySku.CombinationId}." : string.Empty)}");

            listing = new AmazonListing
            {
                AccountId = account.Id,
                ProductId = productId,
                CombinationId = combinationId,
                IsParent = isParent,
                Sku = CommonHelper.EnsureMaximumLength(sku, 200),
                Status = AmazonListingStatus.Pending,
                CreatedOnUtc = utcNow,
                UpdatedOnUtc = utcNow
            };
            await _listingService.InsertListingAsync(listing);
            return (listing, null);
        }

        // For an existing row the parent flag is refreshed, and the row is written only when that
        // flag or the requeue reset changes something.
        var updated = listing.IsParent != isParent;
        listing.IsParent = isParent;
        if (requeue)
        {
            // Requeueing clears the retry state, so the row counts as fresh Pending work.
            listing.Status = AmazonListingStatus.Pending;
            listing.Attempts = 0;
            listing.NextAttemptOnUtc = null;
            listing.LastError = null;
            updated = true;
        }
        if (updated)
            await _listingService.UpdateListingAsync(listing);
        return (listing, null);
    }

    protected virtual async Task<(IList<AmazonListing> Listings, IList<string> Errors)> EnqueueProductAsync(AmazonAccount account, Product product, bool requeue)
    {
        var listings = new List<AmazonListing>();
        var errors = new List<string>();

        // An ineligible product gets no rows, only an error line.
        var ineligibilityReason = await GetIneligibilityReasonAsync(account, product);
        if (!string.IsNullOrEmpty(ineligibilityReason))
        {
            errors.Add($"{product?.Name} (Id={product?.Id}): {ineligibilityReason}");
            return (listings, errors);
        }

        var parentSku = _listingBuilder.GetSellerSku(account, product, null);
        if (string.IsNullOrEmpty(parentSku))
        {
            errors.Add($"{product.Name} (Id={product.Id}): seller SKU is empty (ProductKey={account.ProductKey}).");
            return (listings, errors);
        }

        // The parent row is marked IsParent whenever the product has at least one combination.
        var combinations = await _productAttributeService.GetAllProductAttributeCombinationsAsync(product.Id);
        var (mainListing, mainError) = await SaveListingRowAsync(account, product.Id, 0, combinations.Any(), parentSku, requeue);
        // If the parent row cannot be saved, no child is attempted, because child SKUs derive from
        // the parent's SKU.
        if (mainListing is null)
        {
            errors.Add($"{product.Name} (Id={product.Id}): {mainError}");
            return (listings, errors);
        }

        listings.Add(mainListing);

        foreach (var combination in combinations)
        {
            // The stored parent SKU is used, which may have been shortened to 200 characters.
            var childSku = _listingBuilder.GetSellerSku(account, product, combination, mainListing.Sku);
            var (child, childError) = await SaveListingRowAsync(account, product.Id, combination.Id, false, childSku, requeue);
            // A failing child is recorded but does not stop the remaining combinations.
            if (child is null)
                errors.Add($"{product.Name} (Id={product.Id}): {childError}");
            else
                listings.Add(child);
        }

        return (listings, errors);
    }

    /// <summary>Creates listings only for the combinations that don't have one yet (parent already exists).</summary>
    protected virtual async Task AddMissingCombinationListingsAsync(AmazonAccount account, Product product, AmazonListing parent)
    {
        // The set holds every CombinationId already stored, including 0 for the parent.
        var existing = (await _listingService.GetListingsByProductAsync(product.Id, account.Id))
            .Select(listing => listing.CombinationId).ToHashSet();
        var errors = new List<string>();
        var added = 0;

        foreach (var combination in await _productAttributeService.GetAllProductAttributeCombinationsAsync(product.Id))
        {
            if (existing.Contains(combination.Id))
                continue;

            var childSku = _listingBuilder.GetSellerSku(account, product, combination, parent.Sku);
            // requeue is false, although rows found here are new anyway.
            var (child, childError) = await SaveListingRowAsync(account, product.Id, combination.Id, false, childSku, false);
            if (child is null)
                errors.Add(childError!);
            else
                added++;
        }

        // A log entry is written only when rows were added or errors occurred, at Warning level if
        // any error occurred.
        if (added > 0 || errors.Any())
            await _logService.LogAsync(account, AmazonLogType.Catalog,
                errors.Any() ? AmazonLogLevel.Warning : AmazonLogLevel.Information,
                $"New variations detected in '{product.Name}': {added} listing(s) added{(errors.Any() ? $", {errors.Count} error(s)" : string.Empty)}",
                errors.Any() ? string.Join(Environment.NewLine, errors) : null,
                productId: product.Id, sku: parent.Sku);
    }
}
