// Stand-in for nopCommerce's Nop.Services.Shipping.IShipmentService / ShipmentService (in memory, over IRepository).
using Nop.Core.Domain.Shipping;
using Nop.Data;

namespace Nop.Services.Shipping;

/// <summary>
/// Shipment service
/// </summary>
public partial interface IShipmentService
{
    Task<IList<Shipment>> GetShipmentsByOrderIdAsync(int orderId);
    Task<IList<ShipmentItem>> GetShipmentItemsByShipmentIdAsync(int shipmentId);
    Task InsertShipmentAsync(Shipment shipment);
    Task UpdateShipmentAsync(Shipment shipment);
    Task InsertShipmentItemAsync(ShipmentItem shipmentItem);
}

/// <summary>
/// Shipment service over the repositories
/// </summary>
public partial class ShipmentService : IShipmentService
{
    protected readonly IRepository<Shipment> _shipmentRepository;
    protected readonly IRepository<ShipmentItem> _shipmentItemRepository;

    public ShipmentService(IRepository<Shipment> shipmentRepository, IRepository<ShipmentItem> shipmentItemRepository)
    {
        _shipmentRepository = shipmentRepository;
        _shipmentItemRepository = shipmentItemRepository;
    }

    public virtual Task<IList<Shipment>> GetShipmentsByOrderIdAsync(int orderId) =>
        Task.FromResult<IList<Shipment>>(_shipmentRepository.Table.Where(s => s.OrderId == orderId).OrderBy(s => s.Id).ToList());

    public virtual Task<IList<ShipmentItem>> GetShipmentItemsByShipmentIdAsync(int shipmentId) =>
        Task.FromResult<IList<ShipmentItem>>(_shipmentItemRepository.Table.Where(si => si.ShipmentId == shipmentId).ToList());

    public virtual Task InsertShipmentAsync(Shipment shipment) => _shipmentRepository.InsertAsync(shipment);

    public virtual Task UpdateShipmentAsync(Shipment shipment) => _shipmentRepository.UpdateAsync(shipment);

    public virtual Task InsertShipmentItemAsync(ShipmentItem shipmentItem) => _shipmentItemRepository.InsertAsync(shipmentItem);
}
