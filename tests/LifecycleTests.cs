/*
 * Checks the plugin's install, uninstall, update and migration steps against SQLite and the
 * running host. Tables reads table names straight from sqlite_master, so the tests see the real
 * schema. After UninstallAsync, the uninstall test expects the settings, widget entry, tasks,
 * resources, a seeded customer attribute, the account table and the menu link to be gone.
 * InstallAsync must then bring back the tasks and the table.
 */
using MelveVo.Plugin.Marketplace.Amazon.Data;
using Microsoft.Data.Sqlite;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Customers;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.ScheduleTasks;
using Nop.Web;
using Xunit;

namespace MelveVo.Plugin.Marketplace.Amazon.Tests;

public class LifecycleTests
{
    internal static List<string> Tables(string connectionString)
    {
        using var connection = new SqliteConnection(connectionString);
        connection.Open();
        var tables = new List<string>();
        // Lists every table in the file, including ones the plugin does not own, so callers
        // compare by membership.
        using var reader = new SqliteCommand("SELECT name FROM sqlite_master WHERE type = 'table'", connection).ExecuteReader();
        while (reader.Read())
            tables.Add(reader.GetString(0));
        return tables;
    }

    [Fact]
    public async Task UninstallRemovesWhatInstallAddedAndInstallComesBack()
    {
        await using var host = new ShopHost();
        var client = host.CreateClient();
        var customer = host.Get<IRepository<Customer>>().Table.First();
        // Seeds a customer attribute so that uninstall has one to remove.
        await host.Get<IGenericAttributeService>().SaveAttributeAsync(customer, AmazonDefaults.HideGeneralBlock, true);
        var resourceKey = "ZENDATRAAmazon.LogFileReadError";
        // GetResourceAsync returns the key itself when no resource exists. A different value here
        // means the resource is installed, and an equal value after uninstall means it was
        // removed.
        Assert.NotEqual(resourceKey, await host.Get<ILocalizationService>().GetResourceAsync(resourceKey));

        await PluginInstaller.UninstallAsync(host.Services);

        var settingService = host.Get<ISettingService>();
        // LogRetentionDays reads 0 instead of the installed 30, so the stored setting was deleted.
        Assert.Equal(0, (await settingService.LoadSettingAsync<AmazonMarketplaceSettings>()).LogRetentionDays);
        Assert.DoesNotContain(AmazonDefaults.SystemName, (await settingService.LoadSettingAsync<WidgetSettings>()).ActiveWidgetSystemNames);
        Assert.Empty(await host.Get<IScheduleTaskService>().GetAllTasksAsync());
        Assert.Equal(resourceKey, await host.Get<ILocalizationService>().GetResourceAsync(resourceKey));
        Assert.False(await host.Get<IGenericAttributeService>().GetAttributeAsync<bool>(customer, AmazonDefaults.HideGeneralBlock));
        Assert.DoesNotContain(SchemaMigration.AccountTableName, Tables(PluginInstaller.ConnectionString));
        Assert.DoesNotContain("/Admin/AmazonAccount/List", await client.GetStringAsync("/Admin"));

        await PluginInstaller.InstallAsync(host.Services);
        Assert.Equal(4, (await host.Get<IScheduleTaskService>().GetAllTasksAsync()).Count);
        Assert.Contains(SchemaMigration.AccountTableName, Tables(PluginInstaller.ConnectionString));
    }

    /// <summary>
    /// Setting Version to 100 and deleting the import task simulate an older install. Item2 of
    /// ImportOrdersTask is passed as the task type. UpdateAsync from 1.00 to 1.03 must set Version
    /// to 103 and recreate the missing task.
    /// </summary>
    [Fact]
    public async Task UpdateRaisesTheSettingsVersionAndRestoresTasks()
    {
        await using var host = new ShopHost();
        host.CreateClient();
        var settingService = host.Get<ISettingService>();
        var settings = await settingService.LoadSettingAsync<AmazonMarketplaceSettings>();
        settings.Version = 100;
        await settingService.SaveSettingAsync(settings);
        var taskService = host.Get<IScheduleTaskService>();
        await taskService.DeleteTaskAsync(await taskService.GetTaskByTypeAsync(AmazonDefaults.ImportOrdersTask.Item2));

        await host.Get<AmazonMarketplacePlugin>().UpdateAsync("1.00", "1.03");

        Assert.Equal(103, (await settingService.LoadSettingAsync<AmazonMarketplaceSettings>()).Version);
        Assert.NotNull(await taskService.GetTaskByTypeAsync(AmazonDefaults.ImportOrdersTask.Item2));
    }

    [Fact]
    public void MigrationsRunOnAFreshDatabaseAndAgainOnOneThatHasTheTables()
    {
        // A new database file under the temp folder for each run keeps this test apart from the
        // host's database.
        var connectionString = $"Data Source={Path.Combine(Path.GetTempPath(), $"amazon-migrations-{Guid.NewGuid():N}.db")}";
        var runner = new NopMigrationRunner(connectionString, typeof(AmazonDefaults).Assembly);
        // The second Install must not fail on migrations already applied.
        runner.Install();
        runner.Install();
        var tables = Tables(connectionString);
        Assert.Superset(new BaseNameCompatibility().TableNames.Values.ToHashSet(), tables.ToHashSet());

        // the tables are there but the runner has no record of its migrations
        using (var connection = new SqliteConnection(connectionString))
        {
            connection.Open();
            new SqliteCommand("DELETE FROM VersionInfo", connection).ExecuteNonQuery();
        }
        // The tables exist but VersionInfo is empty, so the runner tries the migrations again and
        // must not fail on the existing tables.
        runner.Install();

        runner.Uninstall();
        // Uninstall must drop every table in the name map.
        Assert.Empty(Tables(connectionString).Intersect(new BaseNameCompatibility().TableNames.Values));
    }

    /// <summary>
    /// Runs each stored task through the host's TaskScheduler by its type, and each run must return
    /// null. The licence refusal must then show on the host's warnings page.
    /// </summary>
    [Fact]
    public async Task TasksRunByTheirTypeAndWarningsShowTheLicenceMessage()
    {
        await using var host = new ShopHost();
        var client = host.CreateClient();
        foreach (var task in await host.Get<IScheduleTaskService>().GetAllTasksAsync())
            Assert.Null(await Nop.Web.TaskScheduler.RunAsync(host.Services, task));

        Assert.Contains(TestDataPlugin.RefusalMessage, await client.GetStringAsync("/Admin/Host/Warnings"));
    }
}
