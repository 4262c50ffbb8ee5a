/*
 * Processes one Amazon order per call during an import run. Orders already imported get their
 * nopCommerce statuses brought in line with Amazon's, and previously skipped ones only refresh
 * their stored Amazon status. New orders pass pending, FBA and product checks before an order is
 * created. Counters on the run result track each outcome, and exceptions are caught per order and
 * stored on the tracking record, so one bad order does not stop the run.
 */
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

public partial class AmazonManager
{
    /// <summary>
    /// Applies a changed Amazon status to an already imported order. Unshipped orders become paid
    /// and processing, shipped orders become paid, shipped and complete, and canceled orders get a
    /// cancel attempt. Orders already cancelled in nopCommerce keep their statuses.
    /// </summary>
    protected virtual async Task UpdateImportedOrderAsync(AmazonAccount account, AmazonOrder record, SpOrder amazonOrder)
    {
        var previousStatus = record.AmazonStatus;
        record.AmazonStatus = amazonOrder.OrderStatus;
        // The old update date is kept when Amazon's value does not parse.
        record.LastUpdateDateUtc = ParseDate(amazonOrder.LastUpdateDate) ?? record.LastUpdateDateUtc;

        var order = await _orderService.GetOrderByIdAsync(record.OrderId);
        // A missing or deleted order, or an unchanged Amazon status, only saves the refreshed
        // record; the status comparison ignores case.
        if (order == null || order.Deleted || string.Equals(previousStatus, amazonOrder.OrderStatus, StringComparison.InvariantCultureIgnoreCase))
        {
            await _amazonOrderService.UpdateAsync(record);
            return;
        }

        var changed = false;
        switch (amazonOrder.OrderStatus)
        {
            case AmazonDefaults.OrderStatusUnshipped:
            case AmazonDefaults.OrderStatusPartiallyShipped:
                if (order.OrderStatus != OrderStatus.Cancelled)
                {
                    if (order.PaymentStatus != PaymentStatus.Paid)
                    {
                        order.PaymentStatus = PaymentStatus.Paid;
                        order.PaidDateUtc ??= DateTime.UtcNow;
                        changed = true;
                    }
                    if (order.OrderStatus == OrderStatus.Pending)
                    {
                        order.OrderStatus = OrderStatus.Processing;
                        changed = true;
                    }
                    // Partial shipment upgrades only an order that has not shipped at all, so an
                    // order already marked shipped is not moved back.
                    if (amazonOrder.OrderStatus == AmazonDefaults.OrderStatusPartiallyShipped && order.ShippingStatus == ShippingStatus.NotYetShipped)
                    {
                        order.ShippingStatus = ShippingStatus.PartiallyShipped;
                        changed = true;
                    }
                }
                break;
            case AmazonDefaults.OrderStatusShipped:
                if (order.OrderStatus != OrderStatus.Cancelled)
                {
                    if (order.PaymentStatus != PaymentStatus.Paid)
                    {
                        order.PaymentStatus = PaymentStatus.Paid;
                        order.PaidDateUtc ??= DateTime.UtcNow;
                        changed = true;
                    }
                    // Delivered counts as shipped here, so a delivered order is not downgraded.
                    if (order.ShippingStatus != ShippingStatus.Shipped && order.ShippingStatus != ShippingStatus.Delivered)
                    {
                        order.ShippingStatus = ShippingStatus.Shipped;
                        changed = true;
                    }
                    if (order.OrderStatus != OrderStatus.Complete)
                    {
                        order.OrderStatus = OrderStatus.Complete;
                        changed = true;
                    }

                    // A waiting tracking record is marked not required once Amazon reports the
                    // order shipped.
                    if (record.TrackingStatus == AmazonTrackingStatus.WaitingForShipment)
                    {
                        record.TrackingStatus = AmazonTrackingStatus.NotRequired;
                    }
                }
                break;
            case AmazonDefaults.OrderStatusCanceled:
            // Both spellings of the canceled status take this branch.
            case "Cancelled":
                record.TrackingStatus = AmazonTrackingStatus.NotRequired;
                if (order.OrderStatus != OrderStatus.Cancelled)
                {
                    // The record is stored before the cancel attempt and again after the switch.
                    await _amazonOrderService.UpdateAsync(record);
                    // Only orders with nothing shipped are cancelled automatically; an order with
                    // any shipment gets a note and an error log entry instead. This branch never
                    // sets changed, so the generic status note below is not added.
                    if (order.ShippingStatus == ShippingStatus.ShippingNotRequired || order.ShippingStatus == ShippingStatus.NotYetShipped)
                    {
                        try
                        {
                            await _orderProcessingService.CancelOrderAsync(order, true);
                            await AddOrderNoteAsync(order.Id, "Order was canceled on Amazon and canceled by the plugin in nopCommerce.");
                            await _logService.LogAsync(account, AmazonLogType.OrderImport, AmazonLogLevel.Information, $"Amazon order {record.AmazonOrderId} was marked as canceled on nopCommerce Order {order.CustomOrderNumber}.", orderId: order.Id, sku: record.AmazonOrderId);
                        }
                        catch (Exception exception)
                        {
                            await AddOrderNoteAsync(order.Id, "Unable to cancel automatically. Reason: " + exception.Message);
                            await _logService.LogAsync(account, AmazonLogType.OrderImport, AmazonLogLevel.Error, $"Amazon order {record.AmazonOrderId} could not be canceled for nopCommerce Order {order.CustomOrderNumber}: {exception.Message}", exception.ToString(), order.Id, sku: record.AmazonOrderId);
                        }
                    }
                    else
                    {
                        await AddOrderNoteAsync(order.Id, "This order status was set as cancelled in Amazon.");
                        await _logService.LogAsync(account, AmazonLogType.OrderImport, AmazonLogLevel.Error, $"Amazon order {record.AmazonOrderId} for nopCommerce Order {order.CustomOrderNumber} is not cancellable.", orderId: order.Id, sku: record.AmazonOrderId);
                    }
                }
                break;
        }

        // Saved before the early return, so tracking and Amazon status changes persist even when
        // the nopCommerce order needs no update.
        await _amazonOrderService.UpdateAsync(record);
        if (!changed)
            return;

        await _orderService.UpdateOrderAsync(order);
        await AddOrderNoteAsync(order.Id, $"Order status from {previousStatus} is now {amazonOrder.OrderStatus}.");
        await _logService.LogAsync(account, AmazonLogType.OrderImport, AmazonLogLevel.Information,
            $"Amazon order {record.AmazonOrderId} updated to {amazonOrder.OrderStatus}; nopCommerce Order {order.CustomOrderNumber} statuses Order={order.OrderStatus}, Payment={order.PaymentStatus}, Shipping={order.ShippingStatus}.",
            orderId: order.Id, sku: record.AmazonOrderId);
    }

