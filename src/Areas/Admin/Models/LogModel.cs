/*
 * Grid row for one Amazon log entry. Several numeric ids sit beside a display string: LogTypeId
 * with LogType, LogLevelId with LogLevel, OrderId with CustomOrderNumber, and ProductId with
 * ProductName. Only the string half of each pair carries a display-name resource, so the strings
 * are the labelled columns.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

/// <summary>
/// Represents an Amazon log entry model
/// </summary>
public record LogModel : BaseNopEntityModel
{
    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Log.Account")]
    public string AccountName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Log.Store")]
    public string StoreName { get; set; }

    public int LogTypeId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Log.LogType")]
    public string LogType { get; set; }

    public int LogLevelId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Log.LogLevel")]
    public string LogLevel { get; set; }

    /// <summary>
    /// The label for the order column sits on CustomOrderNumber, not on this id; a row without an
    /// order can leave the id at its default of 0.
    /// </summary>
    public int OrderId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Log.Order")]
    public string CustomOrderNumber { get; set; }

    public int ProductId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Log.Product")]
    public string ProductName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Log.Sku")]
    public string Sku { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Log.Message")]
    public string Message { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Log.Details")]
    public string Details { get; set; }

    /// <summary>
    /// Declared as a plain DateTime with no kind, so whether it holds UTC or local time depends on
    /// the code that fills the row.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Log.CreatedOn")]
    public DateTime CreatedOn { get; set; }

    #endregion
}
