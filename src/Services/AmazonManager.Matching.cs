/*
 * Covers the steps around a listing upload. It picks products for automatic queueing, records
 * failed or skipped attempts, and searches the Amazon catalog by GTIN to find existing items and
 * their product types. It also parses the text rules that map Amazon attributes to specification
 * attributes. EnqueueAutomaticAsync feeds EnqueueProductAsync without requeueing, so rows that
 * already exist keep their status. FailListingAsync and SkipListingAsync are the two failure exits
 * for a listing: the first counts attempts towards a retry limit, the second parks the row without
 * counting. The parsing helpers are static and read no state, so other code can use them to check
 * or normalize the rule text.
 */
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using System.Globalization;
using System.Text.RegularExpressions;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Coordinates Amazon Listings queueing and synchronization.
/// </summary>
public partial class AmazonManager
{
    #region Automatic queueing

    /// <summary>
    /// Enqueues a bounded batch of products that are still to be listed and logs a summary.
    /// </summary>
    protected virtual async Task EnqueueAutomaticAsync(AmazonAccount account)
    {
        // At most AutoEnqueuePerRun product ids are taken, so a large catalog is queued over
        // several runs.
        var productIds = await _listingService.GetProductIdsToListAsync(account, AmazonDefaults.AutoEnqueuePerRun);
        if (!productIds.Any())
            return;

        var queued = 0;
        var errors = new List<string>();

        foreach (var product in await _productService.GetProductsByIdsAsync(productIds.ToArray()))
        {
            // requeue is false, so products already in the queue keep their current status and
            // retry state.
            var (items, itemErrors) = await EnqueueProductAsync(account, product, false);

            // A product counts as queued when at least one row was saved for it, even if some
            // combinations failed.
            queued += items.Any() ? 1 : 0;
            errors.AddRange(itemErrors);
        }

        // Once any ids were found, a summary is logged even when nothing was queued.
        await _logService.LogAsync(account, AmazonLogType.Listing,
            errors.Any() ? AmazonLogLevel.Warning : AmazonLogLevel.Info,
            $"Automatic queueing enqueued {queued} products.{(errors.Any() ? $" Errors: {errors.Count}." : string.Empty)}",
            errors.Any() ? string.Join(Environment.NewLine, errors) : null);
    }

    /// <summary>
    /// Records a failed attempt and either schedules a retry or abandons the listing after the maximum number of attempts.
    /// </summary>
    protected virtual async Task FailListingAsync(AmazonAccount account, AmazonListing listing, string error, string issues,
        string details)
    {
        var settings = await LoadSettingsAsync();
        // The setting is clamped to at least 1. With 3, attempts 1 and 2 go to Error with a
        // scheduled retry, and attempt 3 goes to Abandoned; with 0 or less, the first failure
        // abandons.
        var maxAttempts = Math.Max(1, settings.MaxAttempts);

        listing.Attempts++;
        listing.LastError = CommonHelper.EnsureMaximumLength(error, 4000);
        // The issues are stored as given, without truncation, unlike the error text.
        listing.LastIssues = issues;

        if (listing.Attempts >= maxAttempts)
        {
            listing.Status = AmazonListingStatus.Abandoned;
            listing.NextAttemptOnUtc = null;
        }
        else
        {
            listing.Status = AmazonListingStatus.Error;
            // The delay depends on the new attempt count, so it can differ per attempt.
            listing.NextAttemptOnUtc = DateTime.UtcNow.Add(GetRetryDelay(listing.Attempts));
        }

        await _listingService.UpdateListingAsync(listing);

        await _logService.LogAsync(account, AmazonLogType.Listing, AmazonLogLevel.Error,
            $"Listing failed for SKU {listing.Sku}, attempt {listing.Attempts}/{maxAttempts}: {error}", details,
            productId: listing.ProductId, sku: listing.Sku);
    }

    /// <summary>
    /// Formats mapping warnings and mapping notes for the log.
    /// </summary>
    protected static string FormatListingDiagnostics(AmazonListingData data)
    {
        var diagnostics = string.Empty;

        // A null input gives an empty string, so the caller can always concatenate the result.
        if (data == null)
            return diagnostics;

        if (data.Warnings.Any())
        {
            // Each warning becomes a "- text" line, and a blank line follows the section.
            diagnostics += $"Mapping warnings:{Environment.NewLine}" +
                string.Concat(data.Warnings.Select(warning => $"- {warning}{Environment.NewLine}")) +
                Environment.NewLine;
        }

        if (data.MappingNotes.Any())
        {
            // The notes section is headed with the product type that was applied.
            diagnostics += $"Applied product type {data.ProductType}:{Environment.NewLine}" +
                string.Concat(data.MappingNotes.Select(note => $"- {note}{Environment.NewLine}")) +
                Environment.NewLine;
        }

        return diagnostics;
    }

