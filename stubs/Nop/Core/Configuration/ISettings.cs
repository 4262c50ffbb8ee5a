// Stand-in for nopCommerce's Nop.Core.Configuration.ISettings.
namespace Nop.Core.Configuration;

/// <summary>
/// Marks a settings class
/// </summary>
public partial interface ISettings
{
}
