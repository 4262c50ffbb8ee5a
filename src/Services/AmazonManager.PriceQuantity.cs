using System.IO.Compression;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Configuration;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Provides methods to manage and synchronize Amazon marketplace accounts, listings, and orders within the system.
/// </summary>
/// <remarks>The AmazonManager class is responsible for orchestrating the synchronization of product prices,
/// quantities, listings, and order tracking between the system and one or more Amazon seller accounts. It ensures that
/// operations such as price and quantity updates, listing publication, and order fulfillment are performed in
/// compliance with plugin constraints and Amazon API requirements. All methods are designed to support background or
/// scheduled execution, and some support targeted/manual synchronization as needed by administrators. Thread safety is
/// maintained for concurrent runs, but certain operations may return immediately if another synchronization run is in
/// progress.</remarks>
public partial class AmazonManager
{
    #region Synchronization

    /// <summary>
    /// Synchronizes prices and quantities for all active Amazon accounts or one account.
    /// </summary>
    /// <param name="accountId">The optional account identifier.</param>
    /// <param name="waitForRun">A value indicating whether a manual run may wait for an active run.</param>
    /// <returns>The synchronization result.</returns>
    public virtual async Task<AmazonRunResult> SyncPriceQuantityAsync(int? accountId = null, bool waitForRun = false)
    {
        var result = new AmazonRunResult();
        if (!await _priceQuantityLock.WaitAsync(waitForRun ? AmazonDefaults.ManualRunWait : TimeSpan.Zero))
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
            var accounts = await GetActiveAccountsAsync(accountId, account => account.UploadPrices || account.UploadQuantities);
            foreach (var account in accounts)
            {
                try
                {
                    await SyncAccountPriceQuantityAsync(account, null, Math.Max(1, settings.PriceQuantityPerRun), false, result);
                }
                catch (Exception ex)
                {
                    result.Errors.Add($"{account.Name}: {ex.Message}");
                    await _logService.LogAsync(account, AmazonLogType.PriceQuantity, AmazonLogLevel.Error,
                        $"Amazon price/quantity synchronization failed for {account.Name}. ({ex.Message})", ex.ToString());
                }
            }
        }
        finally
        {
            _priceQuantityLock.Release();
        }

        return result;
    }

    /// <summary>
    /// Synchronizes prices and quantities for specific listing identifiers from the admin list.
    /// </summary>
    /// <param name="listingIds">The listing identifiers selected by an administrator.</param>
    /// <returns>The synchronization result.</returns>
    public virtual async Task<AmazonRunResult> SyncPriceQuantityNowAsync(IList<int> listingIds)
    {
        var result = new AmazonRunResult();
        var licenseError = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(licenseError))
        {
            result.Errors.Add(licenseError);
            return result;
        }

        var listings = (await _listingService.GetListingsByIdsAsync(listingIds))
            .Where(listing => !listing.IsParent && listing.Status is AmazonListingStatus.Submitted or AmazonListingStatus.Active or AmazonListingStatus.Inactive
                              || !listing.IsParent && !string.IsNullOrEmpty(listing.DataHash))
            .Take(AmazonDefaults.MaxRowsPerAdminRequest)
            .ToList();
        result.Skipped = listingIds.Count - listings.Count;
        if (!await _priceQuantityLock.WaitAsync(AmazonDefaults.ManualRunWait))
        {
            result.IsBusy = true;
            return result;
        }

        try
        {
            foreach (var group in await GroupByAccountAsync(listings))
            {
                var account = group.Account;
                var accountListings = group.Listings;
                if (!account.UploadPrices && !account.UploadQuantities)
                {
                    result.Errors.Add($"{account.Name}: UploadPrices and UploadQuantities are disabled.");
                    continue;
                }

                await SyncAccountPriceQuantityAsync(account, accountListings, accountListings.Count, true, result);
            }
        }
        finally
        {
            _priceQuantityLock.Release();
        }

        return result;
    }

    #endregion

    #region Orders and tracking

    /// <summary>
    /// Resolves the normalized Amazon carrier and service levels from order shipping metadata.
    /// </summary>
    /// <param name="account">The Amazon account.</param>
    /// <param name="order">The nopCommerce order.</param>
    /// <returns>The normalized carrier and service level.</returns>
    public static (string Carrier, string ServiceLevel) ResolveCarrier(AmazonAccount account, Order order)
    {
        var carrier = (account.CarrierMapping ?? string.Empty)
            .Split(AmazonDefaults.LineSeparators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(line =>
            {
                var index = line.IndexOf('=');
                return index <= 0 ? (string.Empty, string.Empty) : (line[..index].Trim(), line[(index + 1)..].Trim());
            })
            .Where(line => !string.IsNullOrEmpty(line.Item1) && !string.IsNullOrEmpty(line.Item2))
            .FirstOrDefault(line => (order.ShippingRateComputationMethodSystemName ?? string.Empty).Contains(line.Item1, StringComparison.InvariantCultureIgnoreCase)
                                    || (order.ShippingMethod ?? string.Empty).Contains(line.Item1, StringComparison.InvariantCultureIgnoreCase)).Item2
                    ?? (string.IsNullOrWhiteSpace(account.DefaultCarrierCode) ? AmazonDefaults.DefaultCarrierCode : account.DefaultCarrierCode.Trim());

        var serviceLevel = string.Equals(carrier, AmazonDefaults.DefaultCarrierCode, StringComparison.InvariantCultureIgnoreCase)
            ? string.IsNullOrWhiteSpace(order.ShippingMethod) ? order.ShippingRateComputationMethodSystemName : order.ShippingMethod
            : carrier;

        return (carrier, string.IsNullOrWhiteSpace(serviceLevel) ? carrier : serviceLevel.Trim());
    }

    /// <summary>
    /// Records a failed tracking attempt and schedules retry or abandonment.
    /// </summary>
    /// <param name="record">The order operation state record.</param>
    /// <param name="error">The error message.</param>
    protected virtual async Task FailTrackingAsync(AmazonOrder record, string error)
    {
        var settings = await LoadSettingsAsync();
        record.TrackingAttempts++;
        record.LastError = CommonHelper.EnsureMaximumLength(error, 4000, string.Empty);
        if (record.TrackingAttempts >= Math.Max(1, settings.MaxAttempts))
        {
            record.TrackingStatus = AmazonTrackingStatus.Abandoned;
            record.NextTrackingAttemptOnUtc = null;
            await AddOrderNoteAsync(record.OrderId,
                $"Amazon tracking upload is abandoned after {record.TrackingAttempts} failures: {error}. Resolve the issue and use Retry.");
        }
        else
        {
            record.TrackingStatus = AmazonTrackingStatus.Failed;
            record.NextTrackingAttemptOnUtc = DateTime.UtcNow.Add(GetRetryDelay(record.TrackingAttempts));
        }

        await _amazonOrderService.UpdateAsync(record);
    }

    #endregion
}
