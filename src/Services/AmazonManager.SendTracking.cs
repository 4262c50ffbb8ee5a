/*
 * Sends shipment tracking to Amazon on demand for chosen order records and counts each record in
 * an AmazonRunResult as processed, succeeded, failed or skipped. The license check comes first.
 * The records are then filtered and capped before the static tracking semaphore is taken, so the
 * skipped count is already set even when the call returns busy. The file also holds the static
 * semaphores and dictionaries shared by every AmazonManager instance, a helper that blanks
 * personal data on a stored address, and string formatters for JSON values and rule value lists.
 */
using System.Collections.Concurrent;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Services.Common;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

public partial class AmazonManager
{
    public virtual async Task<AmazonRunResult> SendTrackingNowAsync(IList<int> recordIds)
    {
        var result = new AmazonRunResult();

        var licenseError = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(licenseError))
        {
            result.Errors.Add(licenseError);
            return result;
        }

        // Ids that were not found, have no linked store order or are already Sent drop out here,
        // as do any past the per-request cap. The count difference below makes all of them
        // skipped: 10 ids with 3 dropped start the result at Skipped = 3.
        var records = (await _amazonOrderService.GetByIdsAsync(recordIds)).Where(record =>
                record.OrderId > 0 && record.TrackingStatus != AmazonTrackingStatus.Sent)
            .Take(AmazonDefaults.MaxRowsPerAdminRequest).ToList();
        result.Skipped = recordIds.Count - records.Count;

        // If another tracking run holds the lock past ManualRunWait, the call returns IsBusy with
        // nothing processed.
        if (!await _trackingLock.WaitAsync(AmazonDefaults.ManualRunWait))
        {
            result.IsBusy = true;
            return result;
        }

        try
        {
            var accounts = (await GetActiveAccountsAsync()).ToDictionary(account => account.Id);

            foreach (var record in records)
            {
                if (!accounts.TryGetValue(record.AccountId, out var account))
                {
                    result.Skipped++;
                    continue;
                }

                result.Processed++;
                record.TrackingAttempts = 0;

                try
                {
                    var (confirmedCount, trackingError) = await SendOrderTrackingAsync(account, record);
                    // A returned error counts as failed without calling FailTrackingAsync, which
                    // only the catch below does; zero confirmed packages counts as skipped.
                    if (!string.IsNullOrEmpty(trackingError))
                    {
                        result.Failed++;
                        result.Errors.Add($"{record.AmazonOrderId}: {trackingError}");
                        continue;
                    }

                    if (confirmedCount > 0)
                        result.Succeeded++;
                    else
                        result.Skipped++;
                }
                catch (Exception exception)
                {
                    result.Failed++;
                    result.Errors.Add($"{record.AmazonOrderId}: {exception.Message}");
                    await FailTrackingAsync(record, exception.Message);
                }
            }
        }
        finally
        {
            _trackingLock.Release();
        }

        return result;
    }

    private static readonly SemaphoreSlim _uploadLock = new(1, 1);
    private static readonly SemaphoreSlim _importLock = new(1, 1);
    private static readonly ConcurrentDictionary<int, bool> _restrictedDataTokenWarned = new();
    private static readonly SemaphoreSlim _priceQuantityLock = new(1, 1);
    private static readonly ConcurrentDictionary<int, DateTime> _currencyErrorLoggedDates = new();
    private static readonly SemaphoreSlim _trackingLock = new(1, 1);
    
    private async Task ErasePiiAddressAsync(int? addressId)
    {
        // The pattern returns for a null id as well as for zero or negative ids.
        if (addressId is not > 0)
            return;

        var address = await _addressService.GetAddressByIdAsync(addressId.Value);
        if (address is null)
            return;

        address.FirstName = AmazonDefaults.PiiRemovedText;
        address.LastName = AmazonDefaults.PiiRemovedText;
        address.Address1 = AmazonDefaults.PiiRemovedText;
        address.Address2 = null;
        address.Email = null;
        address.City = null;
        address.ZipPostalCode = null;
        address.Company = null;
        address.PhoneNumber = null;
        address.FaxNumber = null;

        await _addressService.UpdateAddressAsync(address);
    }

    internal static string GetTokenString(JToken? token)
    {
        // Booleans become lowercase true/false, and numbers and dates use the invariant culture,
        // so 1.5 stays "1.5" under a comma culture. A JSON null value gives null, and objects or
        // arrays become compact JSON.
        return token switch
        {
            null => null,
            JValue value when value.Type == JTokenType.Boolean => value.Value<bool>() ? "true" : "false",
            JValue value => value.Value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.Value?.ToString(),
            _ => token.ToString(Formatting.None)
        };
    }

    /// <summary>
    /// An empty list gives "-".
    /// </summary>
    internal static string FormatRuleValues(IList<string> values) => values.Any() ? string.Join(", ", values) : "-";
}
