// Stand-in for nopCommerce's Nop.Services.Security.IPermissionService / PermissionService and StandardPermission.
namespace Nop.Services.Security;

/// <summary>
/// Permission service
/// </summary>
public partial interface IPermissionService
{
    Task<bool> AuthorizeAsync(string permissionSystemName);
}

/// <summary>
/// The host has one customer, the admin, who holds every permission (sign-in is not rebuilt)
/// </summary>
public partial class PermissionService : IPermissionService
{
    public virtual Task<bool> AuthorizeAsync(string permissionSystemName) => Task.FromResult(true);
}

/// <summary>
/// Standard permission system names
/// </summary>
public static partial class StandardPermission
{
    public static partial class Configuration
    {
        public const string MANAGE_PLUGINS = "Configuration.ManagePlugins";
    }
}