    /// <summary>
    /// Marks a listing as skipped (it could not be built and should not be submitted).
    /// </summary>
    protected virtual async Task SkipListingAsync(AmazonAccount account, AmazonListing listing, string reason)
    {
        // Unlike a failure, a skip leaves Attempts unchanged and schedules no retry.
        listing.Status = AmazonListingStatus.Skipped;
        listing.LastError = CommonHelper.EnsureMaximumLength(reason, 4000);
        listing.NextAttemptOnUtc = null;

        await _listingService.UpdateListingAsync(listing);

        await _logService.LogAsync(account, AmazonLogType.Listing, AmazonLogLevel.Warning,
            $"Listing skipped for SKU {listing.Sku}: {reason}", productId: listing.ProductId, sku: listing.Sku);
    }

    #endregion

    #region Matching

    /// <summary>
    /// Searches the catalog for each distinct GTIN and returns the items grouped by queried GTIN.
    /// Lookup failures are reported per GTIN.
    /// </summary>
    protected virtual async Task<(IDictionary<string, IList<CatalogItem>> ItemsByGtin, IDictionary<string, string> Errors)>
        FindCatalogItemsByGtinAsync(AmazonAccount account, IList<(string Digits, string Type)> gtins)
    {
        var itemsByGtin = new Dictionary<string, IList<CatalogItem>>();
        var errors = new Dictionary<string, string>();

        // Duplicates are removed by digits before grouping, so a GTIN listed under two types is
        // searched only under its first type.
        foreach (var group in gtins.DistinctBy(gtin => gtin.Digits).GroupBy(gtin => gtin.Type))
        {
            var identifiers = group.Select(gtin => gtin.Digits);

            // Each request carries at most CatalogSearchBatchSize identifiers of the same type.
            foreach (var chunk in identifiers.Chunk(AmazonDefaults.CatalogSearchBatchSize))
            {
                var items = new List<CatalogItem>();
                var details = new List<string>();
                string error = null;
                string nextToken = null;

                // Pages are followed up to CatalogSearchMaxPages, and the loop stops on the first
                // failed page.
                for (var page = 0; page < AmazonDefaults.CatalogSearchMaxPages; page++)
                {
                    var response = await _amazonHttpClient.SearchCatalogItemsAsync(account, chunk, group.Key,
                        nextToken);

                    details.Add(response.FormatDetails());

                    if (!response.IsSuccess)
                    {
                        error = response.Error;
                        break;
                    }

                    items.AddRange(response.Data?.Items ?? []);

                    nextToken = response.Data?.Pagination?.NextToken;
                    // In the sandbox only the first page is read, even if a next token comes back.
                    if (string.IsNullOrEmpty(nextToken) || account.UseSandbox)
                        break;
                }

                // The details of all pages are joined with blank lines and cut to
                // MaxLoggedBodyLength.
                var detailsText = AmazonLogService.Truncate(string.Join(Environment.NewLine + Environment.NewLine, details),
                    AmazonDefaults.MaxLoggedBodyLength);

                if (!string.IsNullOrEmpty(error))
                {
                    await _logService.LogAsync(account, AmazonLogType.Api, AmazonLogLevel.Error,
                        $"Catalog search failed for GTIN {group.Key} in chunk of {chunk.Length}: {error}", detailsText);

                    // On failure every GTIN of the chunk gets the error and no items entry, so
                    // callers must check both dictionaries.
                    foreach (var digits in chunk)
                        errors[digits] = $"Amazon catalog search failed: {error}";

                    continue;
                }

                foreach (var digits in chunk)
                {
                    // Items from a chunk are shared, so each GTIN keeps only the items whose
                    // identifiers match it, with ASIN duplicates removed; an empty list means no
                    // match.
                    itemsByGtin[digits] = items.Where(catalogItem =>
                            !string.IsNullOrEmpty(catalogItem.Asin) && catalogItem.Identifiers != null &&
                            catalogItem.Identifiers.Any(byMarketplace => byMarketplace.Identifiers != null &&
                                byMarketplace.Identifiers.Any(identifier =>
                                    AmazonListingBuilder.IsSameIdentifier(identifier.Identifier, digits))))
                        .DistinctBy(catalogItem => catalogItem.Asin)
                        .ToList();
                }

                // The counts read itemsByGtin for this chunk only, so every key looked up was set
                // in the loop above.
                var withMatches = chunk.Count(digits => itemsByGtin[digits].Any());
                var ambiguous = chunk.Count(digits => itemsByGtin[digits].Count > 1);

                await _logService.LogAsync(account, AmazonLogType.Api, AmazonLogLevel.Info,
                    $"Catalog search for GTIN {group.Key} returned matches for {withMatches} of {chunk.Length} items." +
                    (ambiguous > 0 ? $" {ambiguous} GTIN(s) have more than one match." : string.Empty), detailsText);
            }
        }

        return (itemsByGtin, errors);
    }

