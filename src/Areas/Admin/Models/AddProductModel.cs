/*
 * Row model for the add-product popup grid, with one product per row and a display-name resource
 * key on each shown column.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

/// <summary>
/// Represents a product row of the add product popup
/// </summary>
public record AddProductModel : BaseNopEntityModel
{
    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.AddProduct.Name")]
    public string Name { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.AddProduct.Sku")]
    public string Sku { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.AddProduct.Gtin")]
    public string Gtin { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.AddProduct.Published")]
    public bool Published { get; set; }

    /// <summary>
    /// Kept apart from Published, so a row can show an unpublished product as already listed, or a
    /// published one as not listed.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.AddProduct.IsListed")]
    public bool IsListed { get; set; }

    #endregion
}
