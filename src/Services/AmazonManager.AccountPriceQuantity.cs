/*
 * Pushes price and quantity changes for an account's offer listings to Amazon and records the
 * outcome on each listing. Listings come either from the caller, in a single pass, or from the
 * listing service in pages that continue after the highest Id already seen. For each listing the
 * builder computes a price and a quantity, and each is compared with the last value sent; only
 * changed parts, or all parts when forced, go out in one patch request. Accepted submissions store
 * the sent values, while rejected ones clear them and record the error so the next run sends
 * again. Counters feed the shared run result and a few summary log entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Directory;

namespace MelveVo.Plugin.Marketplace.Amazon.Services
{
    public partial class AmazonManager
    {
        /// <summary>
        /// Sends changed prices and quantities of the listings to Amazon
        /// </summary>
        /// <returns>The <see cref="Task"/> that represents the asynchronous operation</returns>
        public async Task SyncAccountPriceQuantityAsync(AmazonAccount account, IList<AmazonListing> listings, int maxUpdates, bool force, AmazonRunResult result)
        {
            // The marketplace supplies the currency code for the lookup below and is passed to the
            // price builder and the patch request.
            var marketplace = AmazonAccountService.GetMarketplace(account);
            // A zero or negative handling time on the account falls back to the plugin default,
            // e.g. 0 becomes AmazonDefaults.DefaultHandlingDays.
            var handlingDays = account.HandlingDays > 0 ? account.HandlingDays : AmazonDefaults.DefaultHandlingDays;

            // updated counts every listing for which a request is attempted, whether it succeeds
            // or not, and is the value capped by maxUpdates; priceUpdates and quantityUpdates
            // count only accepted parts.
            var updated = 0;
            var priceUpdates = 0;
            var quantityUpdates = 0;
            // Per-listing price preparation errors, gathered for one combined log entry at the
            // end.
            var errors = new List<string>();
            string currencyError = null;

            // The currency is checked once per call; when it is missing, no price is computed for
            // any listing, but quantities still go through.
            if (account.UploadPrices)
            {
                var currency = await _currencyService.GetCurrencyByCodeAsync(marketplace.CurrencyCode);

                if (currency == null)
                    currencyError = $"Currency '{marketplace.CurrencyCode}' is not configured in the nopCommerce application";
            }

            // Paging cursor: the highest listing Id of the previous page, starting from 0.
            var after = 0;

            // With maxUpdates of 0 or less the loop body never runs, and only the closing log
            // entries can be written.
            while (updated < maxUpdates)
            {
                #region prepare listings

                IList<AmazonListing> items;
                // Caller-supplied listings are used as they are and processed once; otherwise the
                // next page after the cursor is fetched.
                if (listings == null)
                    items = await _listingService.GetOfferListingsAsync(account.Id, after, AmazonDefaults.PriceQuantityPageSize);
                else
                    items = listings;

                // An empty page, or an empty caller list, ends the run.
                if (!items.Any())
                    break;

                // The cursor advances before processing, so a listing that fails cannot make the
                // same page load again.
                after = items.Max(listing => listing.Id);

                // Products and combinations are loaded in bulk per page and keyed by Id, so each
                // listing then needs only a dictionary lookup.
                var products = (await _productService.GetProductsByIdsAsync(items.Select(listing => listing.ProductId).Distinct().ToArray()))
                    .ToDictionary(product => product.Id);

                // Listings with a combination Id of 0 or less are left out of the combination
                // query.
                var combinationIds = items.Where(listing => listing.CombinationId > 0).Select(listing => listing.CombinationId).Distinct().ToArray();
                var combinations = combinationIds.Any()
                    ? (await _productAttributeCombinationRepository.Table.Where(combination => combinationIds.Contains(combination.Id)).ToListAsync())
                        .ToDictionary(combination => combination.Id)
                    : new Dictionary<int, ProductAttributeCombination>();

                #endregion

                foreach (var listing in items)
                {
                    // The cap is also checked for each listing, so it can be reached mid-page;
                    // e.g. maxUpdates 10 with 7 already sent stops after 3 more changed listings.
                    if (updated >= maxUpdates)
                        break;

                    try
                    {
                        // Both lookups yield null when the product or combination is not found; a
                        // missing product suppresses the price, but the quantity builder is still
                        // called.
                        var product = products.GetValueOrDefault(listing.ProductId);
                        var combination = combinations.GetValueOrDefault(listing.CombinationId);

                        #region calculate price

                        decimal? price = null;

                        // A price is computed only when prices are enabled, the product exists and
                        // the currency is configured; otherwise it stays null and no price change
                        // is detected.
                        if (account.UploadPrices && product != null && currencyError == null)
                        {
                            (price, var priceError) = await _listingBuilder.GetPriceAsync(account, marketplace, product, combination);

                            // A price error is collected for the summary log but does not stop the
                            // quantity from being considered.
                            if (!string.IsNullOrEmpty(priceError))
                                errors.Add($"{listing.Sku}: {priceError}");
                        }

                        #endregion

                        #region calculate quantity

                        // The last argument tells the builder whether the listing has its own
                        // attribute combination.
                        var quantity = account.UploadQuantities
                            ? await _listingBuilder.GetQuantityAsync(account, product, combination, listing.CombinationId > 0)
                            : (int?)null;

                        #endregion

                        // A part needs sending when it has a value and differs from the last
                        // accepted one, or when forced; e.g. a LastPrice of 9.99 and a new price
                        // of 9.99 is skipped unless force is set, while a LastPrice of null always
                        // differs.
                        var needUpdatePrice = price.HasValue && (force || listing.LastPrice != price);
                        var needUpdateQuantity = quantity.HasValue && (force || listing.LastQuantity != quantity);

                        // Unchanged listings count neither toward maxUpdates nor in the run
                        // result.
                        if (!needUpdatePrice && !needUpdateQuantity)
                            continue;

                        result.Processed++;
                        updated++;

                        // Listings linked by GTIN, or without a stored product type, are patched
                        // under the default product type.
                        var productType = listing.LinkedByGtin || string.IsNullOrWhiteSpace(listing.ProductType)
                            ? AmazonDefaults.DefaultProductType
                            : listing.ProductType;

                        // Parts that do not need sending are passed as null, so a quantity-only
                        // change carries no price.
                        var request = AmazonListingBuilder.BuildPriceQuantityPatch(productType, marketplace,
                            needUpdatePrice ? price : null, needUpdateQuantity ? quantity : null, handlingDays);

                        var response = await _amazonHttpClient.PatchListingsItemAsync(account, listing.Sku, request);

                        // Only an HTTP success whose submission status is Accepted, compared
                        // case-insensitively, counts as done; anything else takes the failure path
                        // below.
                        if (response.IsSuccess && string.Equals(response.Data?.Status,
                                AmazonSubmissionStatus.Accepted, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Only the parts actually sent are remembered; an unchanged part keeps
                            // its previously stored value.
                            if (needUpdatePrice)
                            {
                                listing.LastPrice = price;
                                priceUpdates++;
                            }

                            if (needUpdateQuantity)
                            {
                                listing.LastQuantity = quantity;
                                quantityUpdates++;
                            }

                            await _listingService.UpdateListingAsync(listing);

                            result.Succeeded++;

                            continue;
                        }

                        // For a completed call with a status other than Accepted, the first
                        // reported issue is used, falling back to the status itself; for a failed
                        // call the client error is used.
                        var error = response.IsSuccess
                            ? FormatFirstError(response.Data?.Issues) ?? $"submission {response.Data?.Status}"
                            : response.Error;

                        // Clearing both last values makes the next run see a difference and resend
                        // the listing.
                        listing.LastPrice = null;
                        listing.LastQuantity = null;
                        // The stored message is cut to 4000 characters.
                        listing.LastError = CommonHelper.EnsureMaximumLength($"Price/quantity update failed: {error}", 4000);
                        listing.LastIssues = SerializeIssues(response.Data?.Issues);

                        await _listingService.UpdateListingAsync(listing);

                        result.Failed++;

                        await _logService.LogAsync(account, AmazonLogType.PriceQuantity, AmazonLogLevel.Error,
                            $"Failed to update price/quantity for {listing.Sku} on Amazon. {error}", response.FormatDetails(), 0, listing.ProductId, listing.Sku);
                    }
                    catch (Exception exception)
                    {
                        // Any exception, including one from the price or quantity calculation,
                        // marks only this listing as failed, and the loop moves on to the next
                        // listing.
                        result.Failed++;

                        await _logService.LogAsync(account, AmazonLogType.PriceQuantity, AmazonLogLevel.Error,
                            $"Failed to update price/quantity for {listing.Sku} on Amazon: {exception.Message}", exception.ToString(), 0, listing.ProductId, listing.Sku);
                    }
                }

                // A caller-supplied list is a single batch, so there is no further page to fetch.
                if (listings != null)
                    break;
            }

            #region create message

            // The missing-currency warning is logged at most once a day per account: only when
            // _currencyErrorLoggedDates has no timestamp for the account or the last one is more
            // than a day old.
            if (!string.IsNullOrEmpty(currencyError) && (!_currencyErrorLoggedDates.TryGetValue(account.Id, out var logDate) || logDate < DateTime.UtcNow.AddDays(-1)))
            {
                _currencyErrorLoggedDates[account.Id] = DateTime.UtcNow;

                await _logService.LogAsync(account, AmazonLogType.PriceQuantity, AmazonLogLevel.Warning, currencyError);
            }

            // The message gives the full error count, but the details list at most the first 500
            // errors.
            if (errors.Any())
                await _logService.LogAsync(account, AmazonLogType.PriceQuantity, AmazonLogLevel.Error,
                    $"{errors.Count} listings had errors when preparing prices.", string.Join(Environment.NewLine, errors.Take(500)));

            // Written only when at least one price or quantity part was accepted.
            if (priceUpdates > 0 || quantityUpdates > 0)
                await _logService.LogAsync(account, AmazonLogType.PriceQuantity, AmazonLogLevel.Success,
                    string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} price and {1} quantity updates have been sent to Amazon.", priceUpdates, quantityUpdates));

            #endregion
        }
    }
}