    /// <summary>
    /// Determines the product type published for the catalog item of a matched product.
    /// </summary>
    protected static string GetCatalogProductType(AmazonAccount account, CatalogItem item)
    {
        // The entry for the account's marketplace is preferred, and otherwise the first entry is
        // used.
        var productType = item?.ProductTypes?.FirstOrDefault(type =>
            string.Equals(type.MarketplaceId, account.MarketplaceId, StringComparison.InvariantCultureIgnoreCase)) ??
            item?.ProductTypes?.FirstOrDefault();

        // Returns the trimmed type, or null when there is no item, no entry or only blank text.
        return !string.IsNullOrWhiteSpace(productType?.ProductType) ? productType.ProductType.Trim() : null;
    }

    #endregion

    #region Mapping parsing

    /// <summary>
    /// The property path taken when an attribute reference names no property.
    /// </summary>
    protected const string DefaultProperty = "value";

    /// <summary>
    /// Splits an attribute reference into a pair of the prefix and the property name.
    /// </summary>
    public static (string group, string property) ParseAmazonAttribute(string attribute)
    {
        // All whitespace is removed and the text is lowercased, so "Color . Name" becomes
        // "color.name".
        var normalized = Regex.Replace(attribute ?? string.Empty, @"\s+", string.Empty).Trim().ToLowerInvariant();

        // At most one dot is allowed, and hyphens only before it; "a.b.c" or "x[0]" gives two
        // empty strings.
        if (!Regex.IsMatch(normalized, @"^[a-z0-9_\-]+(\.[a-z0-9_]+)?$"))
            return (string.Empty, string.Empty);

        var separatorIndex = normalized.IndexOf('.');
        // "color.name" gives ("color", "name"), and "size" gives ("size", DefaultProperty).
        return separatorIndex >= 0
            ? (normalized[..separatorIndex], normalized[(separatorIndex + 1)..])
            : (normalized, DefaultProperty);
    }

    /// <summary>
    /// Parses match attribute rules into ordered pairs of an Amazon attribute and a specification attribute.
    /// </summary>
    public static IList<(string amazonAttribute, string specificationAttribute)> ParseAsinMatchAttributes(string text)
    {
        var pairs = new List<(string amazonAttribute, string specificationAttribute)>();

        // Each non-empty, trimmed line is a candidate rule; line endings of "\r\n" are handled by
        // the trim.
        foreach (var line in (text ?? string.Empty)
                     .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var splitIndex = -1;
            var bracketDepth = 0;

            // The scan stops at the first '=' outside square brackets, so "item[k=v] = spec"
            // splits after the closing bracket.
            for (var pos = 0; pos < line.Length && splitIndex < 0; pos++)
            {
                switch (line[pos])
                {
                    case '[':
                        bracketDepth++;
                        break;
                    case ']':
                        bracketDepth = Math.Max(0, bracketDepth - 1);
                        break;
                    case '=':
                        if (bracketDepth == 0)
                            splitIndex = pos;
                        break;
                }
            }

            // Lines without a usable '=' or starting with '=' are skipped.
            if (splitIndex <= 0)
                continue;

            var amazonAttribute = line[..splitIndex].Trim();
            // The right side is parsed strictly; if it fails, the prefix is empty and the line is
            // dropped.
            var (prefix, property) = ParseAmazonAttribute(line[(splitIndex + 1)..]);

            if (string.IsNullOrEmpty(amazonAttribute) || string.IsNullOrEmpty(prefix))
                continue;

            // The default property is written as the bare prefix, so "size = Size" and "size =
            // size.value" both become ("size", "size").
            pairs.Add((amazonAttribute, property == DefaultProperty ? prefix : $"{prefix}.{property}"));
        }

        return pairs;
    }

    /// <summary>
    /// Normalizes user-provided ASIN matching rules to one "name = attribute" rule a line.
    /// </summary>
    public static string NormalizeAsinMatchAttributes(string text) =>
        string.Join(Environment.NewLine,
            ParseAsinMatchAttributes(text).Select(pair => $"{pair.amazonAttribute} = {pair.specificationAttribute}"));

    /// <summary>
    /// Compares two values, using a numeric comparison when both are numbers.
    /// </summary>
    internal static bool IsSameValue(string first, string second)
    {
        // Null counts as an empty string, so null and "" compare equal.
        first = first?.Trim() ?? string.Empty;
        second = second?.Trim() ?? string.Empty;

        // Commas become dots before parsing, so "1,5" and "1.50" both read as 1.5 and compare
        // equal.
        if (decimal.TryParse(first.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var left) &&
            decimal.TryParse(second.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var right))
        {
            return left == right;
        }

        // Values that are not both numeric are compared as text, ignoring case.
        return string.Equals(first, second, StringComparison.InvariantCultureIgnoreCase);
    }

    #endregion
}
