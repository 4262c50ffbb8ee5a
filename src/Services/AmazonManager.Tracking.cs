/*
 * Sends shop shipment tracking numbers to Amazon for orders linked to Amazon order records.
 * QueueShipmentAsync marks an order record Pending once one of its shipments is shipped.
 * SendTrackingAsync runs under a lock: it walks the active accounts that upload tracking, loads a
 * batch of due records for each, and calls SendOrderTrackingAsync on every record. That method
 * confirms one package per shipped shipment and records progress in two places, a generic
 * attribute on the shipment and QuantityShipped on the Amazon items, so later runs skip work
 * already done. A failed confirmation stops the order and passes it to FailTrackingAsync;
 * otherwise the record ends as Sent or Pending.
 */
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

public partial class AmazonManager
{
    #region Methods

    /// <summary>
    /// Confirms the shipped packages of an order with their tracking numbers
    /// </summary>
    /// <param name="account">Amazon account</param>
    /// <param name="record">Amazon order record</param>
    /// <returns>The confirmed package count and error message</returns>
    protected virtual async Task<(int Confirmed, string Error)> SendOrderTrackingAsync(
        AmazonAccount account, AmazonOrder record)
    {
        var order = await _orderService.GetOrderByIdAsync(record.OrderId);
        // A missing, deleted or cancelled order is saved as NotRequired and returns zero confirmed
        // with no error, which SendTrackingAsync counts as Skipped.
        if (order == null || order.Deleted || order.OrderStatus == OrderStatus.Cancelled)
        {
            record.TrackingStatus = AmazonTrackingStatus.NotRequired;
            await _amazonOrderService.UpdateAsync(record);
            return (0, null);
        }

        var items = await _amazonOrderService.GetItemsAsync(record.Id);
        // The map is keyed by shop order item; when several Amazon items share one, only the first
        // is used, and grouping keeps ToDictionary from throwing on the duplicate key.
        var itemsByOrderItem = items
            .GroupBy(item => item.OrderItemId)
            .ToDictionary(group => group.Key, group => group.First());

        // Only shipped shipments are kept, which makes the later ShippedDateUtc.Value safe;
        // ascending Id order fixes the order in which packages are confirmed.
        var shipments = (await _shipmentService.GetShipmentsByOrderIdAsync(order.Id))
            .Where(shipment => shipment.ShippedDateUtc.HasValue)
            .OrderBy(shipment => shipment.Id)
            .ToList();

        var confirmed = 0;
        string error = null;

        foreach (var shipment in shipments)
        {
            // A non-empty value means the shipment was confirmed earlier or marked "skipped";
            // either way it is never resent.
            var alreadySent = await _genericAttributeService
                .GetAttributeAsync<string>(shipment, AmazonDefaults.ShipmentTrackingSentAttribute);
            if (!string.IsNullOrEmpty(alreadySent))
                continue;

            // Nothing is stored for a shipment without tracking, so a later run picks it up again
            // once a number is entered.
            if (string.IsNullOrWhiteSpace(shipment.TrackingNumber))
            {
                await _logService.LogAsync(account, AmazonLogType.Tracking, AmazonLogLevel.Warning,
                    $"Shipment #{shipment.Id} has no tracking number and was skipped for order {order.CustomOrderNumber} because Amazon requires tracking.",
                    null, order.Id, 0, record.AmazonOrderId);
                continue;
            }

            // Map the shipment products to their Amazon order items
            var packageItems = new List<(AmazonOrderItem Item, int Quantity)>();
            var shipmentItems = await _shipmentService.GetShipmentItemsByShipmentIdAsync(shipment.Id);
            foreach (var shipmentItem in shipmentItems)
            {
                if (!itemsByOrderItem.TryGetValue(shipmentItem.OrderItemId, out var amazonItem))
                    continue;

                if (string.IsNullOrEmpty(amazonItem.AmazonOrderItemId))
                    continue;

                // The map's items are the same objects as in items and are changed below, so a
                // later shipment in this loop sees the reduced remainder. Example: ordered 3,
                // shipped 1 leaves 2, and a shipment of 5 sends 2; once all 3 are shipped the
                // quantity is 0 and the line is dropped.
                var remaining = amazonItem.QuantityOrdered - amazonItem.QuantityShipped;
                var quantity = Math.Min(shipmentItem.Quantity, remaining);
                if (quantity <= 0)
                    continue;

                packageItems.Add((amazonItem, quantity));
            }

            // Unlike a missing tracking number, this case stores "skipped", so the shipment is not
            // tried again.
            if (!packageItems.Any())
            {
                //nothing of this shipment belongs to the connected marketplace. It is not retried
                await _genericAttributeService.SaveAttributeAsync(shipment,
                    AmazonDefaults.ShipmentTrackingSentAttribute, "skipped");
                await _logService.LogAsync(account, AmazonLogType.Tracking, AmazonLogLevel.Warning,
                    $"Shipment #{shipment.Id} has no linked Amazon order items and was not confirmed for order {order.CustomOrderNumber}.",
                    null, order.Id, 0, record.AmazonOrderId);
                continue;
            }

            //confirm the due packages
            var (carrierCode, carrierName) = ResolveCarrier(account, order);
            // The shop shipment Id is the package reference, the ship date is sent as UTC with
            // milliseconds in invariant culture, and a blank shipping method becomes null.
            var request = new ConfirmShipmentRequest
            {
                MarketplaceId = account.MarketplaceId,
                PackageDetail = new PackageDetail
                {
                    PackageReferenceId = shipment.Id.ToString(CultureInfo.InvariantCulture),
                    CarrierCode = carrierCode,
                    CarrierName = carrierName,
                    ShippingMethod = string.IsNullOrWhiteSpace(order.ShippingMethod)
                        ? null
                        : order.ShippingMethod,
                    TrackingNumber = shipment.TrackingNumber.Trim(),
                    ShipDate = shipment.ShippedDateUtc.Value.ToUniversalTime()
                        .ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture),
                    OrderItems = packageItems
                        .Select(item => new ConfirmShipmentOrderItem
                        {
                            OrderItemId = item.Item.AmazonOrderItemId,
                            Quantity = item.Quantity
                        })
                        .ToList()
                }
            };

            var response = await _amazonHttpClient.ConfirmShipmentAsync(account, record.AmazonOrderId, request);
            // The loop stops at the first failure. Shipments confirmed before it stay marked, and
            // the ones after it wait for a later run.
            if (!response.IsSuccess)
            {
                error = $"Shipment #{shipment.Id} confirmation failed. {response.Error}";
                await _logService.LogAsync(account, AmazonLogType.Tracking, AmazonLogLevel.Error,
                    $"Tracking {shipment.TrackingNumber} could not be confirmed in Amazon for order {order.CustomOrderNumber}. {response.Error}",
                    response.FormatDetails(), order.Id, 0, record.AmazonOrderId);
                break;
            }

            // This timestamp is the value checked above, so saving it straight after success is
            // what prevents a second confirmation of the package.
            await _genericAttributeService.SaveAttributeAsync(shipment,
                AmazonDefaults.ShipmentTrackingSentAttribute, DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));

