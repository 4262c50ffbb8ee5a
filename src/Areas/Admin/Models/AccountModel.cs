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
    public IList<SelectListItem> AvailableStores { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.DisplayOrder")]
    public int DisplayOrder { get; set; }

    // Credentials
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.MarketplaceId")]
    public string MarketplaceId { get; set; }
    public IList<SelectListItem> AvailableMarketplaces { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.SellerId")]
    public string SellerId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.ClientId")]
    public string ClientId { get; set; }

    /// <summary>Client secret of the Selling Partner API application.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.ClientSecret")]
    [DataType(DataType.Password)]
    [NoTrim]
    public string ClientSecret { get; set; }

    /// <summary>Refresh token that authorizes access to the seller account.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.RefreshToken")]
    [DataType(DataType.Password)]
    [NoTrim]
    public string RefreshToken { get; set; }

    /// <summary>Whether a client secret is already saved for the account.</summary>
    public bool HasClientSecret { get; set; }
    /// <summary>Whether a refresh token is already saved for the account.</summary>
    public bool HasRefreshToken { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.UseSandbox")]
    public bool UseSandbox { get; set; }

    // Listing settings
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.ListingMode")]
    public int ListingModeId { get; set; }
    public IList<SelectListItem> AvailableListingModes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.ProductKey")]
    public int ProductKeyId { get; set; }
    public IList<SelectListItem> AvailableProductKeys { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.SkuPrefix")]
    public string SkuPrefix { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.LinkByGtin")]
    public bool LinkByGtin { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.DefaultProductType")]
    public string DefaultProductType { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.ConditionType")]
    public string ConditionType { get; set; }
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

    /// <summary>Percentage added to the store price for Amazon.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.PriceMarkupPercent")]
    public decimal PriceMarkupPercent { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.UploadQuantities")]
    public bool UploadQuantities { get; set; }

    /// <summary>Stock held back from the quantity sent to Amazon.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.QuantityReserve")]
    public int QuantityReserve { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.MaxQuantity")]
    public int MaxQuantity { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.DefaultQuantity")]
    public int DefaultQuantity { get; set; }

    // Order settings
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.ImportOrders")]
    public bool ImportOrders { get; set; }

    /// <summary>Date from which orders are imported when none have been synchronized yet.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.ImportOrdersFrom")]
    [UIHint("DateTimeNullable")]
    public DateTime? ImportOrdersFrom { get; set; }

    /// <summary>Time of the last order synchronization.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.LastOrdersSync")]
    public DateTime? LastOrdersSync { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.ImportFbaOrders")]
    public bool ImportFbaOrders { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.UseRestrictedDataToken")]
    public bool UseRestrictedDataToken { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.UseOneCustomerForAllOrders")]
    public bool UseOneCustomerForAllOrders { get; set; }

    /// <summary>Email of the customer that imported orders are placed under when no buyer email is used.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.VirtualCustomerEmail")]
    public string VirtualCustomerEmail { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.UnknownProductBehaviour")]
    public int UnknownProductBehaviourId { get; set; }
    public IList<SelectListItem> AvailableUnknownProductBehaviours { get; set; }

    // Tracking
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.UploadTracking")]
    public bool UploadTracking { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.DefaultCarrierCode")]
    public string DefaultCarrierCode { get; set; }

    /// <summary>Shipping method to Amazon carrier code mapping, one name=code pair per line.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Account.Fields.CarrierMapping")]
    public string CarrierMapping { get; set; }

    // Read-only
    public string StoreName { get; set; }
    public string MarketplaceName { get; set; }
    public string ListingMode { get; set; }
    public string ListingCounts { get; set; }
    public DateTime? CreatedOn { get; set; }

    #endregion
}
