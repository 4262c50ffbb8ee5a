/*
 * Checks the plugin's log filter: each run saves one IntegrationLogMode into
 * AmazonMarketplaceSettings, writes one entry at each of the four levels through AmazonLogService,
 * then reads back what was stored. All keeps every level, WarningsAndErrors drops Info and
 * Success, and ErrorsOnly keeps Error alone.
 */
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using MelveVo.Plugin.Marketplace.Amazon.Services;
using Nop.Services.Configuration;
using Xunit;

namespace MelveVo.Plugin.Marketplace.Amazon.Tests;

public class LogRuleTests
{
    [Theory]
    [InlineData(IntegrationLogMode.All, "Info,Success,Warning,Error")]
    [InlineData(IntegrationLogMode.WarningsAndErrors, "Warning,Error")]
    [InlineData(IntegrationLogMode.ErrorsOnly, "Error")]
    public async Task LogModeDecidesWhichLevelsAreStored(IntegrationLogMode mode, string stored)
    {
        await using var host = new ShopHost();
        host.CreateClient();
        var settingService = host.Get<ISettingService>();
        var settings = await settingService.LoadSettingAsync<AmazonMarketplaceSettings>();
        settings.LogMode = mode;
        await settingService.SaveSettingAsync(settings);

        var logService = host.Get<AmazonLogService>();
        foreach (var level in new[] { AmazonLogLevel.Info, AmazonLogLevel.Success, AmazonLogLevel.Warning, AmazonLogLevel.Error })
            await logService.LogAsync(null, AmazonLogType.General, level, $"{level} message");

        var logs = await logService.SearchAsync();
        // Ordering by Id restores the write order, so for WarningsAndErrors the joined levels read
        // "Warning,Error".
        Assert.Equal(stored, string.Join(",", logs.OrderBy(l => l.Id).Select(l => l.LogLevel)));
    }
}
