using System;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

/// <summary>
/// Represents the Amazon panel displayed on the nopCommerce order details page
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

    public int ImportStatusId { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Order.ImportStatus")]
    public string? ImportStatus { get; set; }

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

    /// <summary>Whether tracking can be sent to Amazon for this order.</summary>
    public bool CanSendTracking { get; set; }

    public int LogCount { get; set; }

    #endregion
}
