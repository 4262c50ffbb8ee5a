/*
 * Carries the display state of one imported marketplace order to an admin view as a mutable
 * record. It holds only data and no logic, so every value comes from whatever code builds it.
 */
using System;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

/// <summary>
/// The nopCommerce base model supplies its own Id next to OrderId. Properties tagged with
/// NopResourceDisplayName take their labels from locale resources by key; untagged ones get no such
/// label.
/// </summary>
public record OrderPanelModel : BaseNopEntityModel
{
    #region Properties

    public int OrderId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Order.Account")]
    public string? AccountName { get; set; }

    public string? MarketplaceName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Order.AmazonOrderId")]
    public string? AmazonOrderId { get; set; }

    public string? SellerCentralUrl { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Order.AmazonStatus")]
    public string? AmazonStatus { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Order.FulfillmentChannel")]
    public string? FulfillmentChannel { get; set; }

    /// <summary>
    /// The numeric id and the text below are separate fields, and nothing here derives one from the
    /// other, so the builder must set both.
    /// </summary>
    public int ImportStatusId { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Order.ImportStatus")]
    public string? ImportStatus { get; set; }

    /// <summary>
    /// As with import status, the id and text are set independently.
    /// </summary>
    public int TrackingStatusId { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Order.TrackingStatus")]
    public string? TrackingStatus { get; set; }

    public DateTime? NextTrackingAttemptOn { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Order.LastError")]
    public string? LastError { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Order.PurchaseDate")]
    public DateTime? PurchaseDate { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Order.PiiDeletedOn")]
    public DateTime? PiiDeletedOn { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Order.Items")]
    public string? Items { get; set; }

    /// <summary>
    /// Defaults to false unless the builder sets it.
    /// </summary>
    public bool CanSendTracking { get; set; }

    public int LogCount { get; set; }

    #endregion
}
