// Stand-in for nopCommerce Nop.Web.Framework.AreaNames.
namespace Nop.Web.Framework;

/// <summary>
/// Area names
/// </summary>
public static partial class AreaNames
{
    public const string ADMIN = "Admin";
}
