/*
 * Serves the plugin's admin configuration page. The GET Configure action builds a
 * ConfigurationModel from loaded settings, account counts, schedule task state and the current
 * customer's block-visibility attributes, then renders a fixed view path. The POST actions all
 * share the Configure action name and are told apart by which submit button's form value is
 * present. Each one either saves settings or starts one manager run, then re-renders through GET
 * Configure so the page shows current state plus notifications. Settings are saved with store id
 * 0, and both settings caches are cleared afterwards; the log file and trial actions redirect back
 * to Configure instead.
 */
using FluentValidation;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using MelveVo.Plugin.Marketplace.Amazon.Logger;
using MelveVo.Plugin.Marketplace.Amazon.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data;
using Nop.Services;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Controllers;

/// <summary>
/// Primary constructor parameters are copied into protected readonly fields, so derived controllers
/// can reach every dependency.
/// </summary>
public class AmazonMarketplaceController(
    ZENDATRALogger zendatraLogger,
    IDateTimeHelper dateTimeHelper,
    IGenericAttributeService genericAttributeService,
    ILocalizationService localizationService,
    INotificationService notificationService,
    IScheduleTaskService scheduleTaskService,
    ISettingService settingService,
    IStaticCacheManager staticCacheManager,
    IWorkContext workContext,
    AmazonAccountService accountService,
    AmazonManager amazonManager,
    TestDataPlugin vsn) : BaseAdminController
{
    protected readonly ZENDATRALogger _zendatraLogger = zendatraLogger;
    protected readonly IDateTimeHelper _dateTimeHelper = dateTimeHelper;
    protected readonly IGenericAttributeService _genericAttributeService = genericAttributeService;
    protected readonly ILocalizationService _localizationService = localizationService;
    protected readonly INotificationService _notificationService = notificationService;
    protected readonly IScheduleTaskService _scheduleTaskService = scheduleTaskService;
    protected readonly ISettingService _settingService = settingService;
    protected readonly IStaticCacheManager _staticCacheManager = staticCacheManager;
    protected readonly IWorkContext _workContext = workContext;

    protected readonly AmazonAccountService _accountService = accountService;
    protected readonly AmazonManager _amazonManager = amazonManager;
    protected readonly TestDataPlugin _vsn = vsn;

    #region Utilities
    /// <summary>
    /// An error notification is added only when the returned message is non-empty; a null or empty
    /// result means there is nothing to show.
    /// </summary>
    protected async Task NotifyAboutLicenceAsync()
    {
        var res = await _vsn.GetMessageAboutLicenceAsync();
        if (!string.IsNullOrEmpty(res))
            _notificationService.ErrorNotification(res);
    }

    /// <summary>
    /// Settings are reloaded on each call, so the showDebugInfo flag saved a moment earlier in the
    /// same request is already honoured here.
    /// </summary>
    protected async Task LogMessageAsync(string message)
    {
        var settings = await _amazonManager.LoadSettingsAsync();
        if (settings.showDebugInfo)
            await _zendatraLogger.LogMessageAsync(message);
    }

    /// <summary>
    /// Clears both the setting service cache and the cached all-settings dictionary, so later reads
    /// in this request return the values just saved.
    /// </summary>
    protected async Task ClearSettingsCacheAsync()
    {
        await _settingService.ClearCacheAsync();
        await _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);
    }

    /// <summary>
    /// Adds one row per plugin task, in the fixed order of the array below. The AmazonDefaults
    /// tuple supplies a fallback name and interval for tasks that are not registered.
    /// </summary>
    protected async Task PrepareScheduleTasksAsync(ConfigurationModel model)
    {
        ((string Name, string Type, int Seconds) Info, string RunButtonName)[] taskDefinitions =
        [
            (AmazonDefaults.ImportOrdersTask, "Import orders"),
            (AmazonDefaults.SendTrackingTask, "Send tracking"),
            (AmazonDefaults.UploadListingsTask, "Sync listings"),
            (AmazonDefaults.SyncPriceQuantityTask, "Sync price and quantity")
        ];

        foreach (var (taskInfo, runButtonName) in taskDefinitions)
        {
            // A null result (task not registered) gives a row with Exists and Enabled false and
            // the default name. The interval is seconds divided by 60 with integer division: 3600
            // gives 60 and 90 gives 1. Times are converted to user time only when they are
            // present.
            var task = await _scheduleTaskService.GetTaskByTypeAsync(taskInfo.Type);

            model.ScheduleTasks.Add(new ScheduleTaskInfoModel
            {
                Name = task?.Name ?? taskInfo.Name,
                Exists = task is not null,
                Enabled = task?.Enabled ?? false,
                IntervalMinutes = (task?.Seconds ?? taskInfo.Seconds) / 60,
                LastStart = task?.LastStartUtc is null ? null : await _dateTimeHelper.ConvertToUserTimeAsync(task.LastStartUtc.Value, DateTimeKind.Utc),
                LastSuccess = task?.LastSuccessUtc is null ? null : await _dateTimeHelper.ConvertToUserTimeAsync(task.LastSuccessUtc.Value, DateTimeKind.Utc),
                RunButtonName = runButtonName
            });
        }
    }

    /// <summary>
    /// The serial number is trimmed, and null is stored as empty. Both values are saved and the
    /// caches are cleared before RefreshRegisterAsync runs, so the refresh sees the new serial.
    /// </summary>
    protected async Task SaveLicenseSettingsAsync(ConfigurationModel model)
    {
        var settings = await _amazonManager.LoadSettingsAsync();

        settings.showDebugInfo = model.showDebugInfo;
        settings.SerialNumber = model.SerialNumber?.Trim() ?? string.Empty;

        await _settingService.SaveSettingAsync(settings, x => x.showDebugInfo, 0);
        await _settingService.SaveSettingAsync(settings, x => x.SerialNumber, 0);
        await ClearSettingsCacheAsync();
        await _vsn.RefreshRegisterAsync();
    }

    /// <summary>
    /// A busy result shows only the busy warning and returns, so its errors and counts are not
    /// reported. Otherwise each error becomes its own notification, and the resource string is
    /// formatted with processed, succeeded, failed and skipped as {0} to {3}. For example, 10/8/2/0
    /// gives a warning and 10/10/0/0 gives a success.
    /// </summary>
    protected async Task NotifyRunResultAsync(AmazonRunResult result, string resourceName)
    {
        if (result.IsBusy)
        {
            _notificationService.WarningNotification(
                await _localizationService.GetResourceAsync("ZENDATRA.Amazon.Configuration.RunBusy"));

            return;
        }

        foreach (var error in result.Errors)
            _notificationService.ErrorNotification(error);

        var message = string.Format(
            await _localizationService.GetResourceAsync(resourceName),
            result.Processed,
            result.Succeeded,
            result.Failed,
            result.Skipped);

        if (result.Failed > 0)
            _notificationService.WarningNotification(message);
        else
            _notificationService.SuccessNotification(message);
    }
    #endregion

    #region Methods
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Configure()
    {
        await InstallLocaleResources.UpdateAsync();
        var settings = await _amazonManager.LoadSettingsAsync();
        var customer = await _workContext.GetCurrentCustomerAsync();
        // AccountCount counts every returned account. ActiveAccountCount counts only accounts that
        // are Active and pass HasCredentials, so for 3 accounts where one is inactive and one
        // lacks credentials, the counts are 3 and 1.
        var accounts = await _accountService.GetAllAccountsAsync(false);

        var model = new ConfigurationModel
        {
            LogModeId = (int)settings.LogMode,
            LogRetentionDays = settings.LogRetentionDays,
            PiiRetentionDays = settings.PiiRetentionDays,
            MaxAttempts = settings.MaxAttempts,
            ListingsPerRun = settings.ListingsPerRun,
            PriceQuantityPerRun = settings.PriceQuantityPerRun,
            AsinMatchAttributes = settings.AsinMatchAttributes,
            showDebugInfo = settings.showDebugInfo,
            SerialNumber = settings.SerialNumber,
            AccountCount = accounts.Count,
            ActiveAccountCount = accounts.Count(account => account.Active && AmazonAccountService.HasCredentials(account)),
            LicenseStatus = await _vsn.GetLicenseStatusAsync(),
            StoreUrl = await _vsn.GetStoreUrlAsync(),
            TrialPeriodEnd = _vsn.GetTrialPeriodEnd()
        };

        // Only text and value are copied from each log mode item into a new SelectListItem.
        model.AvailableLogModes = (await IntegrationLogMode.All.ToSelectListAsync(false))
            .Select(item => new SelectListItem(item.Text, item.Value))
            .ToList();
        await PrepareScheduleTasksAsync(model);

        // The hide flags are stored per customer; an attribute that was never set reads as false,
        // so that block is shown.
        model.HideGeneralBlock = await _genericAttributeService.GetAttributeAsync<bool>(customer, AmazonDefaults.HideGeneralBlock);
        model.HideTasksBlock = await _genericAttributeService.GetAttributeAsync<bool>(customer, AmazonDefaults.HideTasksBlock);
        model.HideLicenseBlock = await _genericAttributeService.GetAttributeAsync<bool>(customer, AmazonDefaults.HideLicenseBlock);

        // The licence notification is added last, just before the view is rendered.
        await NotifyAboutLicenceAsync();

        return View("~/Plugins/MelveVo.Plugin.Marketplace.Amazon/Areas/Admin/Views/AmazonMarketplace/Configure.cshtml", model);
    }

    [HttpPost]
    [ActionName(nameof(Configure))]
    [FormValueRequired("save")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        // The debug flag and serial number are saved before validation, so they persist even when
        // other fields are invalid. In that case the page is rebuilt from stored settings rather
        // than from the posted model.
        await SaveLicenseSettingsAsync(model);

        if (!ModelState.IsValid)
            return await Configure();

        var settings = await _amazonManager.LoadSettingsAsync();
        settings.LogMode = (IntegrationLogMode)model.LogModeId;
        settings.LogRetentionDays = model.LogRetentionDays;
        settings.PiiRetentionDays = model.PiiRetentionDays;
        settings.MaxAttempts = model.MaxAttempts;
        settings.ListingsPerRun = model.ListingsPerRun;
        settings.PriceQuantityPerRun = model.PriceQuantityPerRun;
        // The ASIN match attributes are normalized by the manager before storage, so the stored
        // value can differ from what was typed.
        settings.AsinMatchAttributes = AmazonManager.NormalizeAsinMatchAttributes(model.AsinMatchAttributes);

        // Each property is saved on its own, and the caches are cleared once after all of them so
        // the re-rendered page reads the new values.
        await _settingService.SaveSettingAsync(settings, x => x.LogMode, 0);
        await _settingService.SaveSettingAsync(settings, x => x.LogRetentionDays, 0);
        await _settingService.SaveSettingAsync(settings, x => x.PiiRetentionDays, 0);
        await _settingService.SaveSettingAsync(settings, x => x.MaxAttempts, 0);
        await _settingService.SaveSettingAsync(settings, x => x.ListingsPerRun, 0);
        await _settingService.SaveSettingAsync(settings, x => x.PriceQuantityPerRun, 0);
        await _settingService.SaveSettingAsync(settings, x => x.AsinMatchAttributes, 0);
        await ClearSettingsCacheAsync();

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        return await Configure();
    }

    [HttpPost]
    [ActionName(nameof(Configure))]
    [FormValueRequired("run-import")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> RunImport()
    {
        // The run is awaited inside the request, so the page comes back only after the whole
        // operation finishes and its counts are known.
        var result = await _amazonManager.ImportOrdersAsync(null, true);
        await NotifyRunResultAsync(result, "ZENDATRA.Amazon.Configuration.RunImportResult");

        return await Configure();
    }

    [HttpPost]
    [ActionName(nameof(Configure))]
    [FormValueRequired("run-tracking")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> RunTracking()
    {
        // Same pattern as the import run; only the manager call and the result resource key
        // differ.
        var result = await _amazonManager.SendTrackingAsync(null, true);
        await NotifyRunResultAsync(result, "ZENDATRA.Amazon.Configuration.RunTrackingResult");

        return await Configure();
    }

    [HttpPost]
    [ActionName(nameof(Configure))]
    [FormValueRequired("run-listings")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> RunListings()
    {
        // Listing upload follows the same run-and-report pattern, using its own result resource
        // key.
        var result = await _amazonManager.UploadListingsAsync(null, true);
        await NotifyRunResultAsync(result, "ZENDATRA.Amazon.Configuration.RunListingsResult");

        return await Configure();
    }

    [HttpPost]
    [ActionName(nameof(Configure))]
    [FormValueRequired("run-pricequantity")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> RunPriceQuantity()
    {
        // Price and quantity sync follows the same run-and-report pattern, using its own result
        // resource key.
        var result = await _amazonManager.SyncPriceQuantityAsync(null, true);
        await NotifyRunResultAsync(result, "ZENDATRA.Amazon.Configuration.RunPriceQuantityResult");

        return await Configure();
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> ClearLogFile()
    {
        // The logger returns an error text; null or empty means the clear succeeded, and any other
        // text is placed into the error resource string.
        var error = await _zendatraLogger.ClearLogFileAsync();

        if (string.IsNullOrEmpty(error))
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("ZENDATRAAmazon.LogFileCleared"));
        else
            _notificationService.ErrorNotification(string.Format(await _localizationService.GetResourceAsync("ZENDATRAAmazon.LogFileClearError"), error));

        return RedirectToAction(nameof(Configure), "AmazonMarketplace", new { area = AreaNames.ADMIN });
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> GetLogFile()
    {
        // There are three outcomes. With bytes, the file downloads as text/plain under the
        // logger's file name. With no bytes and no error, a not-found warning is shown. With no
        // bytes and an error, that error is formatted into the read-error message. Both failure
        // cases redirect to Configure.
        var (bytes, error) = await _zendatraLogger.ReadAllBytesAsync();

        if (bytes is not null)
            return File(bytes, "text/plain", _zendatraLogger.GetFileName());

        if (string.IsNullOrEmpty(error))
            _notificationService.WarningNotification(await _localizationService.GetResourceAsync("ZENDATRAAmazon.LogFileNotFound"));
        else
            _notificationService.ErrorNotification(string.Format(await _localizationService.GetResourceAsync("ZENDATRAAmazon.LogFileReadError"), error));

        return RedirectToAction(nameof(Configure), "AmazonMarketplace", new { area = AreaNames.ADMIN });
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> ExtendTrial()
    {
        // On failure, the debug text is logged only when showDebugInfo is on, and errors are
        // listed only when HasErrors is true; otherwise the redirect happens with no message. The
        // success text is a fixed English string, not a localized resource.
        if (!await _vsn.RenewTrialPeriodAsync())
        {
            await LogMessageAsync(_vsn.GetDebug());
            if (_vsn.HasErrors())
            {
                foreach (var e in _vsn.GetErrors())
                    _notificationService.ErrorNotification(e);
            }
        }
        else
        {
            _notificationService.SuccessNotification("Trial period is extended!");
        }

        // Only the action name is given, so the redirect stays in the current controller and area.
        return RedirectToAction(nameof(Configure));
    }
    #endregion
}
