/*
 * Holds three permission system names as constants: one to manage the plugin, and two to read or
 * to change its orders.
 */
namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// The plugin's permission names
/// </summary>
public static class AmazonPermissionProvider
{
    public const string Manage = "ZENDATRA.Amazon.Manage";
    public const string ReadOrders = "ZENDATRA.Amazon.ReadOrders";
    public const string ModifyOrders = "ZENDATRA.Amazon.ModifyOrders";
}
