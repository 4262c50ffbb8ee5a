/*
 * Pushes price and quantity data to Amazon on a schedule through
 * AmazonManager.SyncPriceQuantityAsync, skipping the run entirely when the plugin is not
 * installed.
 */
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Represents a task for synchronizing price and quantity to Amazon
/// </summary>
public class SyncPriceQuantityTask : IScheduleTask
{
    #region Fields

    protected readonly ILogger _logger;
    protected readonly IPluginService _pluginService;
    protected readonly AmazonManager _amazonManager;

    #endregion

    #region Ctor

    public SyncPriceQuantityTask(ILogger logger,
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
        var plugin = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(AmazonDefaults.SystemName);
        // Comparing against true covers both a missing descriptor, where the result is null, and
        // an installed flag of false.
        if (plugin?.Installed != true)
            return;

        try
        {
            await _amazonManager.SyncPriceQuantityAsync();
        }
        catch (Exception ex)
        {
            // Any exception from the sync is logged with its message and kept from leaving the
            // task, so the scheduled run ends normally.
            await _logger.ErrorAsync($"{AmazonDefaults.SystemName} SyncPriceQuantity error: {ex.Message}", ex);
        }
    }

    #endregion
}
