// Stand-in for nopCommerce's Nop.Core.Domain.Customers entities, settings and defaults (the members the plugin uses).
using Nop.Core.Configuration;
using Nop.Core.Domain.Common;

namespace Nop.Core.Domain.Customers;

/// <summary>
/// Customer
/// </summary>
public partial class Customer : BaseEntity, ISoftDeletedEntity
{
    /// <summary>
    /// Only part of nopCommerce's Customer: this stub leaves out properties such as
    /// BillingAddressId and ShippingAddressId.
    /// </summary>
    public Guid CustomerGuid { get; set; }
    public string Username { get; set; }
    public string Email { get; set; }
    public string AdminComment { get; set; }
    public bool IsTaxExempt { get; set; }
    public int VendorId { get; set; }
    public bool Active { get; set; }
    public bool Deleted { get; set; }
    public int RegisteredInStoreId { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime LastActivityDateUtc { get; set; }
}

/// <summary>
/// Customer role
/// </summary>
public partial class CustomerRole : BaseEntity
{
    /// <summary>
    /// nopCommerce's CustomerRole also has FreeShipping and TaxExempt, which this stub leaves out.
    /// </summary>
    public string Name { get; set; }
    public bool Active { get; set; }
    public bool IsSystemRole { get; set; }
    public string SystemName { get; set; }
}

/// <summary>
/// Customer to role mapping
/// </summary>
public partial class CustomerCustomerRoleMapping : BaseEntity
{
    public int CustomerId { get; set; }
    public int CustomerRoleId { get; set; }
}

/// <summary>
/// Customer password
/// </summary>
public partial class CustomerPassword : BaseEntity
{
    public int CustomerId { get; set; }
    public string Password { get; set; }
    public int PasswordFormatId { get; set; }
    public string PasswordSalt { get; set; }
    public DateTime CreatedOnUtc { get; set; }

    public PasswordFormat PasswordFormat
    {
        get => (PasswordFormat)PasswordFormatId;
        set => PasswordFormatId = (int)value;
    }
}

/// <summary>
/// Password format
/// </summary>
public enum PasswordFormat
{
    Clear = 0,
    Hashed = 1,
    Encrypted = 2
}

/// <summary>
/// Customer settings
/// </summary>
public partial class CustomerSettings : ISettings
{
    public PasswordFormat DefaultPasswordFormat { get; set; } = PasswordFormat.Hashed;

    public string HashedPasswordFormat { get; set; } = "SHA512";
}

/// <summary>
/// Customer defaults
/// </summary>
public static partial class NopCustomerDefaults
{
    public static string RegisteredRoleName => "Registered";

    public static string GuestsRoleName => "Guests";
}
