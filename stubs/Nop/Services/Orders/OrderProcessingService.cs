// Stand-in for nopCommerce's Nop.Services.Orders.IOrderProcessingService / OrderProcessingService (the plain state changes).
using Nop.Core.Events;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Services.Events;
using Nop.Services.Shipping;

namespace Nop.Services.Orders;

/// <summary>
/// Order processing service
/// </summary>
public partial interface IOrderProcessingService
{
    Task CancelOrderAsync(Order order, bool notifyCustomer);
    Task ShipAsync(Shipment shipment, bool notifyCustomer);
}

/// <summary>
/// Changes order and shipment states and publishes their events
/// </summary>
public partial class OrderProcessingService : IOrderProcessingService
{
    #region Fields

    protected readonly IEventPublisher _eventPublisher;
    protected readonly IOrderService _orderService;
    protected readonly IShipmentService _shipmentService;

    #endregion

    #region Ctor

    public OrderProcessingService(IEventPublisher eventPublisher, IOrderService orderService, IShipmentService shipmentService)
    {
        _eventPublisher = eventPublisher;
        _orderService = orderService;
        _shipmentService = shipmentService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Sets the order cancelled, adds a note and publishes OrderStatusChangedEvent
    /// </summary>
    public virtual async Task CancelOrderAsync(Order order, bool notifyCustomer)
    {
        var previousStatus = order.OrderStatus;
        // An already cancelled order returns silently here, while nopCommerce throws and also
        // restocks and notifies the customer when notifyCustomer is set.
        if (previousStatus == OrderStatus.Cancelled)
            return;

        order.OrderStatus = OrderStatus.Cancelled;
        await _orderService.UpdateOrderAsync(order);
        await _orderService.InsertOrderNoteAsync(new OrderNote
        {
            OrderId = order.Id,
            Note = "Order has been cancelled",
            DisplayToCustomer = false,
            CreatedOnUtc = DateTime.UtcNow
        });
        await _eventPublisher.PublishAsync(new OrderStatusChangedEvent(order, previousStatus));
    }

    /// <summary>
    /// Marks the shipment shipped, the order shipped, and publishes ShipmentSentEvent
    /// </summary>
    public virtual async Task ShipAsync(Shipment shipment, bool notifyCustomer)
    {
        var order = await _orderService.GetOrderByIdAsync(shipment.OrderId);
        shipment.ShippedDateUtc = DateTime.UtcNow;
        await _shipmentService.UpdateShipmentAsync(shipment);

        // The order is always set Shipped here, while nopCommerce sets PartiallyShipped while
        // other shipments of the order are unsent and refuses a shipment already shipped.
        order.ShippingStatus = ShippingStatus.Shipped;
        await _orderService.UpdateOrderAsync(order);
        await _orderService.InsertOrderNoteAsync(new OrderNote
        {
            OrderId = order.Id,
            Note = $"Shipment #{shipment.Id} has been sent",
            DisplayToCustomer = false,
            CreatedOnUtc = DateTime.UtcNow
        });
        await _eventPublisher.PublishAsync(new ShipmentSentEvent(shipment));
    }

    #endregion
}
