using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core;
using Nop.Services.Catalog;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Runs the listing uploads towards Amazon
/// </summary>
public partial class AmazonManager
{
    #region Refresh

    /// <summary>
    /// Reads the status of a listing at Amazon and remembers it - the seller sees whether a product
    /// was accepted simply by opening it in the dashboard
    /// </summary>
    /// <param name="account">The account behind the listing</param>
    /// <param name="listing">The listing that is read</param>
    /// <returns>null in case of success, an error message otherwise</returns>
    protected virtual async Task<string> RefreshListingAsync(AmazonAccount account, AmazonListing listing)
    {
        var response = await _amazonHttpClient.GetListingsItemAsync(account, listing.Sku);
        var utcNow = DateTime.UtcNow;
        var previousStatus = listing.Status;

        if (response.StatusCode == 404)
        {
            listing.LastStatusCheckUtc = utcNow;

            //just submitted, processing at Amazon takes a while
            if (listing.Status == AmazonListingStatus.Submitted
                && listing.SubmittedOnUtc > utcNow.Add(-AmazonDefaults.SubmissionProcessingTime))
            {
                await _listingService.UpdateListingAsync(listing);
                return null;
            }

            //deleted at Amazon, the next run picks it up again
            listing.Status = AmazonListingStatus.Removed;
            listing.LastError = "Listing has to be uploaded again.";
            listing.DataHash = null;
            await _listingService.UpdateListingAsync(listing);

            await _logService.LogAsync(account, AmazonLogType.Listing, AmazonLogLevel.Warning,
                "Listing for " + listing.Sku + " was deleted at Amazon.", response.FormatDetails(), productId: listing.ProductId, sku: listing.Sku);

            return null;
        }

        if (!response.IsSuccess || response.Data == null)
        {
            await _logService.LogAsync(account, AmazonLogType.Listing, AmazonLogLevel.Error,
                "Listing for " + listing.Sku + " could not be checked: " + response.Error, response.FormatDetails(), productId: listing.ProductId, sku: listing.Sku);

            return response.Error ?? "Listing could not be checked.";
        }

        var summary = response.Data.Summaries?.FirstOrDefault(item => string.Equals(item.MarketplaceId, account.MarketplaceId, StringComparison.InvariantCultureIgnoreCase))
            ?? response.Data.Summaries?.FirstOrDefault();
        var issuesError = FormatFirstError(response.Data.Issues);

        listing.LastStatusCheckUtc = utcNow;
        listing.LastIssues = SerializeIssues(response.Data.Issues);
        listing.LastError = CommonHelper.EnsureMaximumLength(issuesError, 4000);

        if (summary != null)
        {
            listing.Asin = string.IsNullOrWhiteSpace(summary.Asin) ? listing.Asin : summary.Asin;

            if (!listing.ProductTypeOverride && !string.IsNullOrWhiteSpace(summary.ProductType)
                && !string.Equals(summary.ProductType, AmazonDefaults.DefaultProductType, StringComparison.InvariantCultureIgnoreCase))
                listing.ProductType = CommonHelper.EnsureMaximumLength(summary.ProductType, 100);

            listing.Status = summary.Status?.Any(status => string.Equals(status, "BUYABLE", StringComparison.InvariantCultureIgnoreCase)) is true || listing.IsParent
                ? AmazonListingStatus.Active
                : AmazonListingStatus.Inactive;
        }
        else if (listing.Status != AmazonListingStatus.Submitted || !string.IsNullOrEmpty(issuesError))
            //nothing at Amazon for this listing - unless the submission just has not shown up yet
            listing.Status = AmazonListingStatus.Inactive;

        await _listingService.UpdateListingAsync(listing);

        if (previousStatus != listing.Status || !string.IsNullOrEmpty(issuesError))
        {
            var logLevel = string.IsNullOrEmpty(issuesError) ? AmazonLogLevel.Information : AmazonLogLevel.Warning;

            await _logService.LogAsync(account, AmazonLogType.Listing, logLevel,
                $"Listing for {listing.Sku} is {listing.Status}" + (string.IsNullOrEmpty(listing.Asin) ? string.Empty : " (ASIN " + listing.Asin + ")")
                + (string.IsNullOrEmpty(issuesError) ? string.Empty : " - " + issuesError), response.FormatDetails(), productId: listing.ProductId, sku: listing.Sku);
        }

        return null;
    }

    #endregion

    #region Remove

