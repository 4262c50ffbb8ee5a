/*
 * Carries one SKU row for the admin listings grid as a flat record of settable properties covering
 * identity, SKU and ASIN details, product type flags and submission status. Properties with a
 * display-name attribute take their labels from localization resource keys, and the rest have
 * none.
 */
using System;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

/// <summary>
/// Single SKU row for the Listings admin grid.
/// </summary>
public record ListingModel : BaseNopEntityModel
{
    #region Identification

    public int AccountId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.Product")]
    public int ProductId { get; set; }

    public string ProductName { get; set; }

    public int CombinationId { get; set; }

    public bool IsParent { get; set; }

    #endregion

    #region SKU details

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.Type")]
    public string Type { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.Sku")]
    public string Sku { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.Asin")]
    public string Asin { get; set; }

    public string AsinUrl { get; set; }

    public bool LinkedByGtin { get; set; }

    public string AsinChoice { get; set; }

    #endregion

    #region Product type

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.ProductType")]
    public string ProductType { get; set; }

    public bool ProductTypeOverride { get; set; }

    public bool ProductTypeExpected { get; set; }

    #endregion

    #region Status

    /// <summary>
    /// The numeric status and the text Status are separate properties, and nothing here keeps them
    /// in step.
    /// </summary>
    public int StatusId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.Status")]
    public string Status { get; set; }

    /// <summary>
    /// LastPrice is held as text, so any number formatting happens before the row is filled.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.LastPrice")]
    public string LastPrice { get; set; }

    /// <summary>
    /// Being nullable, an absent quantity stays distinct from a quantity of zero.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.LastQuantity")]
    public int? LastQuantity { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.LastError")]
    public string LastError { get; set; }

    public string LastIssues { get; set; }

    public int Attempts { get; set; }

    public DateTime? NextAttemptOn { get; set; }

    public DateTime? SubmittedOn { get; set; }

    public DateTime? LastStatusCheck { get; set; }

    /// <summary>
    /// Unlike the nullable timestamps above, UpdatedOn is not nullable, so an unset value reads as
    /// DateTime.MinValue rather than null.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.UpdatedOn")]
    public DateTime UpdatedOn { get; set; }

    #endregion
}
