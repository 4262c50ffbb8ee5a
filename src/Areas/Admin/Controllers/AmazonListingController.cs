/*
 * Serves the admin pages and JSON endpoints for managing the Amazon listings of one marketplace
 * account. The listing page and the product popup are rendered as views, and their grids are
 * filled by separate POST actions that page through listings or catalog products. Bulk and
 * per-product actions turn a selection into listing ids and pass them to AmazonManager. The model
 * factory then turns the run result into a message. Setter actions check the format of their input
 * before delegating, and every message-returning action answers with the same success/message JSON
 * shape.
 */
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using MelveVo.Plugin.Marketplace.Amazon.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Catalog;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Controllers;

/// <summary>
/// Admin controller for the Amazon product listings of one marketplace account.
/// </summary>
public class AmazonListingController : BaseAdminController
{
    #region Fields

    /// <summary>
    /// Dependencies injected by the constructor. The fields are readonly, so each action works only
    /// through these services and keeps no state of its own between requests.
    /// </summary>
    protected readonly IBaseAdminModelFactory _baseAdminModelFactory;
    protected readonly ILocalizationService _localizationService;
    protected readonly IProductService _productService;
    protected readonly AmazonAccountService _accountService;
    protected readonly AmazonListingService _listingService;
    protected readonly AmazonManager _amazonManager;
    protected readonly AmazonModelFactory _modelFactory;

    #endregion

    #region Ctor