    /// <summary>
    /// Returns true only when the order failed with no linked nopCommerce order and was saved as
    /// Failed; every other outcome, success included, returns false.
    /// </summary>
    protected virtual async Task<bool> ImportOrderAsync(AmazonAccount account, AmazonMarketplaceInfo marketplace, SpOrder amazonOrder, AmazonOrder record, AmazonRunResult result)
    {
        if (string.IsNullOrWhiteSpace(amazonOrder.AmazonOrderId))
            return false;

        // Orders in the non-imported status list are ignored without being counted unless they
        // were already imported, so status updates to imported orders still get through.
        if (record?.ImportStatus != AmazonOrderImportStatus.Imported && AmazonDefaults.NotImportedOrderStatuses.Contains(amazonOrder.OrderStatus, StringComparer.InvariantCultureIgnoreCase))
            return false;

        result.Processed++;

        try
        {
            // Imported records with a linked order are updated, never recreated.
            if (record?.ImportStatus == AmazonOrderImportStatus.Imported && record.OrderId > 0)
            {
                await UpdateImportedOrderAsync(account, record, amazonOrder);
                result.Succeeded++;
                return false;
            }

            // Once saved as Skipped, a record only has its Amazon status and date refreshed here
            // on later runs and is not imported.
            if (record?.ImportStatus == AmazonOrderImportStatus.Skipped)
            {
                record.AmazonStatus = amazonOrder.OrderStatus;
                record.LastUpdateDateUtc = ParseDate(amazonOrder.LastUpdateDate) ?? record.LastUpdateDateUtc;
                await _amazonOrderService.UpdateAsync(record);
                result.Skipped++;
                return false;
            }

            if (string.Equals(amazonOrder.OrderStatus, "Pending", StringComparison.InvariantCultureIgnoreCase))
            {
                // A pending order with no record is counted as skipped but nothing is saved, so it
                // is evaluated again on the next run.
                if (record != null)
                    await SaveOrderRecordAsync(account, record, amazonOrder, AmazonOrderImportStatus.Skipped, 0, AmazonTrackingStatus.NotRequired, "Amazon order is pending.");
                result.Skipped++;
                return false;
            }

            // FBA orders are saved as skipped when the account has FBA import turned off.
            if (IsFbaOrder(amazonOrder) && !account.ImportFbaOrders)
            {
                await SaveOrderRecordAsync(account, record, amazonOrder, AmazonOrderImportStatus.Skipped, 0, AmazonTrackingStatus.NotRequired, "FBA orders are disabled.");
                result.Skipped++;
                return false;
            }

            record = await CreateOrderAsync(account, marketplace, amazonOrder, record);
            // CreateOrderAsync returns a ProductNotFound record instead of throwing when a product
            // is missing, and that counts as skipped.
            if (record.ImportStatus is AmazonOrderImportStatus.Skipped or AmazonOrderImportStatus.ProductNotFound)
            {
                await _logService.LogAsync(account, AmazonLogType.OrderImport, AmazonLogLevel.Warning, $"Amazon order {record.AmazonOrderId} was skipped. {record.LastError}", sku: record.AmazonOrderId);
                result.Skipped++;
                return false;
            }

            result.Succeeded++;
            return false;
        }
        catch (Exception exception)
        {
            result.Failed++;
            // The record is reloaded by Amazon order id because record may have been saved or
            // replaced inside the step that failed.
            var current = await _amazonOrderService.GetByAmazonOrderIdAsync(amazonOrder.AmazonOrderId);
            // If a nopCommerce order already exists, the record keeps its import status and only
            // stores the error, cut to 4000 characters.
            if (current?.OrderId > 0)
            {
                current.LastError = CommonHelper.EnsureMaximumLength("Retryable import error: " + exception.Message, 4000);
                await _amazonOrderService.UpdateAsync(current);
                await _logService.LogAsync(account, AmazonLogType.OrderImport, AmazonLogLevel.Error, $"Amazon order {amazonOrder.AmazonOrderId} failed: {exception.Message}", exception.ToString(), current.OrderId, sku: amazonOrder.AmazonOrderId);
                return false;
            }

            // Without a linked order, the record is saved as Failed with the exception message.
            await SaveOrderRecordAsync(account, current, amazonOrder, AmazonOrderImportStatus.Failed, 0, AmazonTrackingStatus.NotRequired, exception.Message);
            await _logService.LogAsync(account, AmazonLogType.OrderImport, AmazonLogLevel.Error, $"Amazon order {amazonOrder.AmazonOrderId} failed: {exception.Message}", exception.ToString(), sku: amazonOrder.AmazonOrderId);
            return true;
        }
    }
}
