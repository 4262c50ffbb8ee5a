// Stand-in for nopCommerce's Nop.Core.Domain.Topics.Topic (the plugin imports the namespace, uses none of its members).
namespace Nop.Core.Domain.Topics;

/// <summary>
/// Topic
/// </summary>
public partial class Topic : BaseEntity
{
}
