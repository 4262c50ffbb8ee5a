// Stand-in for nopCommerce's Nop.Core.Domain.Discounts.Discount (the plugin imports the namespace, uses none of its members).
namespace Nop.Core.Domain.Discounts;

/// <summary>
/// Discount
/// </summary>
public partial class Discount : BaseEntity
{
}
