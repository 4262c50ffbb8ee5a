/*
 * Renders an admin panel on a category's details page that shows, for each active Amazon account,
 * how that category is mapped and which product type it inherits. The entry point first filters
 * out other widget zones, unsaved categories and users without the plugin's manage permission. It
 * then loads the category and the active accounts, and builds one mapping row plus one display
 * name per account. A per-customer flag for hiding the block is passed to the view through
 * ViewBag.
 */
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Amazon.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Components;

public class AmazonCategoryPanelViewComponent : NopViewComponent
{
    protected readonly ICategoryService _categoryService;
    protected readonly IGenericAttributeService _genericAttributeService;
    protected readonly ILocalizationService _localizationService;
    protected readonly IPermissionService _permissionService;
    protected readonly AmazonAccountService _accountService;
    protected readonly AmazonListingService _listingService;
    protected readonly IWorkContext _workContext;

    public AmazonCategoryPanelViewComponent(
        ICategoryService categoryService,
        IGenericAttributeService genericAttributeService,
        ILocalizationService localizationService,
        IPermissionService permissionService,
        IWorkContext workContext,
        AmazonAccountService accountService,
        AmazonListingService listingService)
    {
        _categoryService = categoryService;
        _genericAttributeService = genericAttributeService;
        _localizationService = localizationService;
        _permissionService = permissionService;
        _workContext = workContext;
        _accountService = accountService;
        _listingService = listingService;
    }

    /// <summary>
    /// Each rejected case returns empty content, so the zone renders nothing instead of failing.
    /// </summary>
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // A model Id of 0 has no stored category to look up, so the panel is skipped before any
        // database work.
        if (!widgetZone.Equals(AdminWidgetZones.CategoryDetailsBlock) || additionalData is not CategoryModel model || model.Id == 0
            || !await _permissionService.AuthorizeAsync(AmazonPermissionProvider.Manage))
            return Content(string.Empty);

        var category = await _categoryService.GetCategoryByIdAsync(model.Id);
        // Inactive accounts are dropped here, after loading, so only active accounts get a row.
        var accounts = (await _accountService.GetAllAccountsAsync(false)).Where(account => account.Active).ToList();
        if (category == null || !accounts.Any())
            return Content(string.Empty);

        var categoryPanelModel = new CategoryPanelModel
        {
            CategoryId = category.Id,
            CategoryName = category.Name,
        };

        // Fetched once outside the loop; it becomes InheritedFrom whenever no inheriting category
        // is found.
        var defaultText = await _localizationService.GetResourceAsync(AmazonDefaults.Locales.Global.Default);

        foreach (var account in accounts)
        {
            var mappings = await _listingService.GetCategoryMapsAsync(account.Id);
            // A category with no mapping for this account gets a null map, which leaves
            // ProductType and BrowseNodeId null.
            var map = mappings.TryGetValue(category.Id, out var loadedMapping) ? loadedMapping : null;
            // The middle tuple element is discarded; an inheritedCategoryId of 0 or less skips the
            // category lookup.
            var (inheritedType, _, inheritedCategoryId) = await _listingService.GetInheritedProductTypeAsync(account, category.Id);
            var inheritedCategory = inheritedCategoryId > 0 ? await _categoryService.GetCategoryByIdAsync(inheritedCategoryId) : null;

            categoryPanelModel.Accounts.Add(new CategoryMapModel
            {
                AccountId = account.Id,
                CategoryId = category.Id,
                CategoryName = category.Name,
                Name = category.Name,
                ProductType = map?.ProductType,
                BrowseNodeId = map?.BrowseNodeId,
                InheritedProductType = inheritedType,
                InheritedFrom = inheritedCategory?.Name ?? defaultText,
            });
            // The indexer assignment overwrites any earlier entry for the same account Id instead
            // of throwing.
            categoryPanelModel.AccountNames[account.Id] = AmazonModelFactory.GetAccountDisplayName(account);
        }

        ViewBag.HideCategoryBlock = await _genericAttributeService.GetAttributeAsync<bool>(await _workContext.GetCurrentCustomerAsync(), AmazonDefaults.HideCategoryBlock);

        // The view name is appended to the shared category view folder path.
        return View(AmazonDefaults.CategoryViewPath + "CategoryPanel.cshtml", categoryPanelModel);
    }
}
