// Stand-in for nopCommerce's Nop.Core.Domain.Messages.EmailAccount (the plugin imports the namespace, uses none of its members).
namespace Nop.Core.Domain.Messages;

/// <summary>
/// Email account
/// </summary>
public partial class EmailAccount : BaseEntity
{
}
