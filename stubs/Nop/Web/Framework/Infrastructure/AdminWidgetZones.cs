// Stand-in for nopCommerce Nop.Web.Framework.Infrastructure.AdminWidgetZones.
namespace Nop.Web.Framework.Infrastructure;

/// <summary>
/// Admin widget zones
/// </summary>
public static partial class AdminWidgetZones
{
    public const string ProductDetailsBlock = "admin_product_details_block";

    public const string CategoryDetailsBlock = "admin_category_details_block";

    public const string OrderDetailsBlock = "admin_order_details_block";
}
