/*
 * Holds the settings and option lists that an admin form shows and posts back for one marketplace
 * seller account, grouped into store, credentials, listing, price and quantity, orders, tracking
 * and read-only details. Each numeric or string setting that has a fixed set of choices is paired
 * with a list of select items that the view can offer. The constructor gives every list an empty
 * instance before anything fills it. Since this is a record, value equality compares the lists by
 * reference, so two models with equal list contents still differ if their list instances differ.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

/// <summary>
/// Represents an Amazon marketplace account model
/// </summary>
public record AccountModel : BaseNopEntityModel
{
    #region Ctor

    /// <summary>
    /// Starts all six option lists as empty lists, so a view that loops over one sees no entries
    /// rather than a null reference. The setters stay public, so a caller may replace a list, and a
    /// replacement list can be null.
    /// </summary>
    public AccountModel()
    {
        AvailableStores = new List<SelectListItem>();
        AvailableMarketplaces = new List<SelectListItem>();
        AvailableListingModes = new List<SelectListItem>();
        AvailableProductKeys = new List<SelectListItem>();
        AvailableConditionTypes = new List<SelectListItem>();
        AvailableUnknownProductBehaviours = new List<SelectListItem>();
    }

    #endregion

    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.Name")]
    public string Name { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.Active")]
    public bool Active { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.StoreId")]
    public int StoreId { get; set; }
    /// <summary>
    /// Options for StoreId; the chosen item's value must parse as an int to bind.
    /// </summary>
    public IList<SelectListItem> AvailableStores { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.DisplayOrder")]
    public int DisplayOrder { get; set; }

    // Credentials
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.MarketplaceId")]
    public string MarketplaceId { get; set; }
    /// <summary>
    /// Options for MarketplaceId, which is a string, so the chosen value is bound as posted.
    /// </summary>
    public IList<SelectListItem> AvailableMarketplaces { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.SellerId")]
    public string SellerId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.ClientId")]
    public string ClientId { get; set; }

    /// <summary>
    /// DataType.Password makes the editor render a masked input. NoTrim stops the binder from
    /// trimming leading or trailing whitespace, so the secret is kept exactly as typed.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.ClientSecret")]
    [DataType(DataType.Password)]
    [NoTrim]
    public string ClientSecret { get; set; }

    /// <summary>
    /// Masked and untrimmed for the same reasons as ClientSecret.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.RefreshToken")]
    [DataType(DataType.Password)]
    [NoTrim]
    public string RefreshToken { get; set; }

    /// <summary>
    /// Plain flags beside the two secrets. Nothing in this model sets them from the secret strings
    /// or keeps them in step with those strings.
    /// </summary>
    public bool HasClientSecret { get; set; }
    public bool HasRefreshToken { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.UseSandbox")]
    public bool UseSandbox { get; set; }

    // Listing settings
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.ListingMode")]
    public int ListingModeId { get; set; }
    /// <summary>
    /// Options for ListingModeId; item values must be integers for the selection to bind.
    /// </summary>
    public IList<SelectListItem> AvailableListingModes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.ProductKey")]
    public int ProductKeyId { get; set; }
    /// <summary>
    /// Options for ProductKeyId, with the same integer rule.
    /// </summary>
    public IList<SelectListItem> AvailableProductKeys { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.SkuPrefix")]
    public string SkuPrefix { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.LinkByGtin")]
    public bool LinkByGtin { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.DefaultProductType")]
    public string DefaultProductType { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.ConditionType")]
    public string ConditionType { get; set; }
    /// <summary>
    /// ConditionType is a string, so the selected option's value is stored unchanged.
    /// </summary>
    public IList<SelectListItem> AvailableConditionTypes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.IncludeImages")]
    public bool IncludeImages { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.IncludeDescription")]
    public bool IncludeDescription { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.HandlingDays")]
    public int HandlingDays { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.ListProductsWithoutGtin")]
    public bool ListProductsWithoutGtin { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.UpdateListedProducts")]
    public bool UpdateListedProducts { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.ListUnpublishedProducts")]
    public bool ListUnpublishedProducts { get; set; }

    // Price and quantity
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.UploadPrices")]
    public bool UploadPrices { get; set; }

    /// <summary>
    /// The model sets no range here, so any decimal binds, including zero or a negative value.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.PriceMarkupPercent")]
    public decimal PriceMarkupPercent { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.UploadQuantities")]
    public bool UploadQuantities { get; set; }

    /// <summary>
    /// The quantity fields carry no validation attributes, so negative numbers and zero bind as
    /// given.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.QuantityReserve")]
    public int QuantityReserve { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.MaxQuantity")]
    public int MaxQuantity { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.DefaultQuantity")]
    public int DefaultQuantity { get; set; }

    // Order settings
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.ImportOrders")]
    public bool ImportOrders { get; set; }

    /// <summary>
    /// UIHint selects the DateTimeNullable editor template. An empty field binds to null.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.ImportOrdersFrom")]
    [UIHint("DateTimeNullable")]
    public DateTime? ImportOrdersFrom { get; set; }

    /// <summary>
    /// This field is nullable and has no editor hint.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.LastOrdersSync")]
    public DateTime? LastOrdersSync { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.ImportFbaOrders")]
    public bool ImportFbaOrders { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.UseRestrictedDataToken")]
    public bool UseRestrictedDataToken { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.UseOneCustomerForAllOrders")]
    public bool UseOneCustomerForAllOrders { get; set; }

    /// <summary>
    /// A plain string with no email-format attribute, so any text binds.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.VirtualCustomerEmail")]
    public string VirtualCustomerEmail { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.UnknownProductBehaviour")]
    public int UnknownProductBehaviourId { get; set; }
    /// <summary>
    /// Options for UnknownProductBehaviourId; item values must be integers.
    /// </summary>
    public IList<SelectListItem> AvailableUnknownProductBehaviours { get; set; }

    // Tracking
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.UploadTracking")]
    public bool UploadTracking { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.DefaultCarrierCode")]
    public string DefaultCarrierCode { get; set; }

    /// <summary>
    /// The mapping is held as one free-form string, and this model gives it no structure.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.CarrierMapping")]
    public string CarrierMapping { get; set; }

    // Read-only
    public string StoreName { get; set; }
    /// <summary>
    /// These display fields have no display-name attributes. ListingMode is a text value held
    /// alongside the numeric ListingModeId and is separate from it.
    /// </summary>
    public string MarketplaceName { get; set; }
    public string ListingMode { get; set; }
    public string ListingCounts { get; set; }
    /// <summary>
    /// Nullable, so an account without a recorded creation time has no value here.
    /// </summary>
    public DateTime? CreatedOn { get; set; }

    #endregion
}
