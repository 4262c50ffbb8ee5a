// Stand-in for nopCommerce's Nop.Core.Domain.Common (Address, GenericAttribute, AddressSettings, ISoftDeletedEntity).
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Common;

/// <summary>
/// Entity that is marked deleted rather than removed
/// </summary>
public partial interface ISoftDeletedEntity
{
    bool Deleted { get; set; }
}

/// <summary>
/// Address
/// </summary>
public partial class Address : BaseEntity
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string Company { get; set; }
    public int? CountryId { get; set; }
    public int? StateProvinceId { get; set; }
    public string County { get; set; }
    public string City { get; set; }
    public string Address1 { get; set; }
    public string Address2 { get; set; }
    public string ZipPostalCode { get; set; }
    public string PhoneNumber { get; set; }
    public string FaxNumber { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}

/// <summary>
/// Generic attribute: a key and value attached to an entity
/// </summary>
public partial class GenericAttribute : BaseEntity
{
    public int EntityId { get; set; }
    public string KeyGroup { get; set; }
    public string Key { get; set; }
    public string Value { get; set; }
    public int StoreId { get; set; }
    public DateTime? CreatedOrUpdatedDateUTC { get; set; }
}

/// <summary>
/// Address settings
/// </summary>
public partial class AddressSettings : ISettings
{
    public bool StreetAddress2Enabled { get; set; } = true;
}
