/*
 * Lets admins map store categories to Amazon product types and browse node ids, one set of maps
 * per Amazon account. List renders the page and its account picker. MapList builds the grid by
 * joining every category, hidden ones included, with the account's saved maps and inherited
 * product types, then filters, sorts and pages the rows in memory. Save validates one mapping and
 * stores it. SearchProductTypes asks AmazonManager for matching product types and trims the list
 * for the picker. The actions keep no state between calls beyond the injected services.
 */
using System.Text.RegularExpressions;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Amazon.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Controllers;

public class AmazonCategoryMapController : BaseAdminController
{
    protected readonly ICategoryService _categoryService;
    protected readonly ILocalizationService _localizationService;
    protected readonly AmazonAccountService _accountService;
    protected readonly AmazonListingService _listingService;
    protected readonly AmazonManager _amazonManager;
    protected readonly AmazonModelFactory _modelFactory;

    public AmazonCategoryMapController(
        ICategoryService categoryService,
        ILocalizationService localizationService,
        AmazonAccountService accountService,
        AmazonListingService listingService,
        AmazonManager amazonManager,
        AmazonModelFactory modelFactory)
    {
        _categoryService = categoryService;
        _localizationService = localizationService;
        _accountService = accountService;
        _listingService = listingService;
        _amazonManager = amazonManager;
        _modelFactory = modelFactory;
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> List(int accountId = 0)
    {
        var model = new CategoryMapSearchModel();
        model.SetGridPageSize();
        // The selected account id is the value PrepareAccountsAsync returns; the AvailableAccounts
        // list is passed to it as well.
        model.AccountId = await _modelFactory.PrepareAccountsAsync(model.AvailableAccounts, accountId);
        return View($"{AmazonDefaults.AdminViewPath}CategoryMapList.cshtml", model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> MapList(CategoryMapSearchModel searchModel)
    {
        var account = await _accountService.GetAccountByIdAsync(searchModel.AccountId);
        // An unknown account yields an empty grid page rather than an error, so the grid still
        // renders.
        if (account == null)
            return Json(new CategoryMapListModel().PrepareToGrid(searchModel, new List<CategoryMapModel>().ToPagedList(searchModel), () => new List<CategoryMapModel>()));

        var categories = await _categoryService.GetAllCategoriesAsync(showHidden: true);
        // Used later to turn an inherited category id into a display name without another service
        // call.
        var categoriesById = categories.ToDictionary(category => category.Id);
        // The maps are keyed by category id, so each category needs only one TryGetValue.
        var maps = await _listingService.GetCategoryMapsAsync(account.Id);
        var defaultText = await _localizationService.GetResourceAsync("Admin.Catalog.Categories.Fields.ParentCategory.None");
        var rows = new List<CategoryMapModel>();
        foreach (var category in categories)
        {
            var map = maps.TryGetValue(category.Id, out var categoryMap) ? categoryMap : null;
            // This filter runs before breadcrumb formatting, so skipped categories never reach
            // GetFormattedBreadCrumbAsync.
            if (searchModel.MappedOnly && map == null)
                continue;

            var breadcrumb = await _categoryService.GetFormattedBreadCrumbAsync(category, categories);
            // The trimmed search text may match anywhere in the full breadcrumb, ignoring case.
            // Searching a parent's name therefore also returns each child whose breadcrumb
            // contains that name.
            if (!string.IsNullOrWhiteSpace(searchModel.SearchCategoryName) && !breadcrumb.Contains(searchModel.SearchCategoryName.Trim(), StringComparison.InvariantCultureIgnoreCase))
                continue;

            // The inherited product type is looked up for every row, mapped or not. The middle
            // tuple element is discarded.
            var (inheritedProductType, _, inheritedCategoryId) = await _listingService.GetInheritedProductTypeAsync(account, category.Id);
            rows.Add(new CategoryMapModel
            {
                AccountId = account.Id,
                CategoryId = category.Id,
                CategoryName = breadcrumb,
                Name = category.Name,
                ProductType = map?.ProductType,
                BrowseNodeId = map?.BrowseNodeId,
                InheritedProductType = inheritedProductType,
                InheritedFrom = inheritedCategoryId > 0 && categoriesById.TryGetValue(inheritedCategoryId, out var inheritedCategory) ? inheritedCategory.Name : defaultText
            });
        }

        // Sorting by breadcrumb and paging happen only after all filtering, so the total count
        // reflects filtered rows. Every category is still processed on each request.
        var page = rows.OrderBy(row => row.CategoryName, StringComparer.InvariantCultureIgnoreCase).ToList().ToPagedList(searchModel);
        return Json(new CategoryMapListModel().PrepareToGrid(searchModel, page, () => page));
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Save(int accountId, int categoryId, string productType, string browseNodeId)
    {
        var account = await _accountService.GetAccountByIdAsync(accountId);
        var category = await _categoryService.GetCategoryByIdAsync(categoryId);
        if (account == null || category == null)
        {
            var message = await _localizationService.GetResourceAsync("FNS.Amazon.Catalog.MappingSaveFailed");
            return Json(new { success = false, message });
        }
        // Empty or whitespace values skip this check. The pattern is tested against the trimmed
        // text, but the untrimmed argument is what gets saved.
        if (!string.IsNullOrWhiteSpace(productType) && !Regex.IsMatch(productType.Trim(), AmazonDefaults.ProductTypeRegexPattern))
        {
            var message = await _localizationService.GetResourceAsync("FNS.Amazon.Catalog.ProductTypeFormatInvalid");
            return Json(new { success = false, message });
        }
        // A browse node id must be all digits after trimming. For example, " 12345 " passes and
        // "123-4" fails. char.IsDigit also accepts non-ASCII decimal digits.
        if (!string.IsNullOrWhiteSpace(browseNodeId) && !browseNodeId.Trim().All(char.IsDigit))
        {
            var message = await _localizationService.GetResourceAsync("FNS.Amazon.Catalog.BrowseNodeFormatInvalid");
            return Json(new { success = false, message });
        }
        // The raw productType and browseNodeId strings are passed through, including empty ones.
        await _listingService.SaveCategoryMapAsync(account.Id, category.Id, productType, browseNodeId);
        var successMessage = await _localizationService.GetResourceAsync("FNS.Amazon.Catalog.MappingSaved");
        return Json(new { success = true, message = successMessage });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> SearchProductTypes(int accountId, string keywords, string itemName)
    {
        var account = await _accountService.GetAccountByIdAsync(accountId);
        if (account == null)
        {
            var message = await _localizationService.GetResourceAsync("FNS.Amazon.Connection.Unauthorized");
            return Json(new { success = false, message });
        }
        // Any error string from the manager is returned as the message before the result list is
        // examined.
        var (productTypes, error) = await _amazonManager.SearchProductTypesAsync(account, keywords, itemName);
        if (!string.IsNullOrEmpty(error))
            return Json(new { success = false, message = error });
        // An empty result still reports success, so the caller shows an informational message
        // rather than a failure.
        if (!productTypes.Any())
        {
            var message = await _localizationService.GetResourceAsync("FNS.Amazon.Catalog.NoProductTypes");
            return Json(new { success = true, message, productTypes });
        }
        // At most 30 types are returned when no item name is given, or 10 when one is. The display
        // name falls back to Name when it is blank.
        return Json(new
        {
            success = true,
            productTypes = productTypes.Take(string.IsNullOrWhiteSpace(itemName) ? 30 : 10).Select(productType => new { name = productType.Name, displayName = string.IsNullOrWhiteSpace(productType.DisplayName) ? productType.Name : productType.DisplayName })
        });
    }
}
