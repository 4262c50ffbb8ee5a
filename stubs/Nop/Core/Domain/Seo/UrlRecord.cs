// Stand-in for nopCommerce's Nop.Core.Domain.Seo.UrlRecord (the plugin imports the namespace, uses none of its members).
namespace Nop.Core.Domain.Seo;

/// <summary>
/// URL record
/// </summary>
public partial class UrlRecord : BaseEntity
{
}
