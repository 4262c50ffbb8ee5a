/*
 * Checks that starting the host installs the plugin. Settings are saved with a 30-day log
 * retention and the widget is activated. Four schedule tasks exist whose Type names resolve to
 * types in the plugin assembly, and the database has every table in BaseNameCompatibility's name
 * map.
 */
using MelveVo.Plugin.Marketplace.Amazon.Data;
using Nop.Core.Domain.Cms;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web;
using Xunit;

namespace MelveVo.Plugin.Marketplace.Amazon.Tests;

public class InstallTests
{
    [Fact]
    public async Task StartInstallsThePlugin()
    {
        await using var host = new ShopHost();
        // The client is created only to start the host; it is never used for a request.
        host.CreateClient();

        Assert.True(host.Get<PluginDescriptor>().Installed);
        var settingService = host.Get<ISettingService>();
        Assert.Equal(30, (await settingService.LoadSettingAsync<AmazonMarketplaceSettings>()).LogRetentionDays);
        Assert.Contains(AmazonDefaults.SystemName, (await settingService.LoadSettingAsync<WidgetSettings>()).ActiveWidgetSystemNames);

        var tasks = await host.Get<IScheduleTaskService>().GetAllTasksAsync();
        Assert.Equal(4, tasks.Count);
        Assert.All(tasks, task => Assert.NotNull(typeof(AmazonDefaults).Assembly.GetType(task.Type)));

        Assert.Superset(new BaseNameCompatibility().TableNames.Values.ToHashSet(), LifecycleTests.Tables(PluginInstaller.ConnectionString).ToHashSet());
    }
}