    public AmazonListingController(IBaseAdminModelFactory baseAdminModelFactory,
        ILocalizationService localizationService,
        IProductService productService,
        AmazonAccountService accountService,
        AmazonListingService listingService,
        AmazonManager amazonManager,
        AmazonModelFactory modelFactory)
    {
        _baseAdminModelFactory = baseAdminModelFactory;
        _localizationService = localizationService;
        _productService = productService;
        _accountService = accountService;
        _listingService = listingService;
        _amazonManager = amazonManager;
        _modelFactory = modelFactory;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Lets the model factory turn the run result into a localized message and a success flag, with
    /// resourceName naming the message for a started run. The result is returned as JSON shaped
    /// like the other message responses in this controller, so the admin script can handle all of
    /// them alike.
    /// </summary>
    protected async Task<IActionResult> RunResultAsync(AmazonRunResult result, string resourceName)
    {
        var (message, success) = await _modelFactory.FormatRunResultAsync(result, resourceName);

        return Json(new
        {
            success,
            message
        });
    }

    /// <summary>
    /// Used by the bulk actions when no rows are ticked, so AmazonManager is never called with an
    /// empty selection.
    /// </summary>
    protected async Task<IActionResult> NothingSelectedAsync()
    {
        var message = await _localizationService.GetResourceAsync(AmazonDefaults.ResourceStrings.AdminNoneSelected);

        return Json(new
        {
            success = false,
            message
        });
    }

    #endregion

    #region Methods

    //list
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> List(int accountId = 0)
    {
        var model = new ListingSearchModel();
        model.SetGridPageSize();
        // The factory fills the account dropdown and returns the id to select. That returned
        // value, not the requested accountId, is what the page and its grid use.
        model.AccountId = await _modelFactory.PrepareAccountsAsync(model.AvailableAccounts, accountId);

        //statuses
        var allText = await _localizationService.GetResourceAsync(AmazonDefaults.ResourceStrings.All);
        // Pending is used only to reach the status enum's select-list extension. The resulting
        // items are copied into plain SelectListItems before the "All" entry is added.
        model.AvailableStatuses = (await AmazonListingStatus.Pending.ToSelectListAsync(false)).Select(item => new SelectListItem(item.Text, item.Value)).ToList();
        // Value "0" for "All" matches ListingList, which treats a StatusId of 0 or less as no
        // status filter.
        model.AvailableStatuses.Insert(0, new SelectListItem(allText, "0"));

        // The true argument adds a default "All" item. A CategoryId of 0 is later passed to the
        // search as null, meaning no category filter.
        await _baseAdminModelFactory.PrepareCategoriesAsync(model.AvailableCategories, true);

        return View(AmazonDefaults.AdminListingView, model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> ListingList(ListingSearchModel searchModel)
    {
        // An unknown or zero account id gives an empty grid rather than an error. This happens,
        // for example, when no account exists yet.
        var account = await _accountService.GetAccountByIdAsync(searchModel.AccountId);
        if (account == null)
            return Json(new ListingListModel().PrepareToGrid(searchModel,
                new List<ListingModel>().ToPagedList(searchModel),
                () => new List<ListingModel>()));

        // The grid pages from 1 and the service from 0, so grid page 1 becomes pageIndex 0. Zero
        // filter values are sent as null so they do not restrict the search.
        var listings = await _listingService.SearchListingsAsync(account.Id,
            statusId: searchModel.StatusId > 0 ? searchModel.StatusId : null,
            searchText: searchModel.SearchText,
            categoryId: searchModel.CategoryId > 0 ? searchModel.CategoryId : null,
            pageIndex: searchModel.Page - 1,
            pageSize: searchModel.PageSize);

        //batch-load the products behind the rows
        var marketplace = AmazonAccountService.GetMarketplace(account);
        // Loads the products for the whole page in one query instead of one query per row.
        // Distinct is needed because several listings on the page can point to the same product.
        var products = (await _productService.GetProductsByIdsAsync(listings.Select(listing => listing.ProductId).Distinct().ToArray()))
            .ToDictionary(product => product.Id);

        var gridModel = await new ListingListModel().PrepareToGridAsync(searchModel, listings, () =>
            listings.SelectAwait(async listing =>
            {
                // GetValueOrDefault passes null when a listing's product was not returned, so the
                // factory must cope with a missing product.
                var listingModel = await _modelFactory.PrepareListingModelAsync(listing, products.GetValueOrDefault(listing.ProductId), marketplace);

                //while no product type is stored, show the effective one and flag it as expected
                if (string.IsNullOrEmpty(listing.ProductType))
                {
                    (listingModel.ProductType, _) = await _listingService.GetEffectiveProductTypeAsync(account, listing.ProductId, listing);
                    listingModel.ProductTypeExpected = true;
                }

                return listingModel;
            }));

        return Json(gridModel);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> UploadSelected(ICollection<int> selectedIds)
    {
        // A null or empty selection is answered with the none-selected message. The same guard
        // protects the refresh, sync and remove actions below.
        if (selectedIds == null || !selectedIds.Any())
            return await NothingSelectedAsync();

        var result = await _amazonManager.UploadListingsNowAsync(selectedIds.ToList());

        return await RunResultAsync(result, AmazonDefaults.ResourceStrings.AdminUploadStarted);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> RefreshSelected(ICollection<int> selectedIds)
    {
        if (selectedIds == null || !selectedIds.Any())
            return await NothingSelectedAsync();

        var result = await _amazonManager.RefreshListingsNowAsync(selectedIds.ToList());

        return await RunResultAsync(result, AmazonDefaults.ResourceStrings.AdminRefreshStarted);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> SyncSelected(ICollection<int> selectedIds)
    {
        if (selectedIds == null || !selectedIds.Any())
            return await NothingSelectedAsync();

        var result = await _amazonManager.SyncPriceQuantityNowAsync(selectedIds.ToList());

        return await RunResultAsync(result, AmazonDefaults.ResourceStrings.AdminSyncStarted);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> RemoveSelected(ICollection<int> selectedIds)
    {
        if (selectedIds == null || !selectedIds.Any())
            return await NothingSelectedAsync();

        var result = await _amazonManager.RemoveListingsAsync(selectedIds.ToList());

        return await RunResultAsync(result, AmazonDefaults.ResourceStrings.AdminRemoveStarted);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> RetryFailed(int accountId)
    {
        // Returns success without checking the account first. The localized text is filled with
        // string.Format, so the count goes into placeholder {0}; for example, 4 retried listings
        // yields the resource text with 4 inserted.
        var count = await _listingService.RetryFailedListingsAsync(accountId);
        var message = await _localizationService.GetResourceAsync(AmazonDefaults.ResourceStrings.AdminRetryDone);

        return Json(new
        {
            success = true,
            message = string.Format(message, count)
        });
    }

    //one product add popup
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> ProductAddPopup(int accountId)
    {
        // The GET only fixes the account and the page size. The popup's rows are loaded afterwards
        // through ProductAddPopupList.
        var model = new AddProductSearchModel
        {
            AccountId = accountId
        };
        model.SetPopupGridPageSize();

        await _baseAdminModelFactory.PrepareCategoriesAsync(model.AvailableCategories, true);

        return View(AmazonDefaults.AdminProductPopupView, model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> ProductAddPopupList(AddProductSearchModel searchModel)
    {
        // The account may be null here. In that case store id 0 is passed, which nopCommerce
        // treats as no store restriction, and no product is marked as listed.
        var account = await _accountService.GetAccountByIdAsync(searchModel.AccountId);
        var products = await _productService.SearchProductsAsync(
            pageIndex: searchModel.Page - 1,
            pageSize: searchModel.PageSize,
            categoryIds: searchModel.SearchCategoryId > 0 ? new List<int> { searchModel.SearchCategoryId } : null,
            storeId: account?.StoreId ?? 0,
            productType: ProductTypeFilter,
            keywords: searchModel.SearchProductName,
            showHidden: true);

        //mark products that already have a live listing on this account
        var listedProductIds = new HashSet<int>();
        // Runs one listing query per product on the page. A product counts as listed only if it
        // has at least one listing whose status is not Removed.
        if (account != null)
            foreach (var product in products)
                if ((await _listingService.GetListingsByProductAsync(product.Id, account.Id)).Any(listing => listing.Status != AmazonListingStatus.Removed))
                    listedProductIds.Add(product.Id);

        // IsListed comes from the set built above, so the popup can tell which products already
        // have a live listing.
        var gridModel = new AddProductListModel().PrepareToGrid(searchModel, products, () =>
            products.Select(product => new AddProductModel
            {
                Id = product.Id,
                Name = product.Name,
                Sku = product.Sku,
                Gtin = product.Gtin,
                Published = product.Published,
                IsListed = listedProductIds.Contains(product.Id)
            }));

        return Json(gridModel);
    }

    [HttpPost]
    [FormValueRequired("save")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> ProductAddPopup(AddProductToListingModel model)
    {
        // A null selection becomes an empty list, so the manager always receives a list. The
        // manager returns the number of products queued and a list of error texts.
        var (queued, errors) = await _amazonManager.EnqueueProductsAsync(model.AccountId, model.SelectedProductIds ?? new List<int>());

        ViewBag.RefreshPage = true;
        // Fills placeholder {0} with the queued count and {1} with the error count. For example, 5
        // products picked with 1 rejected gives 4 and 1.
        ViewBag.AddMessage = string.Format(await _localizationService.GetResourceAsync(AmazonDefaults.ResourceStrings.AdminAddDone), queued, errors.Count);
        // RefreshPage lets the view refresh the page behind the popup, and the errors are passed
        // to the view for display.
        ViewBag.Errors = errors;

        // A fresh search model re-renders the popup for the same account, so the admin can go on
        // adding products after the save.
        var searchModel = new AddProductSearchModel
        {
            AccountId = model.AccountId
        };
        searchModel.SetPopupGridPageSize();
        await _baseAdminModelFactory.PrepareCategoriesAsync(searchModel.AvailableCategories, true);

        return View(AmazonDefaults.AdminProductPopupView, searchModel);
    }

    /// <summary>
    /// The product type that can be listed: simple products.
    /// </summary>
    protected static ProductType? ProductTypeFilter => ProductType.SimpleProduct;

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> AddProduct(int accountId, int productId)
    {
        var (queued, errors) = await _amazonManager.EnqueueProductsAsync(accountId, new List<int> { productId });
        // On success the message is the localized queued text. Otherwise the error texts are
        // joined one per line, which leaves an empty message when nothing was queued and no error
        // was returned.
        var message = queued > 0 ? await _localizationService.GetResourceAsync(AmazonDefaults.ResourceStrings.AdminAddOneQueued) : string.Join(Environment.NewLine, errors);

        return Json(new
        {
            success = queued > 0,
            message
        });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> UploadProduct(int accountId, int productId)
    {
        // Works by account and product directly, unlike the actions below, which first look up the
        // product's listings on the account.
        var result = await _amazonManager.UploadProductNowAsync(accountId, productId);

        return await RunResultAsync(result, AmazonDefaults.ResourceStrings.AdminUploadStarted);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> SyncProduct(int accountId, int productId)
    {
        // Every listing of the product on this account is used, with no status filter. If there is
        // none, an empty id list goes to the manager, and RunResultAsync reports whatever result
        // comes back.
        var listings = await _listingService.GetListingsByProductAsync(productId, accountId);
        var result = await _amazonManager.SyncPriceQuantityNowAsync(listings.Select(listing => listing.Id).ToList());

        return await RunResultAsync(result, AmazonDefaults.ResourceStrings.AdminSyncStarted);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> RefreshProduct(int accountId, int productId)
    {
        // Gathers the ids the same way as SyncProduct before asking the manager for an immediate
        // refresh.
        var listings = await _listingService.GetListingsByProductAsync(productId, accountId);
        var result = await _amazonManager.RefreshListingsNowAsync(listings.Select(listing => listing.Id).ToList());

        return await RunResultAsync(result, AmazonDefaults.ResourceStrings.AdminRefreshStarted);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> RemoveProduct(int accountId, int productId)
    {
        // Removal also covers all of the product's listings on this account, as returned by the
        // listing service.
        var listings = await _listingService.GetListingsByProductAsync(productId, accountId);
        var result = await _amazonManager.RemoveListingsAsync(listings.Select(listing => listing.Id).ToList());

        return await RunResultAsync(result, AmazonDefaults.ResourceStrings.AdminRemoveStarted);
    }

    /// <summary>
    /// Stores the product type to be used for the product on this account.
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> SetProductType(int accountId, int productId, string productType)
    {
        //an Amazon product type consists of letters, digits and underscores
        if (!string.IsNullOrWhiteSpace(productType) && !System.Text.RegularExpressions.Regex.IsMatch(productType.Trim(), "^[A-Za-z0-9_]+$"))
        {
            // Reached only for non-blank input with some character outside letters, digits and
            // underscore. For example, "SHIRT_1" passes and "SHIRT-1" is rejected. Null or blank
            // input skips the check and is passed on unchanged.
            var invalidMessage = await _localizationService.GetResourceAsync(AmazonDefaults.ResourceStrings.AdminProductTypeInvalid);

            return Json(new
            {
                success = false,
                message = invalidMessage
            });
        }

        var updated = await _amazonManager.SetProductTypeAsync(accountId, productId, productType);
        // A count of 0 is reported as the product not being listed on this account.
        if (updated == 0)
        {
            var notListedMessage = await _localizationService.GetResourceAsync(AmazonDefaults.ResourceStrings.AdminProductTypeNotListed);

            return Json(new
            {
                success = false,
                message = notListedMessage
            });
        }

        // Any non-zero count counts as saved, however many rows the manager changed.
        var message = await _localizationService.GetResourceAsync(AmazonDefaults.ResourceStrings.AdminProductTypeSaved);

        return Json(new
        {
            success = true,
            message
        });
    }

    /// <summary>
    /// Stores where the listing's ASIN comes from: empty, an ASIN, or the new product choice.
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> SetAsinChoice(int listingId, string asinChoice)
    {
        // The input is trimmed and upper-cased before both the check and the store, so " b0abc "
        // is validated and saved as "B0ABC".
        asinChoice = asinChoice?.Trim().ToUpperInvariant();
        // An empty value and the new-product constant are accepted as they are. Any other value
        // must be made only of letters and digits.
        if (!string.IsNullOrEmpty(asinChoice) && asinChoice != AmazonDefaults.AsinChoiceNewProduct && !System.Text.RegularExpressions.Regex.IsMatch(asinChoice, "^[A-Z0-9]+$"))
        {
            var invalidMessage = await _localizationService.GetResourceAsync(AmazonDefaults.ResourceStrings.AdminAsinChoiceInvalid);

            return Json(new
            {
                success = false,
                message = invalidMessage
            });
        }

        var updated = await _amazonManager.SetAsinChoiceAsync(listingId, asinChoice);
        // A null result from the manager is reported with the not-listed message. Any non-null
        // result counts as saved.
        if (updated == null)
        {
            var notListedMessage = await _localizationService.GetResourceAsync(AmazonDefaults.ResourceStrings.AdminAsinChoiceNotListed);

            return Json(new
            {
                success = false,
                message = notListedMessage
            });
        }

        var message = await _localizationService.GetResourceAsync(AmazonDefaults.ResourceStrings.AdminAsinChoiceSaved);

        return Json(new
        {
            success = true,
            message
        });
    }

    #endregion
}
