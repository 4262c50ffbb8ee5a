/*
 * Runs scheduled Amazon maintenance in a fixed order through AmazonManager: it imports orders,
 * then deletes personal data, then deletes old log records. The work runs only while the plugin is
 * installed. Each step has its own try block, so a failure in one is logged and the later steps
 * still run.
 */
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Represents a task for importing Amazon orders
/// </summary>
public class ImportOrdersTask : IScheduleTask
{
    #region Fields

    protected readonly ILogger _logger;
    protected readonly IPluginService _pluginService;
    protected readonly AmazonManager _amazonManager;

    #endregion

    #region Ctor

    public ImportOrdersTask(ILogger logger,
        IPluginService pluginService,
        AmazonManager amazonManager)
    {
        _logger = logger;
        _pluginService = pluginService;
        _amazonManager = amazonManager;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Executes a task
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public async Task ExecuteAsync()
    {
        // The descriptor is looked up by system name; a missing descriptor and a plugin that is
        // not installed both end the run, since the null-conditional gives null and null is not
        // true.
        var plugin = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(AmazonDefaults.SystemName);
        if (plugin?.Installed != true)
            return;

        try
        {
            await _amazonManager.ImportOrdersAsync();
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"{AmazonDefaults.SystemName} ImportOrders error: {ex.Message}", ex);
        }

        // Runs even when the import above threw.
        try
        {
            await _amazonManager.DeletePersonalDataAsync();
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"{AmazonDefaults.SystemName} DeletePersonalData error: {ex.Message}", ex);
        }

        // Runs last and regardless of whether the two earlier steps succeeded.
        try
        {
            await _amazonManager.DeleteOldLogRecordsAsync();
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"{AmazonDefaults.SystemName} DeleteOldLogRecords error: {ex.Message}", ex);
        }
    }

    #endregion
}
