// Stand-in for nopCommerce's Nop.Core.BaseEntity.
namespace Nop.Core;

/// <summary>
/// Base class for entities
/// </summary>
public abstract partial class BaseEntity
{
    /// <summary>
    /// Gets or sets the entity identifier
    /// </summary>
    public int Id { get; set; }
}
