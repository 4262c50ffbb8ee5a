// Stand-in for nopCommerce's Nop.Core.Domain.Shipping entities, enums and events (the members the plugin uses).
namespace Nop.Core.Domain.Shipping;

/// <summary>
/// Shipment
/// </summary>
public partial class Shipment : BaseEntity
{
    public int OrderId { get; set; }
    public string TrackingNumber { get; set; }
    public DateTime? ShippedDateUtc { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}

/// <summary>
/// Shipment item
/// </summary>
public partial class ShipmentItem : BaseEntity
{
    public int ShipmentId { get; set; }
    public int OrderItemId { get; set; }
    public int Quantity { get; set; }
}

/// <summary>
/// Shipping status
/// </summary>
public enum ShippingStatus
{
    ShippingNotRequired = 10,
    NotYetShipped = 20,
    PartiallyShipped = 25,
    Shipped = 30,
    Delivered = 40
}

/// <summary>
/// A shipment was sent
/// </summary>
public partial class ShipmentSentEvent(Shipment shipment)
{
    public Shipment Shipment { get; } = shipment;
}

/// <summary>
/// A shipment's tracking number was set
/// </summary>
public partial class ShipmentTrackingNumberSetEvent(Shipment shipment)
{
    public Shipment Shipment { get; } = shipment;
}
