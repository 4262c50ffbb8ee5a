// Stand-in for nopCommerce's Nop.Core.IWorkContext.
using Nop.Core.Domain.Customers;

namespace Nop.Core;

/// <summary>
/// Work context
/// </summary>
public partial interface IWorkContext
{
    /// <summary>
    /// Gets the current customer
    /// </summary>
    Task<Customer> GetCurrentCustomerAsync();
}
