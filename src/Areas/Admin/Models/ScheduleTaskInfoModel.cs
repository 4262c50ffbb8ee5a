using System;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

/// <summary>
/// Represents the status of one of the plugin's scheduled tasks
/// </summary>
public record ScheduleTaskInfoModel : BaseNopModel
{
    #region Properties
    public string Name { get; set; }
    public bool Exists { get; set; }
    public bool Enabled { get; set; }
    public int IntervalMinutes { get; set; }
    public DateTime? LastStart { get; set; }
    public DateTime? LastSuccess { get; set; }
    public string RunButtonName { get; set; }
    #endregion
}
