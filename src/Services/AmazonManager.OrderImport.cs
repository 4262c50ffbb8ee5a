/*
 * Imports Amazon orders account by account, retries failed imports, blanks personal data after a
 * retention period, and renders Amazon preview JSON as text. ImportOrdersAsync takes the shared
 * import lock, checks the license and calls ImportAccountOrdersAsync for each active account. That
 * method pages through orders updated after a per-account cursor and moves the cursor forward only
 * when every page and order went through. RetryImportAsync deletes failed records and, when
 * needed, moves that same cursor back so the next sync fetches those orders again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core.Domain.Orders;
using Nop.Services.Common;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Web.Framework.Menu;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Orchestrates the plugin's background work such as order import and maintenance.
/// </summary>
public partial class AmazonManager
{
    /// <summary>
    /// Reads order pages from the cursor, hands each order to ImportOrderAsync and writes
    /// LastOrdersSyncUtc back only when nothing left the run incomplete, so a later run starts
    /// again from the same point.
    /// </summary>
    protected virtual async Task ImportAccountOrdersAsync(AmazonAccount account, AmazonRunResult result)
    {
        var marketplace = AmazonAccountService.GetMarketplace(account);

        // Windows overlap explicitly.
        var runStartUtc = DateTime.UtcNow;
        // The window starts before the previous run so orders updated around the boundary are not
        // missed; an account that has never synced starts from its import start date or, failing
        // that, its creation date.
        var since = (account.LastOrdersSyncUtc ?? account.ImportOrdersFromUtc ?? account.CreatedOnUtc) - AmazonDefaults.OrdersOverlap;

        // Never let the LastUpdatedAfter filter reach back further than the maximum order age.
        var oldestAllowed = runStartUtc - AmazonDefaults.MaxOrdersAge;
        if (since < oldestAllowed)
            since = oldestAllowed;

        // A local copy, so falling back to the plain token affects only the rest of this run and
        // not the account setting.
        var useRestrictedDataToken = account.UseRestrictedDataToken;

        // One attention-log entry per account per process lifetime is plenty – without the guard
        // it would repeat on every run.
        if (!useRestrictedDataToken && _restrictedDataTokenWarned.TryAdd(account.Id, true))
        {
            await _logService.LogAsync(account, AmazonLogType.OrderImport, AmazonLogLevel.Warning,
                "Order import is not using the RDT token: PII access is not approved for this seller account " +
                "(Seller Central > Account info > User Permissions). The plugin will try RDT again after PII approval.");
        }

        // A PII access rejection falls back to the plain token and retries within the same run.
        var complete = true;
        string nextToken = null;
        var page = 0;

        while (true)
        {
            // Safety valve – limit the pages read per invocation.
            if (page >= AmazonDefaults.MaxOrderPagesPerRun)
            {
                // The run stays incomplete, so the cursor is not advanced and the pages not read
                // here are fetched again next time.
                complete = false;
                break;
            }

            var response = await _amazonHttpClient.GetOrdersAsync(account, since, nextToken, useRestrictedDataToken);

            // Only a rejection caused by the restricted data token is retried, once per page; the
            // flag then stays off for the remaining pages.
            if (!response.IsSuccess && response.RestrictedDataTokenError)
            {
                await _logService.LogAsync(account, AmazonLogType.OrderImport, AmazonLogLevel.Error,
                    $"Order import via RDT token failed with an Amazon access error – retrying with the plain token. {response.Error}", response.FormatDetails());
                useRestrictedDataToken = false;

                // The same page token is reused, so the retry asks for the same page.
                response = await _amazonHttpClient.GetOrdersAsync(account, since, nextToken, false);
            }

            // A failed retry also ends here, which stops paging and keeps the cursor unchanged.
            if (!response.IsSuccess)
            {
                complete = false;
                result.Errors.Add($"{account.Name}: {response.Error}");
                await _logService.LogAsync(account, AmazonLogType.OrderImport, AmazonLogLevel.Error,
                    $"Order import failed: {response.Error}", response.FormatDetails());
                break;
            }

            // A missing payload counts as an empty page; its page token is then null too, so the
            // loop ends.
            var amazonOrders = response.Data?.Payload?.Orders ?? new List<SpOrder>();

            // IDs of the currently processed batch only — looking this up per order is an
            // N+1 against the order-record table.
            var amazonOrderIds = amazonOrders.Select(order => order.AmazonOrderId).ToList();
            // One batched lookup per page returns a map keyed by Amazon order ID.
            var records = await _amazonOrderService.GetByAmazonOrderIdsAsync(amazonOrderIds);

            foreach (var amazonOrder in amazonOrders)
            {
                AmazonOrder record = null;
                // Orders with a blank ID get no record and go to ImportOrderAsync as new.
                if (!string.IsNullOrWhiteSpace(amazonOrder.AmazonOrderId))
                    records.TryGetValue(amazonOrder.AmazonOrderId.Trim(), out record);

                // An order placed through another plugin account belongs to that account.
                if (record is not null && record.AccountId != account.Id)
                    continue;

                // A true result marks the run incomplete, so the cursor stays where it was.
                if (await ImportOrderAsync(account, marketplace, amazonOrder, record, result))
                    complete = false;
            }

            nextToken = response.Data?.Payload?.NextToken;

            // Sandbox accounts read a single page.
            if (string.IsNullOrEmpty(nextToken) || account.UseSandbox)
                break;

            page++;
        }

        if (complete)
        {
            // runStartUtc was taken before the first request, so orders updated while the run was
            // going on fall inside the next window.
            account.LastOrdersSyncUtc = runStartUtc;
            await _accountService.UpdateAccountAsync(account);
        }
    }

    /// <summary>
    /// Returns IsBusy without doing anything when another import holds the lock and waitForRun is
    /// false; a manual run waits up to ManualRunWait.
    /// </summary>
    public virtual async Task<AmazonRunResult> ImportOrdersAsync(int? accountId = null, bool waitForRun = false)
    {
        var result = new AmazonRunResult();

        // Only one order import runs at a time; a manual run may wait for the running one.
        if (!await _importLock.WaitAsync(waitForRun ? AmazonDefaults.ManualRunWait : TimeSpan.Zero))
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

            var accounts = await GetActiveAccountsAsync(accountId, account => account.ImportOrders);

            foreach (var account in accounts)
            {
                // A failure is caught per account, so one failing account does not stop the others
                // and is added to the shared result.
                try
                {
                    await ImportAccountOrdersAsync(account, result);
                }
                catch (Exception exception)
                {
                    result.Errors.Add($"{account.Name}: {exception.Message}");
                    await _logService.LogAsync(account, AmazonLogType.OrderImport, AmazonLogLevel.Error, $"Order import for '{account.Name}' failed: {exception.Message}", exception.ToString());
                }
            }
        }
        finally
        {
            // Released in finally so a failed license check or an exception still frees the lock.
            _importLock.Release();
        }

        return result;
    }

    /// <summary>
    /// Returns how many records were removed; records that already have a store order or are marked
    /// imported are left alone.
    /// </summary>
    public virtual async Task<int> RetryImportAsync(IList<int> recordIds)
    {
        var queued = 0;

        foreach (var record in await _amazonOrderService.GetByIdsAsync(recordIds))
        {
            if (record.OrderId > 0 || record.ImportStatus == AmazonOrderImportStatus.Imported)
                continue;

            // Reset the import state so the next sync picks the order back up via
            // LastUpdatedAfter; move the cursor back when the order lies before it.
            var account = await _accountService.GetAccountByIdAsync(record.AccountId);
            // Falls back to the purchase date when the record has no last-update date.
            var recordDate = record.LastUpdateDateUtc ?? record.PurchaseDateUtc;
            if (account?.LastOrdersSyncUtc is not null && recordDate is not null &&
                recordDate.Value < account.LastOrdersSyncUtc.Value - AmazonDefaults.OrdersOverlap)
            {
                account.LastOrdersSyncUtc = recordDate.Value.Add(AmazonDefaults.OrdersOverlap).AddMinutes(-1);
                await _accountService.UpdateAccountAsync(account);
            }

            // Without its record, the order is handled as new when the next sync reads it.
            await _amazonOrderService.DeleteAsync(record);
            queued++;
        }

        return queued;
    }

    /// <summary>
    /// Blanks personal data on imported Amazon orders after the retention period.
    /// </summary>
    public virtual async Task DeletePersonalDataAsync()
    {
        var settings = await LoadSettingsAsync();
        // Zero or a negative retention turns the cleanup off.
        if (settings.PiiRetentionDays <= 0)
            return;

        // Each call handles at most one batch of records older than the cutoff; the rest are left
        // for later calls.
        var records = await _amazonOrderService.GetOrdersForPiiCleanupAsync(
            DateTime.UtcNow.AddDays(-settings.PiiRetentionDays), AmazonDefaults.PiiCleanupBatchSize);
        if (!records.Any())
            return;

        foreach (var record in records)
        {
            var order = await _orderService.GetOrderByIdAsync(record.OrderId);

            // When the store order no longer exists, only the record is stamped.
            if (order is not null)
            {
                await ErasePiiAddressAsync(order.BillingAddressId);
                await ErasePiiAddressAsync(order.ShippingAddressId);
            }

            record.PiiDeletedOnUtc = DateTime.UtcNow;
            await _amazonOrderService.UpdateAsync(record);
        }

        // A null account logs the entry without an account.
        await _logService.LogAsync(null, AmazonLogType.Maintenance, AmazonLogLevel.Information,
            $"Blanked personal data of {records.Count} imported Amazon order(s) older than {settings.PiiRetentionDays} days.");
    }

    /// <summary>Renders one JSON entry of an Amazon preview section as 'label: value; …'.</summary>
    protected static string FormatPreviewEntry(JObject entry)
    {
        // Plain value entries, optionally with a unit and a currency.
        var value = entry["value"] ?? entry["Value"];
        if (value is JValue)
        {
            // The unit is looked up in order: the entry's own "unit", then the unit of the first
            // nested object that has its own "value", then "units". Example:
            // {"value":5,"unit":"cm","currency":"eur"} gives "5 cm (EUR)".
            var unit = entry["unit"] is JValue ? GetTokenString(entry["unit"]) : null;
            unit ??= entry.Properties()
                .Where(property => property.Value is JObject nested && nested["value"] is JValue && property.Name != "value")
                .Select(property => GetTokenString(property.Value["unit"]))
                .FirstOrDefault();
            unit ??= entry["units"] is JValue ? GetTokenString(entry["units"]) : null;

            var line = string.IsNullOrEmpty(unit) ? GetTokenString(value) : $"{GetTokenString(value)} {unit}";

            return entry["currency"] is JValue
                ? $"{line} ({GetTokenString(entry["currency"])?.ToUpperInvariant()})"
                : line;
        }

        // An entry combining price-style measures (dimension + amount).
        var measures = entry.Properties()
            .Where(property => property.Value is JObject measure && measure["dimension"] is JValue && measure["amount"] is JValue)
            .Select(property => (JObject)property.Value)
            .ToList();
        if (measures.Any())
        {
            // Example: amounts 10 and 20 in EUR with dimensions "a" and "b" give "10 a, 20 b EUR";
            // mixed currencies leave the currency out.
            var currencies = measures.Select(measure => GetTokenString(measure["currency"])).Distinct().ToList();

            // Mixed currencies – list each measure separately.
            if (currencies.Count != 1)
                return string.Join(", ", measures.Select(measure => $"{GetTokenString(measure["amount"])} {GetTokenString(measure["dimension"])}"));

            return string.Join(", ", measures.Select(measure => $"{GetTokenString(measure["amount"])} {GetTokenString(measure["dimension"])}")) +
                   $" {currencies[0]}";
        }

        // The shapes are tested in this order, and the first match decides the text.
        if (entry["name"] is JValue)
            return GetTokenString(entry["name"]);

        // Only the first element of "values" is shown.
        if (entry["values"] is JArray)
            return $"{GetTokenString(entry.SelectToken("values[0]"))} {GetTokenString(entry["units"])}";

        if (entry["descriptionShort"] is JValue)
            return $"{GetTokenString(entry["descriptionShort"])} [id:{GetTokenString(entry["platformId"])}]";

        // Any other shape lists its remaining properties; nested values appear as compact JSON.
        var properties = entry.Properties()
            .Where(property => property.Name is not ("locale" or "measures" or "CATEGORIES"))
            .Select(property => property.Value is JValue
                ? $"{property.Name}: {GetTokenString(property.Value)}"
                : $"{property.Name}: {property.Value.ToString(Formatting.None)}")
            .ToList();

        return string.Join("; ", properties);
    }

    /// <summary>Renders an Amazon preview section one entry per line; falls back to compact JSON for other shapes.</summary>
    public static string FormatPreviewValue(JToken values)
    {
        // A non-array value is returned as compact JSON, and null stays null.
        if (values is not JArray entries)
            return values?.ToString(Formatting.None);

        // Array elements that are not objects are written as compact JSON on their own line.
        return string.Join(Environment.NewLine, entries.Select(entry => entry is JObject line ? FormatPreviewEntry(line) : entry.ToString(Formatting.None)));
    }
}
