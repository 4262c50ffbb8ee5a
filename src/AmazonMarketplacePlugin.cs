/*
 * Registers the Amazon marketplace plugin with the host: it exposes a configuration route, places
 * three admin view components into the product, category and order detail zones, and manages four
 * recurring schedule tasks. InstallAsync saves default settings, activates the widget, and adds
 * missing tasks and locale resources before the base install. UninstallAsync removes the plugin's
 * generic attributes, widget activation, settings, tasks and resources. UpdateAsync raises the
 * stored settings version, re-adds missing tasks and refreshes locale resources.
 */
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Mvc.Routing;

namespace MelveVo.Plugin.Marketplace.Amazon
{

    public class AmazonMarketplacePlugin : BasePlugin, IMiscPlugin, IWidgetPlugin
    {
        #region Fields

        protected readonly INopUrlHelper _nopUrlHelper;
        /// <summary>
        /// Used only at uninstall to delete the plugin's generic attributes.
        /// </summary>
        protected readonly IRepository<GenericAttribute> _genericAttributeRepository;
        protected readonly IScheduleTaskService _scheduleTaskService;
        protected readonly ISettingService _settingService;
        protected readonly WidgetSettings _widgetSettings;

        #endregion

        #region Ctor

        public AmazonMarketplacePlugin(
            INopUrlHelper nopUrlHelper,
            IRepository<GenericAttribute> genericAttributeRepository,
            IScheduleTaskService scheduleTaskService,
            ISettingService settingService,
            WidgetSettings widgetSettings)
        {
            _nopUrlHelper = nopUrlHelper;
            _genericAttributeRepository = genericAttributeRepository;
            _scheduleTaskService = scheduleTaskService;
            _settingService = settingService;
            _widgetSettings = widgetSettings;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Single source of the four task definitions shared by install, update and uninstall, so
        /// all three handle the same set.
        /// </summary>
        protected static IEnumerable<(string Name, string Type, int Seconds)> GetScheduleTasks()
        {
            yield return AmazonDefaults.ImportOrdersTask;
            yield return AmazonDefaults.SendTrackingTask;
            yield return AmazonDefaults.UploadListingsTask;
            yield return AmazonDefaults.SyncPriceQuantityTask;
        }

        protected async Task InstallScheduleTasksAsync()
        {
            foreach (var (name, type, seconds) in GetScheduleTasks())
            {
                // Tasks are looked up by type, so repeated install or update calls never add a
                // duplicate, and an existing task keeps its own interval and enabled state.
                if (await _scheduleTaskService.GetTaskByTypeAsync(type) == null)
                {
                    await _scheduleTaskService.InsertTaskAsync(new ScheduleTask
                    {
                        Enabled = true,
                        LastEnabledUtc = DateTime.UtcNow,
                        Seconds = seconds,
                        Name = name,
                        Type = type,
                        StopOnError = false
                    });
                }
            }
        }

        #endregion

        public override string GetConfigurationPageUrl()
        {
            return _nopUrlHelper.RouteUrl(AmazonDefaults.ConfigurationRouteName);
        }

        public Task<IList<string>> GetWidgetZonesAsync()
        {
            return Task.FromResult<IList<string>>(new List<string>
            {
                AdminWidgetZones.ProductDetailsBlock,
                AdminWidgetZones.CategoryDetailsBlock,
                AdminWidgetZones.OrderDetailsBlock
            });
        }

        /// <summary>
        /// Maps each zone from GetWidgetZonesAsync to its panel component; any other zone gets
        /// null.
        /// </summary>
        public Type GetWidgetViewComponent(string widgetZone)
        {
            if (widgetZone == AdminWidgetZones.ProductDetailsBlock)
                return typeof(Areas.Admin.Components.AmazonProductPanelViewComponent);
            if (widgetZone == AdminWidgetZones.CategoryDetailsBlock)
                return typeof(Areas.Admin.Components.AmazonCategoryPanelViewComponent);
            if (widgetZone == AdminWidgetZones.OrderDetailsBlock)
                return typeof(Areas.Admin.Components.AmazonOrderPanelViewComponent);
            return null;
        }

        public override async Task InstallAsync()
        {
            // Version 103 matches the threshold in UpdateAsync, so a fresh install is not upgraded
            // again; AsinMatchAttributes is left null.
            await _settingService.SaveSettingAsync(new AmazonMarketplaceSettings { LogMode = Domain.IntegrationLogMode.All, LogRetentionDays = 30, PiiRetentionDays = 30, MaxAttempts = 5, ListingsPerRun = 200, PriceQuantityPerRun = 500, showDebugInfo = false, SerialNumber = string.Empty, Version = 103 });

            // The Contains check keeps the system name from being listed twice on reinstall.
            if (!_widgetSettings.ActiveWidgetSystemNames.Contains(AmazonDefaults.SystemName))
            {
                _widgetSettings.ActiveWidgetSystemNames.Add(AmazonDefaults.SystemName);
                await _settingService.SaveSettingAsync(_widgetSettings);
            }

            await InstallScheduleTasksAsync();

            await InstallLocaleResources.InstallAsync();

            await base.InstallAsync();
        }

        public override async Task UninstallAsync()
        {
            // Removes every attribute whose key starts with the plugin prefix, plus the two named
            // keys, whatever entity they belong to.
            await _genericAttributeRepository.DeleteAsync(ga => ga.Key.StartsWith(AmazonDefaults.GenericAttributePrefix) || ga.Key == AmazonDefaults.AsinChoiceAttribute || ga.Key == AmazonDefaults.ShipmentTrackingSentAttribute);

            _widgetSettings.ActiveWidgetSystemNames.Remove(AmazonDefaults.SystemName);
            await _settingService.SaveSettingAsync(_widgetSettings);

            await _settingService.DeleteSettingAsync<AmazonMarketplaceSettings>();

            // Tasks are matched by type, and ones already gone are skipped.
            foreach (var (_, type, _) in GetScheduleTasks())
            {
                var task = await _scheduleTaskService.GetTaskByTypeAsync(type);
                if (task != null)
                    await _scheduleTaskService.DeleteTaskAsync(task);
            }

            await InstallLocaleResources.UnInstallAsync();

            await base.UninstallAsync();
        }

        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            var settings = await _settingService.LoadSettingAsync<AmazonMarketplaceSettings>();
            // Stored versions below 103 are raised to 103; equal or higher ones are left as they
            // are.
            if (settings.Version < 103)
            {
                settings.Version = 103;
                // Saves only the Version property, then clears the settings cache so later loads
                // read the new value.
                await _settingService.SaveSettingAsync(settings, x => x.Version);
                await _settingService.ClearCacheAsync();
            }

            // Adds any of the four tasks not yet stored, leaving existing ones untouched.
            await InstallScheduleTasksAsync();

            await InstallLocaleResources.UpdateAsync();

            await base.UpdateAsync(currentVersion, targetVersion);
        }

        /// <summary>
        /// Keeps this plugin out of the admin widget list; its activation is handled in
        /// InstallAsync instead.
        /// </summary>
        public bool HideInWidgetList => true;
    }
}
