// Stand-in for nopCommerce's Nop.Services.Customers.ICustomerService / CustomerService (in memory, over IRepository).
using Nop.Core.Domain.Customers;
using Nop.Data;

namespace Nop.Services.Customers;

/// <summary>
/// Customer service
/// </summary>
public partial interface ICustomerService
{
    Task<Customer> GetCustomerByEmailAsync(string email);
    Task InsertCustomerAsync(Customer customer);
    Task UpdateCustomerAsync(Customer customer);
    Task InsertCustomerPasswordAsync(CustomerPassword customerPassword);
    Task<CustomerRole> GetCustomerRoleBySystemNameAsync(string systemName);
    Task InsertCustomerRoleAsync(CustomerRole customerRole);
    Task<IList<CustomerRole>> GetCustomerRolesAsync(Customer customer, bool showHidden = false);
    Task<bool> IsInCustomerRoleAsync(Customer customer, string customerRoleSystemName, bool onlyActiveCustomerRoles = true);
    Task AddCustomerRoleMappingAsync(CustomerCustomerRoleMapping roleMapping);
    Task RemoveCustomerRoleMappingAsync(Customer customer, CustomerRole role);
}

/// <summary>
/// Customer service over the repositories
/// </summary>
public partial class CustomerService : ICustomerService
{
    #region Fields

    protected readonly IRepository<Customer> _customerRepository;
    protected readonly IRepository<CustomerPassword> _customerPasswordRepository;
    protected readonly IRepository<CustomerRole> _customerRoleRepository;
    protected readonly IRepository<CustomerCustomerRoleMapping> _customerRoleMappingRepository;

    #endregion

    #region Ctor

    public CustomerService(IRepository<Customer> customerRepository,
        IRepository<CustomerPassword> customerPasswordRepository,
        IRepository<CustomerRole> customerRoleRepository,
        IRepository<CustomerCustomerRoleMapping> customerRoleMappingRepository)
    {
        _customerRepository = customerRepository;
        _customerPasswordRepository = customerPasswordRepository;
        _customerRoleRepository = customerRoleRepository;
        _customerRoleMappingRepository = customerRoleMappingRepository;
    }

    #endregion

    #region Methods

    public virtual Task<Customer> GetCustomerByEmailAsync(string email) =>
        Task.FromResult(string.IsNullOrWhiteSpace(email) ? null : _customerRepository.Table
            .Where(c => !c.Deleted && string.Equals(c.Email, email, StringComparison.InvariantCultureIgnoreCase))
            .OrderBy(c => c.Id).FirstOrDefault());

    public virtual Task InsertCustomerAsync(Customer customer) => _customerRepository.InsertAsync(customer);

    public virtual Task UpdateCustomerAsync(Customer customer) => _customerRepository.UpdateAsync(customer);

    public virtual Task InsertCustomerPasswordAsync(CustomerPassword customerPassword) => _customerPasswordRepository.InsertAsync(customerPassword);

    public virtual Task<CustomerRole> GetCustomerRoleBySystemNameAsync(string systemName) =>
        Task.FromResult(string.IsNullOrWhiteSpace(systemName) ? null : _customerRoleRepository.Table
            .OrderBy(r => r.Id).FirstOrDefault(r => r.SystemName == systemName));

    public virtual Task InsertCustomerRoleAsync(CustomerRole customerRole) => _customerRoleRepository.InsertAsync(customerRole);

    /// <summary>
    /// Gets the customer's roles (only active ones unless showHidden)
    /// </summary>
    public virtual Task<IList<CustomerRole>> GetCustomerRolesAsync(Customer customer, bool showHidden = false) =>
        Task.FromResult<IList<CustomerRole>>(_customerRoleRepository.Table
            .Where(r => (showHidden || r.Active)
                && _customerRoleMappingRepository.Table.Any(m => m.CustomerId == customer.Id && m.CustomerRoleId == r.Id))
            .ToList());

    /// <summary>
    /// An empty system name just gives false here, while nopCommerce throws ArgumentNullException
    /// for it and for a null customer.
    /// </summary>
    public virtual async Task<bool> IsInCustomerRoleAsync(Customer customer, string customerRoleSystemName, bool onlyActiveCustomerRoles = true) =>
        (await GetCustomerRolesAsync(customer, !onlyActiveCustomerRoles)).Any(r => r.SystemName == customerRoleSystemName);

    public virtual Task AddCustomerRoleMappingAsync(CustomerCustomerRoleMapping roleMapping) => _customerRoleMappingRepository.InsertAsync(roleMapping);

    /// <summary>
    /// nopCommerce throws ArgumentNullException on a null customer or role, but here a null one
    /// throws NullReferenceException only once there is a mapping to test.
    /// </summary>
    public virtual async Task RemoveCustomerRoleMappingAsync(Customer customer, CustomerRole role)
    {
        foreach (var mapping in _customerRoleMappingRepository.Table
            .Where(m => m.CustomerId == customer.Id && m.CustomerRoleId == role.Id).ToList())
            await _customerRoleMappingRepository.DeleteAsync(mapping);
    }

    #endregion
}
