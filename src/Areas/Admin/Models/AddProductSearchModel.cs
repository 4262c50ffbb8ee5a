/*
 * Filter model for the add-product popup: paging comes from BaseSearchModel, and the name and
 * category fields narrow the product grid.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

/// <summary>
/// Represents the search model of the add product popup
/// </summary>
public record AddProductSearchModel : BaseSearchModel
{
    #region Properties

    /// <summary>
    /// Has no display-name resource, unlike the filter fields, so it carries context rather than a
    /// labelled input.
    /// </summary>
    public int AccountId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.AddProduct.SearchProductName")]
    public string SearchProductName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.AddProduct.SearchCategory")]
    public int SearchCategoryId { get; set; }

    /// <summary>
    /// Starts as an empty list so a view can bind to it before any category options are added.
    /// </summary>
    public IList<SelectListItem> AvailableCategories { get; set; } = new List<SelectListItem>();

    #endregion
}
