/*
 * Reacts to store events for the Amazon integration. Shipment-sent and tracking-number events both
 * hand the shipment to AmazonManager for queuing. An order moving into the cancelled status marks
 * its linked Amazon order as no longer needing tracking, then records an order note and a log
 * entry. A product deletion logs, per account, how many of its listings need removal. Every
 * handler catches its own exceptions and reports them through LogErrorAsync, so a failure inside
 * one is not thrown back to the code that raised the event.
 */
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Events;
using Nop.Services.Events;
using Nop.Services.Logging;
using Nop.Services.Orders;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Represents event consumers for Amazon module
/// </summary>
public class EventConsumers :
    IConsumer<ShipmentSentEvent>,
    IConsumer<ShipmentTrackingNumberSetEvent>,
    IConsumer<OrderStatusChangedEvent>,
    IConsumer<EntityDeletedEvent<Product>>
{
    #region Fields

    protected readonly ILogger _logger;
    protected readonly IOrderService _orderService;
    protected readonly AmazonAccountService _accountService;
    protected readonly AmazonListingService _listingService;
    protected readonly AmazonLogService _logService;
    protected readonly AmazonManager _amazonManager;
    protected readonly AmazonOrderService _amazonOrderService;

    #endregion

    #region Ctor

    public EventConsumers(ILogger logger,
        IOrderService orderService,
        AmazonAccountService accountService,
        AmazonListingService listingService,
        AmazonLogService logService,
        AmazonManager amazonManager,
        AmazonOrderService amazonOrderService)
    {
        _logger = logger;
        _orderService = orderService;
        _accountService = accountService;
        _listingService = listingService;
        _logService = logService;
        _amazonManager = amazonManager;
        _amazonOrderService = amazonOrderService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Logs an error, ignoring any exceptions from the logger itself
    /// </summary>
    protected async Task LogErrorAsync(string message, Exception exception)
    {
        // Called from every catch block below; the inner catch stops a failing logger from turning
        // an already handled error into a new exception escaping the event handler.
        try
        {
            // The message is prefixed with the plugin system name and ends with the exception
            // text, and the exception object is passed along as well so its stack trace is kept.
            await _logger.ErrorAsync($"{AmazonDefaults.SystemName} - {message}: {exception.Message}", exception);
        }
        catch
        {
            // Ignored - logger itself may throw
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// A sent shipment goes to the queue as it is; the tracking-number handler below makes the same
    /// call, so both events feed one queuing path.
    /// </summary>
    public async Task HandleEventAsync(ShipmentSentEvent eventMessage)
    {
        try
        {
            await _amazonManager.QueueShipmentAsync(eventMessage.Shipment);
        }
        catch (Exception exception)
        {
            // The null-conditional keeps the message buildable when the event carries no shipment,
            // leaving the id blank.
            await LogErrorAsync($"Queue shipment {eventMessage.Shipment?.Id}", exception);
        }
    }

    public async Task HandleEventAsync(ShipmentTrackingNumberSetEvent eventMessage)
    {
        try
        {
            await _amazonManager.QueueShipmentAsync(eventMessage.Shipment);
        }
        catch (Exception exception)
        {
            await LogErrorAsync($"Queue tracking number {eventMessage.Shipment?.Id}", exception);
        }
    }

    /// <summary>
    /// Handles an order status change. When an order is cancelled, tracking is no longer required
    /// for the linked Amazon order, an order note is added and the cancellation is logged.
    /// </summary>
    public async Task HandleEventAsync(OrderStatusChangedEvent eventMessage)
    {
        var order = eventMessage.Order;
        // Acts only on a transition into Cancelled: Processing to Cancelled passes, while
        // Cancelled to Cancelled or a change to any other status returns at once, so a repeated
        // event does not add a second note.
        if (order == null || order.OrderStatus != OrderStatus.Cancelled || eventMessage.PreviousOrderStatus == OrderStatus.Cancelled)
            return;

        try
        {
            var amazonOrder = await _amazonOrderService.GetByOrderIdAsync(order.Id);
            // With no linked Amazon order there is nothing to update; an Amazon status already
            // equal to the canceled value, compared ignoring case, is also left alone.
            if (amazonOrder == null || string.Equals(amazonOrder.AmazonStatus, AmazonDefaults.OrderStatusCanceled, StringComparison.InvariantCultureIgnoreCase))
                return;

            // Only the tracking status is changed and saved here; the Amazon status stays as it
            // is, in line with the note saying Amazon must confirm the cancellation first.
            amazonOrder.TrackingStatus = AmazonTrackingStatus.NotRequired;
            await _amazonOrderService.UpdateAsync(amazonOrder);

            await _orderService.InsertOrderNoteAsync(new OrderNote
            {
                OrderId = order.Id,
                Note = $"Order was cancelled. When confirmed by Amazon, Order #{amazonOrder.AmazonOrderId} will be flagged as cancelled.",
                DisplayToCustomer = false,
                CreatedOnUtc = DateTime.UtcNow
            });

            // The account is looked up only so the log entry is tagged with the Amazon order's
            // account.
            var account = await _accountService.GetAccountByIdAsync(amazonOrder.AccountId);
            await _logService.LogAsync(account, AmazonLogType.General, AmazonLogLevel.Information,
                $"Order #{order.CustomOrderNumber} was cancelled - Amazon order {amazonOrder.AmazonOrderId} will be cancelled",
                null, order.Id, 0, amazonOrder.AmazonOrderId);
        }
        catch (Exception exception)
        {
            await LogErrorAsync($"Cancel Amazon order for order {order.Id}", exception);
        }
    }

    /// <summary>
    /// Handle product deleted event. Listings of the product that are submitted, active or inactive
    /// are logged per account as requiring removal on the marketplace.
    /// </summary>
    public async Task HandleEventAsync(EntityDeletedEvent<Product> eventMessage)
    {
        var product = eventMessage.Entity;
        // A deleted event without an entity is ignored.
        if (product == null)
            return;

        try
        {
            // Only Submitted, Active and Inactive listings count; listings in any other status are
            // dropped before grouping.
            var listings = (await _listingService.GetListingsByProductAsync(product.Id))
                .Where(listing => listing.Status is AmazonListingStatus.Submitted or AmazonListingStatus.Active or AmazonListingStatus.Inactive)
                .ToList();

            // Example: listings for account 1 (Active, Inactive) and account 2 (Submitted) give
            // two log entries, one counting 2 listings and one counting 1; a product with no
            // matching listings logs nothing.
            foreach (var group in listings.GroupBy(listing => listing.AccountId))
            {
                var account = await _accountService.GetAccountByIdAsync(group.Key);
                // Each entry carries only the SKU of the first listing in its group, even when the
                // group counts more than one.
                await _logService.LogAsync(account, AmazonLogType.Listing, AmazonLogLevel.Information,
                    $"Product {product.Name} was deleted - {group.Count()} active listing(s) require removal on Amazon",
                    null, 0, product.Id, group.First().Sku);
            }
        }
        catch (Exception exception)
        {
            await LogErrorAsync($"Handle deleted product {product.Id}", exception);
        }
    }

    #endregion
}
