// Stand-in for nopCommerce's Nop.Services.Orders.ICustomNumberFormatter / CustomNumberFormatter.
using Nop.Core.Domain.Orders;

namespace Nop.Services.Orders;

/// <summary>
/// Custom number formatter
/// </summary>
public partial interface ICustomNumberFormatter
{
    string GenerateOrderCustomNumber(Order order);
}

/// <summary>
/// Gives the order's identifier as its custom number
/// </summary>
public partial class CustomNumberFormatter : ICustomNumberFormatter
{
    public virtual string GenerateOrderCustomNumber(Order order) => order.Id.ToString();
}