            foreach (var (item, quantity) in packageItems)
            {
                item.QuantityShipped += quantity;
                await _amazonOrderService.UpdateItemAsync(item);
            }

            confirmed++;
            await AddOrderNoteAsync(order.Id,
                $"Amazon tracking {shipment.TrackingNumber} via {carrierName} was confirmed for package #{shipment.Id}.");
            await _logService.LogAsync(account, AmazonLogType.Tracking, AmazonLogLevel.Information,
                $"Tracking {shipment.TrackingNumber} via {carrierCode} was confirmed in Amazon for order {order.CustomOrderNumber}. Quantity: {packageItems.Sum(item => item.Quantity)}.",
                response.FormatDetails(), order.Id, 0, record.AmazonOrderId);
        }

        // On failure the record is handed to FailTrackingAsync, and the status reset below is
        // skipped; the confirmed count is still returned.
        if (!string.IsNullOrEmpty(error))
        {
            await FailTrackingAsync(record, error);
            return (confirmed, error);
        }

        // Sent needs at least one item and every item fully shipped. An order with no items stays
        // Pending. So does one with an item at ordered 2, shipped 2 and another at ordered 1,
        // shipped 0.
        record.TrackingStatus = items.Any() && items.All(item => item.QuantityShipped >= item.QuantityOrdered)
            ? AmazonTrackingStatus.Sent
            : AmazonTrackingStatus.Pending;
        // Any pass that ends without an error clears the retry counters and the last error.
        record.TrackingAttempts = 0;
        record.NextTrackingAttemptOnUtc = null;
        record.LastError = null;
        await _amazonOrderService.UpdateAsync(record);

        return (confirmed, null);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Queues the tracking of a shop shipment's order for sending to Amazon
    /// </summary>
    public virtual async Task QueueShipmentAsync(Shipment shipment)
    {
        // A null shipment, or one not yet shipped, queues nothing.
        if (shipment?.ShippedDateUtc is null)
            return;

        var record = await _amazonOrderService.GetByOrderIdAsync(shipment.OrderId);
        // Only NotApplicable and Sent records are left alone, so a record marked NotRequired is
        // set back to Pending here.
        if (record is null
            || record.TrackingStatus == AmazonTrackingStatus.NotApplicable
            || record.TrackingStatus == AmazonTrackingStatus.Sent)
            return;

        var account = await _accountService.GetAccountByIdAsync(record.AccountId);
        // The pattern fails both for a missing account and for one with UploadTracking turned off.
        if (account is not { UploadTracking: true })
            return;

        // The attempt count and the next attempt time are cleared along with the status.
        record.TrackingStatus = AmazonTrackingStatus.Pending;
        record.TrackingAttempts = 0;
        record.NextTrackingAttemptOnUtc = null;
        await _amazonOrderService.UpdateAsync(record);
    }

    /// <summary>
    /// Sends the queued tracking numbers to Amazon for all active accounts or one account
    /// </summary>
    public virtual async Task<AmazonRunResult> SendTrackingAsync(int? accountId = null, bool waitForRun = false)
    {
        var result = new AmazonRunResult();
        // A manual run waits up to ManualRunWait for the lock, and any other run gives up at once;
        // either way a busy result is returned with no work done.
        if (!await _trackingLock.WaitAsync(waitForRun
                ? AmazonDefaults.ManualRunWait
                : TimeSpan.Zero))
        {
            result.IsBusy = true;
            return result;
        }

        try
        {
            // A license error stops the run before any account is touched.
            var licenseError = await CheckLicenseAsync();
            if (!string.IsNullOrEmpty(licenseError))
            {
                result.Errors.Add(licenseError);
                return result;
            }

            var accounts = await GetActiveAccountsAsync(accountId, account => account.UploadTracking);
            foreach (var account in accounts)
            {
                try
                {
                    // Records are fetched in batches of at most TrackingBatchSize, judged against
                    // the current UTC time.
                    var orders = await _amazonOrderService
                        .GetOrdersForTrackingAsync(account.Id, DateTime.UtcNow, AmazonDefaults.TrackingBatchSize);
                    foreach (var record in orders)
                    {
                        result.Processed++;
                        try
                        {
                            // An error counts as Failed, at least one confirmed package as
                            // Succeeded, and anything else, such as only already-sent shipments,
                            // as Skipped.
                            var (confirmed, error) = await SendOrderTrackingAsync(account, record);
                            if (!string.IsNullOrEmpty(error))
                                result.Failed++;
                            else if (confirmed > 0)
                                result.Succeeded++;
                            else
                                result.Skipped++;
                        }
                        catch (Exception exception)
                        {
                            // An exception for one order is logged and recorded on that record,
                            // and the remaining orders of the batch still run.
                            result.Failed++;
                            await FailTrackingAsync(record, exception.Message);
                            await _logService.LogAsync(account, AmazonLogType.Tracking, AmazonLogLevel.Error,
                                $"Tracking for Amazon order {record.AmazonOrderId} failed. {exception.Message}",
                                exception.ToString(), record.OrderId, 0, record.AmazonOrderId);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // A failure outside the per-order handling, such as loading the batch, is
                    // added to Errors, and the next account is still processed.
                    result.Errors.Add($"{account.Name}: {exception.Message}");
                    await _logService.LogAsync(account, AmazonLogType.Tracking, AmazonLogLevel.Error,
                        $"Tracking for Amazon marketplace {account.Name} failed. {exception.Message}",
                        exception.ToString());
                }
            }
        }
        finally
        {
            // The lock is released only on paths that acquired it, because the busy return comes
            // before the try.
            _trackingLock.Release();
        }

        return result;
    }

    #endregion
}
