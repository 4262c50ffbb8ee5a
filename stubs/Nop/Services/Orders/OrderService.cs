// Stand-in for nopCommerce's Nop.Services.Orders.IOrderService / OrderService (in memory, over IRepository).
using Nop.Core.Domain.Orders;
using Nop.Data;

namespace Nop.Services.Orders;

/// <summary>
/// Order service
/// </summary>
public partial interface IOrderService
{
    Task<Order> GetOrderByIdAsync(int orderId);
    Task<IList<Order>> GetOrdersByIdsAsync(int[] orderIds);
    Task InsertOrderAsync(Order order);
    Task UpdateOrderAsync(Order order);
    Task InsertOrderItemAsync(OrderItem orderItem);
    Task InsertOrderNoteAsync(OrderNote orderNote);
}

/// <summary>
/// Order service over the repositories
/// </summary>
public partial class OrderService : IOrderService
{
    #region Fields

    protected readonly IRepository<Order> _orderRepository;
    protected readonly IRepository<OrderItem> _orderItemRepository;
    protected readonly IRepository<OrderNote> _orderNoteRepository;

    #endregion

    #region Ctor

    public OrderService(IRepository<Order> orderRepository,
        IRepository<OrderItem> orderItemRepository,
        IRepository<OrderNote> orderNoteRepository)
    {
        _orderRepository = orderRepository;
        _orderItemRepository = orderItemRepository;
        _orderNoteRepository = orderNoteRepository;
    }

    #endregion

    #region Methods

    public virtual Task<Order> GetOrderByIdAsync(int orderId) => _orderRepository.GetByIdAsync(orderId);

    public virtual Task<IList<Order>> GetOrdersByIdsAsync(int[] orderIds) =>
        Task.FromResult<IList<Order>>(_orderRepository.Table.Where(o => orderIds.Contains(o.Id)).ToList());

    public virtual Task InsertOrderAsync(Order order) => _orderRepository.InsertAsync(order);

    public virtual Task UpdateOrderAsync(Order order) => _orderRepository.UpdateAsync(order);

    public virtual Task InsertOrderItemAsync(OrderItem orderItem) => _orderItemRepository.InsertAsync(orderItem);

    public virtual Task InsertOrderNoteAsync(OrderNote orderNote) => _orderNoteRepository.InsertAsync(orderNote);

    #endregion
}
