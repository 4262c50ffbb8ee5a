// Stand-in for the nopCommerce web host's own services: the shop data loader, the plugin installer and the task scheduler.
using MelveVo.Plugin.Marketplace.Amazon;
using Newtonsoft.Json.Linq;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace Nop.Web;

/// <summary>
/// Loads the shop's data file: { "Settings": { "TypeName": {..} }, "Resources": { "key": "text" }, "EntityTypeName": [ {..}, .. ], .. }
/// </summary>
public static class ShopData
{
    public static async Task LoadAsync(IServiceProvider services, string path)
    {
        var data = JObject.Parse(await File.ReadAllTextAsync(path));
        var settingService = services.GetRequiredService<ISettingService>();
        foreach (var (name, value) in data)
        {
            if (name == "Settings")
            {
                foreach (var setting in (JObject)value)
                {
                    var type = NopHost.NopAssembly.GetTypes().Single(t => t.Name == setting.Key && typeof(ISettings).IsAssignableFrom(t));
                    var save = typeof(ISettingService).GetMethods().Single(m => m.Name == nameof(ISettingService.SaveSettingAsync) && m.GetGenericArguments().Length == 1);
                    await (Task)save.MakeGenericMethod(type).Invoke(settingService, [setting.Value.ToObject(type), 0]);
                }
                continue;
            }
            if (name == "Resources")
            {
                await services.GetRequiredService<ILocalizationService>().AddOrUpdateLocaleResourceAsync(value.ToObject<Dictionary<string, string>>());
                continue;
            }

            var entityType = NopHost.NopAssembly.GetTypes().Single(t => t.Name == name && typeof(BaseEntity).IsAssignableFrom(t));
            var repositoryType = typeof(IRepository<>).MakeGenericType(entityType);
            var repository = services.GetRequiredService(repositoryType);
            var insert = repositoryType.GetMethod(nameof(IRepository<BaseEntity>.InsertAsync), [entityType, typeof(bool)]);
            foreach (var item in (JArray)value)
                await (Task)insert.Invoke(repository, [item.ToObject(entityType), false]);
        }
    }
}

/// <summary>
/// Installs and uninstalls the plugin as the host does: its migrations on SQLite, then its own install
/// </summary>
public static class PluginInstaller
{
    public static readonly string ConnectionString = $"Data Source={Path.Combine(Path.GetTempPath(), $"nop-web-{Guid.NewGuid():N}.db")}";

    /// <summary>
    /// Installs at once, whereas nopCommerce marks the plugin for install, installs it on the next
    /// start of the application, and records installed plugins in a file rather than only on the
    /// descriptor.
    /// </summary>
    public static async Task InstallAsync(IServiceProvider services)
    {
        using var scope = services.CreateScope();
        var (descriptor, plugin) = GetPlugin(scope.ServiceProvider);
        if (descriptor.Installed)
            return;
        new NopMigrationRunner(ConnectionString, NopHost.PluginAssembly).Install();
        await plugin.InstallAsync();
        descriptor.Installed = true;
    }

    public static async Task UninstallAsync(IServiceProvider services)
    {
        using var scope = services.CreateScope();
        var (descriptor, plugin) = GetPlugin(scope.ServiceProvider);
        if (!descriptor.Installed)
            return;
        await plugin.UninstallAsync();
        new NopMigrationRunner(ConnectionString, NopHost.PluginAssembly).Uninstall();
        descriptor.Installed = false;
    }

    static (PluginDescriptor, BasePlugin) GetPlugin(IServiceProvider services)
    {
        var descriptor = services.GetRequiredService<PluginDescriptor>();
        var plugin = (BasePlugin)services.GetRequiredService(descriptor.PluginType);
        plugin.PluginDescriptor = descriptor;
        return (descriptor, plugin);
    }
}

/// <summary>
/// Runs each enabled schedule task every Seconds, by its Type (a type name), and on Run now
/// </summary>
public class TaskScheduler(IServiceProvider services) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // Polls all tasks every 10 seconds in process, so a due task can start up to 10
                // seconds late, whereas nopCommerce's scheduler runs each task on its own timer
                // through an HTTP request to the site.
                await Task.Delay(TimeSpan.FromSeconds(10), stoppingToken);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            var tasks = await services.GetRequiredService<IScheduleTaskService>().GetAllTasksAsync();
            foreach (var task in tasks.Where(t => t.Enabled && (t.LastStartUtc ?? t.LastEnabledUtc ?? DateTime.MinValue).AddSeconds(t.Seconds) <= DateTime.UtcNow))
                await RunAsync(services, task);
        }
    }

    /// <summary>
    /// Runs one task in its own scope; returns the error, or null
    /// </summary>
    public static async Task<string> RunAsync(IServiceProvider services, ScheduleTask task)
    {
        task.LastStartUtc = DateTime.UtcNow;
        string error = null;
        try
        {
            var type = Type.GetType(task.Type) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(task.Type)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException($"No task class '{task.Type}'");
            using var scope = services.CreateScope();
            await ((IScheduleTask)scope.ServiceProvider.GetRequiredService(type)).ExecuteAsync();
            task.LastSuccessUtc = DateTime.UtcNow;
        }
        catch (Exception exception)
        {
            error = exception.Message;
        }
        await services.GetRequiredService<IScheduleTaskService>().UpdateTaskAsync(task);
        return error;
    }
}
