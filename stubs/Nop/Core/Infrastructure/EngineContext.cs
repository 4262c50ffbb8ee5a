// Stand-in for nopCommerce's Nop.Core.Infrastructure.EngineContext: resolves services from the provider the host sets.
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Core.Infrastructure;

/// <summary>
/// Access to the engine
/// </summary>
public static partial class EngineContext
{
    /// <summary>
    /// Gets the engine
    /// </summary>
    public static NopEngine Current { get; } = new();
}

/// <summary>
/// Resolves services from the current request's scope, else from the host's provider
/// </summary>
public partial class NopEngine
{
    /// <summary>
    /// Gets or sets the host's service provider
    /// </summary>
    public IServiceProvider ServiceProvider { get; set; }

    public T Resolve<T>() where T : class
    {
        var context = ServiceProvider?.GetService<IHttpContextAccessor>()?.HttpContext;
        return (context?.RequestServices ?? ServiceProvider).GetRequiredService<T>();
    }
}
