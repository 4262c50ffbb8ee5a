// Stand-in for nopCommerce Nop.Web.Areas.Admin.Factories IBaseAdminModelFactory and BaseAdminModelFactory.
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Catalog;

namespace Nop.Web.Areas.Admin.Factories;

/// <summary>
/// Fills the common select lists of admin models
/// </summary>
public partial interface IBaseAdminModelFactory
{
    Task PrepareCategoriesAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null);
}

/// <summary>
/// Fills the common select lists of admin models
/// </summary>
public partial class BaseAdminModelFactory : IBaseAdminModelFactory
{
    protected readonly ICategoryService _categoryService;

    public BaseAdminModelFactory(ICategoryService categoryService)
    {
        _categoryService = categoryService;
    }

    /// <summary>
    /// Add the categories (breadcrumb, id), with "All" (0) first when asked
    /// </summary>
    public async Task PrepareCategoriesAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null)
    {
        var categories = await _categoryService.GetAllCategoriesAsync(showHidden: true);
        foreach (var category in categories)
            items.Add(new SelectListItem(await _categoryService.GetFormattedBreadCrumbAsync(category, categories), category.Id.ToString()));

        if (withSpecialDefaultItem)
            items.Insert(0, new SelectListItem(defaultItemText ?? "All", "0"));
    }
}
