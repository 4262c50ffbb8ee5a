// Stand-in for the nopCommerce web host's start-up: service registration, plugin loading, data, install, routes, tasks.
using System.Reflection;
using FluentValidation;
using MelveVo.Plugin.Marketplace.Amazon;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Razor.Compilation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Web;

/// <summary>
/// Registers and starts the host
/// </summary>
public static class NopHost
{
    public static readonly Assembly NopAssembly = typeof(BaseEntity).Assembly;
    public static readonly Assembly PluginAssembly = typeof(AmazonMarketplacePlugin).Assembly;

    static readonly Type[] _markerInterfaces = [typeof(ISettings), typeof(IPlugin), typeof(IScheduleTask), typeof(IRouteProvider), typeof(INopStartup)];

    static IEnumerable<Type> ConcreteTypes(params Assembly[] assemblies) =>
        assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && !t.IsNested);

    public static void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddHttpContextAccessor();
        // Repositories here are in-memory singletons shared by every request, whereas nopCommerce
        // registers its database-backed repository per scope.
        services.AddSingleton(typeof(IRepository<>), typeof(MemoryRepository<>));
        services.AddSingleton<IWorkContext, WorkContext>();

        // the stand-in services: each class of the Nop stand-in under the interfaces of that assembly it implements
        foreach (var type in ConcreteTypes(NopAssembly))
            foreach (var contract in type.GetInterfaces().Where(i => i.Assembly == NopAssembly && !i.IsGenericType && !_markerInterfaces.Any(m => m.IsAssignableFrom(i))))
                services.AddSingleton(contract, type);

        // settings are loaded from the setting service
        foreach (var type in ConcreteTypes(NopAssembly, PluginAssembly).Where(t => typeof(ISettings).IsAssignableFrom(t)))
            services.AddScoped(type, sp => sp.GetRequiredService<ISettingService>().LoadSettingAsync(type).GetAwaiter().GetResult());

        // the plugin: descriptor, plugin class, startup, consumers, tasks
        var descriptor = JsonConvert.DeserializeObject<PluginDescriptor>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Plugins", "plugin.json")));
        descriptor.PluginType = PluginAssembly.GetTypes().First(t => typeof(BasePlugin).IsAssignableFrom(t));
        services.AddSingleton(descriptor);
        services.AddScoped(descriptor.PluginType);
        foreach (var startup in ConcreteTypes(PluginAssembly).Where(typeof(INopStartup).IsAssignableFrom).Select(t => (INopStartup)Activator.CreateInstance(t)).OrderBy(s => s.Order))
            startup.ConfigureServices(services, configuration);
        foreach (var type in ConcreteTypes(PluginAssembly))
        {
            foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
                services.AddScoped(consumer, type);
            if (typeof(IScheduleTask).IsAssignableFrom(type))
                services.AddScoped(type);
        }

        services.AddControllersWithViews(options => { options.Filters.Add<ValidationFilter>(); options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true; })
            .AddApplicationPart(PluginAssembly)
            .ConfigureApplicationPartManager(manager => manager.FeatureProviders.Add(new PluginViewsFeatureProvider()));
        services.AddScoped<WidgetZones>();
        services.AddHostedService<TaskScheduler>();
    }

    public static async Task StartAsync(WebApplication app)
    {
        EngineContext.Current.ServiceProvider = app.Services;
        await ShopData.LoadAsync(app.Services, Path.Combine(AppContext.BaseDirectory, "App_Data", "shop.json"));
        await PluginInstaller.InstallAsync(app.Services);

        app.UseRouting();
        foreach (var provider in ConcreteTypes(PluginAssembly).Where(typeof(IRouteProvider).IsAssignableFrom).Select(t => (IRouteProvider)Activator.CreateInstance(t)).OrderByDescending(p => p.Priority))
            provider.RegisterRoutes(app);
        app.MapGet("/", () => Results.Redirect("/Admin"));
        app.MapAreaControllerRoute("admin", "Admin", "Admin/{controller=Host}/{action=Index}/{id?}");
    }

    /// <summary>
    /// Makes the plugin's compiled views answer under ~/Plugins/{folder}/, where the plugin looks for them
    /// </summary>
    class PluginViewsFeatureProvider : IApplicationFeatureProvider<ViewsFeature>
    {
        public void PopulateFeature(IEnumerable<ApplicationPart> parts, ViewsFeature feature)
        {
            foreach (var view in feature.ViewDescriptors.Where(v => v.Type?.Assembly == PluginAssembly).ToList())
                feature.ViewDescriptors.Add(new CompiledViewDescriptor(view.Item) { RelativePath = $"/Plugins/{PluginLog.Folder}{view.RelativePath}" });
        }
    }

    /// <summary>
    /// Runs the registered validators on the action's arguments, as the host's validation does
    /// </summary>
    class ValidationFilter : IAsyncActionFilter
    {
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            foreach (var argument in context.ActionArguments.Values.Where(a => a != null))
            {
                if (context.HttpContext.RequestServices.GetService(typeof(IValidator<>).MakeGenericType(argument.GetType())) is not IValidator validator)
                    continue;
                var result = await validator.ValidateAsync(new ValidationContext<object>(argument));
                foreach (var error in result.Errors)
                    context.ModelState.AddModelError(error.PropertyName, error.ErrorMessage);
            }
            await next();
        }
    }

    /// <summary>
    /// The one admin customer (sign-in is not rebuilt)
    /// </summary>
    class WorkContext(IRepository<Customer> customerRepository) : IWorkContext
    {
        /// <summary>
        /// Returns null when no customer exists, whereas nopCommerce's work context does not return
        /// null, since it creates a guest customer when none is found.
        /// </summary>
        public Task<Customer> GetCurrentCustomerAsync() => Task.FromResult(customerRepository.Table.OrderBy(c => c.Id).FirstOrDefault());
    }
}
