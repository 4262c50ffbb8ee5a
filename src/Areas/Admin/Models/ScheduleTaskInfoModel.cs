/*
 * One row of status for a background task: existence, enabled state, interval and last start and
 * success times.
 */
using System;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

public record ScheduleTaskInfoModel : BaseNopModel
{
    #region Properties
    public string Name { get; set; }
    public bool Exists { get; set; }
    public bool Enabled { get; set; }
    public int IntervalMinutes { get; set; }
    /// <summary>
    /// Null here means no time is recorded, unlike DateTime's default value.
    /// </summary>
    public DateTime? LastStart { get; set; }
    public DateTime? LastSuccess { get; set; }
    public string RunButtonName { get; set; }
    #endregion
}
