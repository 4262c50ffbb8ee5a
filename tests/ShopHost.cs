using MelveVo.Plugin.Marketplace.Amazon.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

// the hosts of one test process share the plugin's SQLite database (PluginInstaller.ConnectionString)
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelveVo.Plugin.Marketplace.Amazon.Tests;

/// <summary>
/// The host (stubs/Nop.Web) in memory, its plugin's HttpClient joined to the SP-API stand-in in memory
/// </summary>
public sealed class ShopHost : WebApplicationFactory<Nop.Web.WidgetZones>
{
    public WebApplicationFactory<AmazonSpApi.SpApiStore> SpApi { get; } = new();

    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.ConfigureTestServices(services => services.AddHttpClient<AmazonHttpClient>().ConfigurePrimaryHttpMessageHandler(() => SpApi.Server.CreateHandler()));

    /// <summary>
    /// Resolves a service in a new scope, as a request would
    /// </summary>
    public T Get<T>() => Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    public override async ValueTask DisposeAsync()
    {
        await SpApi.DisposeAsync();
        await base.DisposeAsync();
    }
}
