// Stand-in for nopCommerce's Nop.Services.Common.IAddressService / AddressService (in memory, over IRepository).
using Nop.Core.Domain.Common;
using Nop.Data;

namespace Nop.Services.Common;

/// <summary>
/// Address service
/// </summary>
public partial interface IAddressService
{
    Task<Address> GetAddressByIdAsync(int addressId);
    Task InsertAddressAsync(Address address);
    Task UpdateAddressAsync(Address address);
}

/// <summary>
/// Address service over the address repository
/// </summary>
public partial class AddressService : IAddressService
{
    protected readonly IRepository<Address> _addressRepository;

    public AddressService(IRepository<Address> addressRepository)
    {
        _addressRepository = addressRepository;
    }

    public virtual Task<Address> GetAddressByIdAsync(int addressId) => _addressRepository.GetByIdAsync(addressId);

    public virtual Task InsertAddressAsync(Address address) => _addressRepository.InsertAsync(address);

    public virtual Task UpdateAddressAsync(Address address) => _addressRepository.UpdateAsync(address);
}
