/*
 * Carries one marketplace order row for the admin area: the selling account, the marketplace order
 * id with its seller-central link, the linked store order, marketplace, import and tracking
 * states, and the last recorded error. Labels come from localized resource keys through
 * NopResourceDisplayName, and fields without that attribute get no such label.
 */
using System;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

public partial record AmazonOrderModel : BaseNopEntityModel
{
    #region Properties

    /// <summary>
    /// Numeric account key, kept next to AccountName; neither value is derived from the other here.
    /// </summary>
    public int AccountId { get; set; }

    [NopResourceDisplayName(
        "Admin.MelveVo.Plugin.Marketplace.Amazon.Order.Account")]
    public string AccountName { get; set; }

    [NopResourceDisplayName(
        "Admin.MelveVo.Plugin.Marketplace.Amazon.Order.AmazonOrderId")]
    public string AmazonOrderId { get; set; }

    public string SellerCentralUrl { get; set; }

    [NopResourceDisplayName(
        "Admin.MelveVo.Plugin.Marketplace.Amazon.Order.OrderId")]
    public int OrderId { get; set; }

    public string CustomOrderNumber { get; set; }

    [NopResourceDisplayName(
        "Admin.MelveVo.Plugin.Marketplace.Amazon.Order.Store")]
    public string StoreName { get; set; }

    [NopResourceDisplayName(
        "Admin.MelveVo.Plugin.Marketplace.Amazon.Order.AmazonStatus")]
    public string AmazonStatus { get; set; }

    [NopResourceDisplayName(
        "Admin.MelveVo.Plugin.Marketplace.Amazon.Order.FulfillmentChannel")]
    public string FulfillmentChannel { get; set; }

    [NopResourceDisplayName(
        "Admin.MelveVo.Plugin.Marketplace.Amazon.Order.PurchaseDate")]
    public DateTime? PurchaseDate { get; set; }

    /// <summary>
    /// Import and tracking states each come as an id plus a separate text field. Both are plain
    /// auto-properties, so assigning an id leaves the matching text unchanged.
    /// </summary>
    public int ImportStatusId { get; set; }

    [NopResourceDisplayName(
        "Admin.MelveVo.Plugin.Marketplace.Amazon.Order.ImportStatus")]
    public string ImportStatus { get; set; }

    public int TrackingStatusId { get; set; }

    [NopResourceDisplayName(
        "Admin.MelveVo.Plugin.Marketplace.Amazon.Order.TrackingStatus")]
    public string TrackingStatus { get; set; }

    /// <summary>
    /// Null means no next attempt is set. UpdatedOn below is non-nullable and reads as
    /// DateTime.MinValue when never assigned.
    /// </summary>
    public DateTime? NextTrackingAttemptOn { get; set; }

    [NopResourceDisplayName(
        "Admin.MelveVo.Plugin.Marketplace.Amazon.Order.LastError")]
    public string LastError { get; set; }

    public DateTime UpdatedOn { get; set; }
    #endregion
}
