/*
 * A nopCommerce admin view component that adds an Amazon panel to the product details block. For
 * an authorized user viewing a saved product, it builds a ProductPanelModel with one entry per
 * active account. Each entry gets that account's listing models from AmazonModelFactory, or a
 * reason why none exist. In every other case it returns empty content, so no panel appears.
 */
using MelveVo.Plugin.Marketplace.Amazon;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Amazon.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Components;

/// <summary>
/// Amazon Marketplace product panel view component
/// </summary>
public class AmazonProductPanelViewComponent : NopViewComponent
{
    #region Fields

    /// <summary>
    /// All dependencies come in through the constructor and are only read afterwards.
    /// </summary>
    protected readonly IGenericAttributeService _genericAttributeService;
    protected readonly IPermissionService _permissionService;
    protected readonly IProductService _productService;
    protected readonly IStoreMappingService _storeMappingService;
    protected readonly IWorkContext _workContext;
    protected readonly AmazonAccountService _accountService;
    protected readonly AmazonListingService _listingService;
    protected readonly AmazonListingBuilder _listingBuilder;
    protected readonly AmazonLogService _logService;
    protected readonly AmazonModelFactory _modelFactory;

    #endregion

    #region Ctor

    public AmazonProductPanelViewComponent(
        IGenericAttributeService genericAttributeService,
        IPermissionService permissionService,
        IProductService productService,
        IStoreMappingService storeMappingService,
        IWorkContext workContext,
        AmazonAccountService accountService,
        AmazonListingService listingService,
        AmazonListingBuilder listingBuilder,
        AmazonLogService logService,
        AmazonModelFactory modelFactory)
    {
        _genericAttributeService = genericAttributeService;
        _permissionService = permissionService;
        _productService = productService;
        _storeMappingService = storeMappingService;
        _workContext = workContext;
        _accountService = accountService;
        _listingService = listingService;
        _listingBuilder = listingBuilder;
        _logService = logService;
        _modelFactory = modelFactory;
    }

    #endregion

    #region Methods

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // The checks short-circuit left to right, so the permission check runs only in the right
        // zone for a saved product. Id 0 means the product is not yet saved.
        if (!widgetZone.Equals(AdminWidgetZones.ProductDetailsBlock) || additionalData is not Nop.Web.Areas.Admin.Models.Catalog.ProductModel productModel || productModel.Id == 0 || !await _permissionService.AuthorizeAsync(AmazonDefaults.ManageProductPanelPermissionRecord))
            return Content(string.Empty);

        var product = await _productService.GetProductByIdAsync(productModel.Id);

        // Inactive accounts are dropped, and if none remain the panel is hidden below.
        var accounts = (await _accountService.GetAllAccountsAsync()).Where(account => account.Active).ToList();

        if (product == null || !accounts.Any())
            return Content(string.Empty);

        var model = new ProductPanelModel
        {
            ProductId = product.Id,
            ProductName = product.Name,
            PreviewSku = !string.IsNullOrWhiteSpace(product.Sku) ? product.Sku.Trim() : $"sku_{product.Id}",
            LogCount = await _logService.CountByProductAsync(product.Id)
        };

        foreach (var account in accounts)
        {
            var marketplace = AmazonAccountService.GetMarketplace(account);

            var listings = await _listingService.GetListingsByProductAsync(product.Id, account.Id);

            // The first listing flagged as an override supplies the override type, which stays
            // null when no listing has the flag. The second value from
            // GetEffectiveProductTypeAsync is discarded.
            var overrideListing = listings.FirstOrDefault(listing => listing.ProductTypeOverride);
            var (mappedProductType, _) = await _listingService.GetEffectiveProductTypeAsync(account, product.Id);

            var accountModel = new ProductPanelAccountModel
            {
                AccountId = account.Id,
                AccountName = account.Name,
                MarketplaceName = marketplace?.DisplayName,
                ProductTypeOverride = overrideListing?.ProductType,
                MappedProductType = mappedProductType
            };

            // The reasons are tried in order and the first that applies wins. For example, a
            // deleted grouped product gets the first message. If none apply, IneligibilityReason
            // stays unset.
            if (!listings.Any())
            {
                // No listing for this account — explain why
                if (product.Deleted || product.ProductType != ProductType.SimpleProduct)
                    accountModel.IneligibilityReason = "Not requestable: the job only creates/updates simple, non-deleted products.";
                else if (!await _storeMappingService.AuthorizeAsync(product, account.StoreId))
                    accountModel.IneligibilityReason = "Not requestable: the product is not mapped to this account's store.";
                else if (string.IsNullOrEmpty(_listingBuilder.GetSellerSku(account, product)))
                    accountModel.IneligibilityReason = "Not requestable: the product has no SKU and no derivable seller SKU.";
            }

            foreach (var listing in listings)
            {
                var listingModel = await _modelFactory.PrepareListingModelAsync(listing, product, marketplace);

                // Restore the saved ASIN choice
                if (!listing.IsParent)
                    listingModel.AsinChoice = await _genericAttributeService.GetAttributeAsync<string>(listing, AmazonDefaults.AsinChoiceAttribute);

                accountModel.Listings.Add(listingModel);
            }

            model.Accounts.Add(accountModel);
        }

        // A per-customer flag, read for the current admin user.
        ViewBag.HideProductBlock = await _genericAttributeService.GetAttributeAsync<bool>(await _workContext.GetCurrentCustomerAsync(), AmazonDefaults.HideProductBlock);

        // The view path is built by concatenation, so ProductViewPath must end with a path
        // separator.
        return View(AmazonDefaults.ProductViewPath + "ProductPanel.cshtml", model);
    }

    #endregion
}
