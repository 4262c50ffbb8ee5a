using FluentValidation;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Validators;
using MelveVo.Plugin.Marketplace.Amazon.Logger;
using MelveVo.Plugin.Marketplace.Amazon.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace MelveVo.Plugin.Marketplace.Amazon.Infrastructure;

/// <summary>
/// Represents object for the configuring services on application startup
/// </summary>
public class NopStartup : INopStartup
{
    /// <summary>
    /// Add and configure any of the middleware
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="configuration">Configuration root of the application</param>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // registering the HTTP client with proxy support
        services.AddHttpClient<AmazonHttpClient>().WithProxy();

        // Amazon services
        services.AddScoped<AmazonManager>();
        services.AddScoped<AmazonAccountService>();
        services.AddScoped<AmazonListingService>();
        services.AddScoped<AmazonAttributeMapService>();
        services.AddScoped<AmazonOrderService>();
        services.AddScoped<AmazonLogService>();
        services.AddScoped<AmazonListingBuilder>();

        // and the factory for the admin models
        services.AddScoped<AmazonModelFactory>();

        // registering validators
        services.AddTransient<IValidator<AccountModel>, AccountValidator>();
        services.AddTransient<IValidator<ConfigurationModel>, ConfigurationValidator>();

        services.AddScoped<TestDataPlugin>();
        
        // adding logger
        services.AddScoped(_ => new ZENDATRALogger(true));
    }

    /// <summary>
    /// Configure the using of added middleware
    /// </summary>
    /// <param name="application">Builder for configuring an application's request pipeline</param>
    public void Configure(IApplicationBuilder application)
    {
    }

    /// <summary>
    /// Gets order of this startup configuration implementation
    /// </summary>
    public int Order => 3000;
}