    /// <summary>
    /// Deletes a listing at Amazon - used when the product shall no longer be listed
    /// </summary>
    /// <param name="account">The account behind the listing</param>
    /// <param name="listing">The listing that is deleted</param>
    /// <returns>null in case of success, an error message otherwise</returns>
    protected virtual async Task<string> RemoveListingAsync(AmazonAccount account, AmazonListing listing)
    {
        var response = await _amazonHttpClient.DeleteListingsItemAsync(account, listing.Sku);

        if (response.StatusCode != 404 && (!response.IsSuccess || !string.Equals(response.Data?.Status, AmazonSubmissionStatus.Accepted, StringComparison.InvariantCultureIgnoreCase)))
        {
            var error = !response.IsSuccess ? response.Error : (FormatFirstError(response.Data?.Issues) ?? "Submission " + response.Data?.Status);

            listing.LastError = CommonHelper.EnsureMaximumLength(error, 4000);
            listing.LastIssues = SerializeIssues(response.Data?.Issues);
            await _listingService.UpdateListingAsync(listing);

            await _logService.LogAsync(account, AmazonLogType.Listing, AmazonLogLevel.Error,
                "Listing for " + listing.Sku + " could not be deleted: " + error, response.FormatDetails(), productId: listing.ProductId, sku: listing.Sku);

            return error;
        }

        listing.Status = AmazonListingStatus.Removed;
        listing.DataHash = null;
        listing.LastPrice = null;
        listing.LastQuantity = null;
        listing.LastError = null;
        listing.LastIssues = null;
        listing.Attempts = 0;
        listing.NextAttemptOnUtc = null;
        await _listingService.UpdateListingAsync(listing);

        await _logService.LogAsync(account, AmazonLogType.Listing, AmazonLogLevel.Success,
            "Listing for " + listing.Sku + " was deleted at Amazon.", response.FormatDetails(), productId: listing.ProductId, sku: listing.Sku);

        return null;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Groups listings by the active accounts they belong to
    /// </summary>
    /// <param name="listings">Listings to group</param>
    /// <returns>Listings grouped by their account</returns>
    protected virtual async Task<IList<(AmazonAccount Account, IList<AmazonListing> Listings)>> GroupByAccountAsync(IList<AmazonListing> listings)
    {
        var groups = new List<(AmazonAccount, IList<AmazonListing>)>();
        var accounts = (await GetActiveAccountsAsync()).ToDictionary(account => account.Id);

        foreach (var group in listings.GroupBy(listing => listing.AccountId))
        {
            if (!accounts.TryGetValue(group.Key, out var account))
                continue;

            groups.Add((account, group.ToList()));
        }

        return groups;
    }

    #endregion

    #region Upload

    /// <summary>
    /// Uploads the listings that are due - run by the scheduled job and by a manual run
    /// </summary>
    /// <param name="accountId">Account identifier: just one account</param>
    /// <param name="waitForRun">True if the run may wait for the last run to finish</param>
    /// <returns>The result of the run</returns>
    public virtual async Task<AmazonRunResult> UploadListingsAsync(int? accountId = null, bool waitForRun = false)
    {
        var result = new AmazonRunResult();

        if (!await _uploadLock.WaitAsync(waitForRun ? AmazonDefaults.ManualRunWait : TimeSpan.Zero))
        {
            result.IsBusy = true;
            return result;
        }

        try
        {
            var licenseError = await CheckLicenseAsync();
            if (!string.IsNullOrEmpty(licenseError))
            {
                result.Errors.Add(licenseError);
                return result;
            }

            var settings = await LoadSettingsAsync();

            foreach (var account in await GetActiveAccountsAsync(accountId))
            {
                try
                {
                    //queue the changed products first
                    if (account.ListingMode == ListingMode.Automatic)
                        await EnqueueAutomaticAsync(account);

                    var utcNow = DateTime.UtcNow;
                    var limit = Math.Max(1, settings.ListingsPerRun);

                    //due listings first
                    var toUpload = await _listingService.GetListingsToUploadAsync(account.Id, utcNow, limit);
                    await UploadListingRowsAsync(account, toUpload, true, result);

                    //the remaining listings are changed ones
                    if (toUpload.Count < limit)
                    {
                        var changed = await _listingService.GetChangedListingsAsync(account.Id, limit - toUpload.Count);
                        await UploadListingRowsAsync(account, changed, false, result);
                    }

                    //refresh the status of the listings at Amazon
                    var toRefresh = await _listingService.GetListingsToRefreshAsync(account.Id, DateTime.UtcNow.Add(-AmazonDefaults.StatusRefreshInterval), AmazonDefaults.StatusRefreshPerRun);
                    foreach (var listing in toRefresh)
                        await RefreshListingAsync(account, listing);
                }
                catch (Exception ex)
                {
                    result.Errors.Add(account.Name + ": " + ex.Message);

                    await _logService.LogAsync(account, AmazonLogType.Listing, AmazonLogLevel.Error,
                        "An error occurred while running the listings of " + account.Name + ": " + ex.Message, ex.ToString());
                }
            }
        }
        finally
        {
            _uploadLock.Release();
        }

        return result;
    }

    /// <summary>
    /// Queues the listings of the given products
    /// </summary>
    /// <param name="accountId">Account identifier</param>
    /// <param name="productIds">Identifiers of the products</param>
    /// <returns>Number of queued products and the errors, if there were any</returns>
    public virtual async Task<(int QueuedProducts, IList<string> Errors)> EnqueueProductsAsync(int accountId, IList<int> productIds)
    {
        var account = await _accountService.GetAccountByIdAsync(accountId);
        if (account == null)
            return (0, new List<string> { "Amazon account was not found." });

        var queued = 0;
        var errors = new List<string>();

        foreach (var product in await _productService.GetProductsByIdsAsync(productIds.Distinct().ToArray()))
        {
            var (listings, productErrors) = await EnqueueProductAsync(account, product, true);

            queued += listings.Any() ? 1 : 0;
            errors.AddRange(productErrors);
        }

        if (errors.Any())
        {
            await _logService.LogAsync(account, AmazonLogType.Listing, AmazonLogLevel.Warning,
                $"{errors.Count} product(s) could not be listed on Amazon.", string.Join(Environment.NewLine, errors));
        }

        return (queued, errors);
    }

    /// <summary>
    /// Queues the given listings again and uploads them right away
    /// </summary>
    /// <param name="listingIds">Identifiers of the listings</param>
    /// <returns>The result of the upload</returns>
    public virtual async Task<AmazonRunResult> UploadListingsNowAsync(IList<int> listingIds)
    {
        var result = new AmazonRunResult();

        var listings = await _listingService.GetListingsByIdsAsync(listingIds);
        foreach (var listing in listings)
        {
            listing.Status = AmazonListingStatus.Pending;
            listing.Attempts = 0;
            listing.NextAttemptOnUtc = null;
            await _listingService.UpdateListingAsync(listing);
        }

        if (!listings.Any())
            return result;

        if (listings.Count > AmazonDefaults.MaxRowsPerAdminRequest)
        {
            result.Skipped = listings.Count;
            return result;
        }

        var licenseError = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(licenseError))
        {
            result.Errors.Add(licenseError);
            return result;
        }

        if (!await _uploadLock.WaitAsync(AmazonDefaults.ManualRunWait))
        {
            result.IsBusy = true;
            return result;
        }

        try
        {
            foreach (var (account, group) in await GroupByAccountAsync(listings))
                await UploadListingRowsAsync(account, group, true, result);
        }
        finally
        {
            _uploadLock.Release();
        }

        return result;
    }

