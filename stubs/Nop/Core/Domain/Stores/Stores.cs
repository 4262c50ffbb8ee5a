// Stand-in for nopCommerce's Nop.Core.Domain.Stores (Store, StoreMapping, IStoreMappingSupported).
namespace Nop.Core.Domain.Stores;

/// <summary>
/// Store
/// </summary>
public partial class Store : BaseEntity
{
    public string Name { get; set; }
    public string Url { get; set; }
    public int DisplayOrder { get; set; }
}

/// <summary>
/// Limits an entity to stores
/// </summary>
public partial class StoreMapping : BaseEntity
{
    public int EntityId { get; set; }
    public string EntityName { get; set; }
    public int StoreId { get; set; }
}

/// <summary>
/// Entity that can be limited to stores
/// </summary>
public partial interface IStoreMappingSupported
{
    bool LimitedToStores { get; set; }
}
