/*
 * Defines the admin view models for mapping store categories per account. A row model holds a
 * category's mapped product type and browse node id, plus an inherited product type and its
 * source. A search model holds the chosen account, the account options, a category name filter and
 * a mapped-only flag. The list model pages those rows.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

public record CategoryMapModel : BaseNopModel
{
    public int AccountId { get; set; }
    public int CategoryId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.CategoryMap.Category")]
    public string CategoryName { get; set; }

    /// <summary>
    /// Unlike CategoryName, Name has no display resource attribute.
    /// </summary>
    public string Name { get; set; }
    
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.CategoryMap.ProductType")]
    public string ProductType { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.CategoryMap.BrowseNodeId")]
    public string BrowseNodeId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.CategoryMap.InheritedProductType")]
    public string InheritedProductType { get; set; }

    public string InheritedFrom { get; set; }
}

public record CategoryMapSearchModel : BaseSearchModel
{
    public CategoryMapSearchModel()
    {
        // Starting with an empty list keeps AvailableAccounts non-null on a new instance, so
        // options can be added without a null check.
        AvailableAccounts = new List<SelectListItem>();
    }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.CategoryMap.Search.Account")]
    public int AccountId { get; set; }

    public IList<SelectListItem> AvailableAccounts { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.CategoryMap.Search.CategoryName")]
    public string SearchCategoryName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.CategoryMap.Search.MappedOnly")]
    public bool MappedOnly { get; set; }
}

/// <summary>
/// Adds no members; rows and paging data come from BasePagedListModel.
/// </summary>
public record CategoryMapListModel : BasePagedListModel<CategoryMapModel>
{
}
