// Stand-in for nopCommerce's Nop.Core.Domain.Configuration.Setting (the plugin imports the namespace, uses none of its members).
namespace Nop.Core.Domain.Configuration;

/// <summary>
/// Setting
/// </summary>
public partial class Setting : BaseEntity
{
}
