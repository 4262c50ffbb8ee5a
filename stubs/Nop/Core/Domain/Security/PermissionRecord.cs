// Stand-in for nopCommerce's Nop.Core.Domain.Security.PermissionRecord (the plugin imports the namespace, uses none of its members).
namespace Nop.Core.Domain.Security;

/// <summary>
/// Permission record
/// </summary>
public partial class PermissionRecord : BaseEntity
{
}
