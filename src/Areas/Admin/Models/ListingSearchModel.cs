using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

/// <summary>
/// Search/filter panel for the Listings grid.
/// </summary>
public record ListingSearchModel : BaseSearchModel
{
    public ListingSearchModel()
    {
        AvailableAccounts = new List<SelectListItem>();
        AvailableStatuses = new List<SelectListItem>();
        AvailableCategories = new List<SelectListItem>();
    }

    /// <summary>
    /// Account filter (selected)
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.Search.Account")]
    public int AccountId { get; set; }

    /// <summary>
    /// Account dropdown options
    /// </summary>
    public IList<SelectListItem> AvailableAccounts { get; set; }

    /// <summary>
    /// Status filter (selected)
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.Search.Status")]
    public int StatusId { get; set; }

    /// <summary>
    /// Status dropdown options
    /// </summary>
    public IList<SelectListItem> AvailableStatuses { get; set; }

    /// <summary>
    /// Free-text search
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.Search.SearchText")]
    public string SearchText { get; set; }

    /// <summary>
    /// Product category filter (selected)
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Listing.Search.Category")]
    public int CategoryId { get; set; }

    /// <summary>
    /// Category dropdown options
    /// </summary>
    public IList<SelectListItem> AvailableCategories { get; set; }
}
