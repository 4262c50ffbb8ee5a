using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

/// <summary>
/// Represents the plugin configuration model
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    #region Ctor
    public ConfigurationModel()
    {
        AvailableLogModes = new List<SelectListItem>();
        ScheduleTasks = new List<ScheduleTaskInfoModel>();
    }

    #endregion

    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Settings.showDebugInfo")]
    public bool showDebugInfo { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Settings.SerialNumber")]
    public string SerialNumber { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Settings.StoreUrl")]
    public string StoreUrl { get; set; }

    public LicenseStatus LicenseStatus { get; set; }
    public string TrialPeriodEnd { get; set; }

    /// <summary>Selected logging mode.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Fields.LogMode")]
    public int LogModeId { get; set; }
    public IList<SelectListItem> AvailableLogModes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Fields.LogRetentionDays")]
    public int LogRetentionDays { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Fields.PiiRetentionDays")]
    public int PiiRetentionDays { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Fields.MaxAttempts")]
    public int MaxAttempts { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Fields.ListingsPerRun")]
    public int ListingsPerRun { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Fields.PriceQuantityPerRun")]
    public int PriceQuantityPerRun { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Fields.AsinMatchAttributes")]
    public string AsinMatchAttributes { get; set; }

    public int AccountCount { get; set; }
    public int ActiveAccountCount { get; set; }

    public IList<ScheduleTaskInfoModel> ScheduleTasks { get; set; }

    public bool HideGeneralBlock { get; set; }

    public bool HideTasksBlock { get; set; }

    public bool HideLicenseBlock { get; set; }

    #endregion
}
