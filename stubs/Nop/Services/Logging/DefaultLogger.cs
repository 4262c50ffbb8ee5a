// Stand-in for nopCommerce's Nop.Services.Logging.ILogger / DefaultLogger (writes to the host's ASP.NET Core log).
using Microsoft.Extensions.Logging;
using Nop.Core.Domain.Customers;

namespace Nop.Services.Logging;

/// <summary>
/// Logger
/// </summary>
public partial interface ILogger
{
    Task ErrorAsync(string message, Exception exception = null, Customer customer = null);
}

/// <summary>
/// Writes the shop's log entries to the host's log
/// </summary>
public partial class DefaultLogger : ILogger
{
    protected readonly ILogger<DefaultLogger> _logger;

    public DefaultLogger(ILogger<DefaultLogger> logger)
    {
        _logger = logger;
    }

    public virtual Task ErrorAsync(string message, Exception exception = null, Customer customer = null)
    {
        _logger.LogError(exception, "{Message} (customer {CustomerId})", message, customer?.Id);
        return Task.CompletedTask;
    }
}