    /// <summary>
    /// Queues and uploads a single product again
    /// </summary>
    /// <param name="accountId">Account identifier</param>
    /// <param name="productId">Product identifier</param>
    /// <returns>The result of the upload</returns>
    public virtual async Task<AmazonRunResult> UploadProductNowAsync(int accountId, int productId)
    {
        var (_, errors) = await EnqueueProductsAsync(accountId, new List<int> { productId });
        var listings = await _listingService.GetListingsByProductAsync(productId, accountId);
        var result = await UploadListingsNowAsync(listings.Select(listing => listing.Id).ToList());

        foreach (var error in errors)
            result.Errors.Add(error);

        return result;
    }

    #endregion

    #region Refresh

    /// <summary>
    /// Reads the status from Amazon for a few listings - the seller sees what Amazon did without waiting for the next run
    /// </summary>
    /// <param name="listingIds">Identifiers of the listings</param>
    /// <returns>The result of the refresh</returns>
    public virtual async Task<AmazonRunResult> RefreshListingsNowAsync(IList<int> listingIds)
    {
        var result = new AmazonRunResult();

        var licenseError = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(licenseError))
        {
            result.Errors.Add(licenseError);
            return result;
        }

        var listings = (await _listingService.GetListingsByIdsAsync(listingIds))
            .Where(listing => listing.Status != AmazonListingStatus.Pending && listing.Status != AmazonListingStatus.Skipped)
            .Take(AmazonDefaults.MaxRowsPerAdminRequest)
            .ToList();

        result.Skipped = listingIds.Count - listings.Count;

        foreach (var (account, group) in await GroupByAccountAsync(listings))
        {
            foreach (var listing in group)
            {
                result.Processed++;

                if (string.IsNullOrEmpty(await RefreshListingAsync(account, listing)))
                    result.Succeeded++;
                else
                    result.Failed++;
            }
        }

        return result;
    }

    #endregion
}
