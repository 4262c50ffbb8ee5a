/*
 * Admin pages for creating, listing, editing, testing and deleting the plugin's Amazon SP-API
 * seller accounts, each action guarded by the manage-plugins permission. Form pages build an
 * AccountModel from an AmazonAccount through PrepareModelAsync, which copies the entity fields and
 * then fills the dropdowns through PrepareListsAsync. The posting actions check that the chosen
 * store exists, copy the form back onto the entity through MapModelToAccountAsync, and save it
 * through the account service. They can then run a connection test through the manager. Client
 * secret and refresh token only travel from the form to the entity: pages show only whether they
 * are set, and a blank field keeps the stored value.
 */
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using MelveVo.Plugin.Marketplace.Amazon.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Controllers;

/// <summary>
/// Provides the admin controller for managing Amazon SP-API accounts.
/// </summary>
public class AmazonAccountController : BaseAdminController
{
    #region Fields

    /// <summary>
    /// Platform services for converting times between UTC and the user's time zone, localized text,
    /// admin toast messages and store lookup.
    /// </summary>
    protected readonly IDateTimeHelper _dateTimeHelper;
    protected readonly ILocalizationService _localizationService;
    protected readonly INotificationService _notificationService;
    protected readonly IStoreService _storeService;
    /// <summary>
    /// Plugin services for account persistence, the per-status listing counts shown in the grid,
    /// and the connection test and cache clearing.
    /// </summary>
    protected readonly AmazonAccountService _accountService;
    protected readonly AmazonListingService _listingService;
    protected readonly AmazonManager _amazonManager;

    #endregion

    #region Ctor

    public AmazonAccountController(
        IDateTimeHelper dateTimeHelper,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IStoreService storeService,
        AmazonAccountService accountService,
        AmazonListingService listingService,
        AmazonManager amazonManager)
    {
        _dateTimeHelper = dateTimeHelper;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _storeService = storeService;
        _accountService = accountService;
        _listingService = listingService;
        _amazonManager = amazonManager;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Gets the list of the allowed condition types.
    /// </summary>
    /// <returns>List of condition types</returns>
    protected static string[] GetConditionTypes() =>
    [
        "new_new", "new_open_box", "new_oem", "refurbished_refurbished", "used_like_new", "used_very_good", "used_good", "used_acceptable",
        "collectible_like_new", "collectible_very_good", "collectible_good", "collectible_acceptable", "club_club"
    ];

    /// <summary>
    /// Prepares the dropdowns and the list of available options on the view.
    /// </summary>
    /// <param name="model">View model</param>
    protected async Task PrepareListsAsync(AccountModel model)
    {
        //stores
        foreach (var store in await _storeService.GetAllStoresAsync())
            model.AvailableStores.Add(new SelectListItem(store.Name, store.Id.ToString()));

        //marketplaces
        model.AvailableMarketplaces.Add(new SelectListItem(await _localizationService.GetResourceAsync("ZENDATRAPluginMarketplaceAmazon.Fields.MarketplaceId.Default"), string.Empty));
        // Marketplaces are grouped by region, and each region gets one SelectListGroup so the view
        // renders optgroups. The empty-value placeholder added just above posts an empty
        // MarketplaceId when nothing is chosen. Inside a group, items are sorted by country name
        // and show the display name with the marketplace id in parentheses, while the id alone is
        // the posted value.
        foreach (var group in AmazonDefaults.Marketplaces.GroupBy(marketplace => marketplace.Region))
        {
            //marketplaces are grouped by region and labeled with the localized region name
            var selectListGroup = new SelectListGroup
            {
                Name = await _localizationService.GetLocalizedEnumAsync(group.Key)
            };

            //put item in the group
            foreach (var marketplace in group.OrderBy(marketplace => marketplace.CountryName))
                model.AvailableMarketplaces.Add(new SelectListItem($"{marketplace.DisplayName} ({marketplace.Id})", marketplace.Id) { Group = selectListGroup });
        }

        //listing modes
        model.AvailableListingModes = (await ListingMode.Manual
            .ToSelectListAsync(false))
            .Select(item => new SelectListItem(item.Text, item.Value))
            .ToList();

        //product keys
        model.AvailableProductKeys = (await ProductKey.Sku
            .ToSelectListAsync(false))
            .Select(item => new SelectListItem(item.Text, item.Value))
            .ToList();

        //unknown product behaviours
        model.AvailableUnknownProductBehaviours = (await UnknownProductBehaviour.CreateUnpublishedProduct
            .ToSelectListAsync(false))
            .Select(item => new SelectListItem(item.Text, item.Value))
            .ToList();

        //condition types, keeping the current value when it is not in the list
        model.AvailableConditionTypes = GetConditionTypes()
            .Select(type => new SelectListItem(type, type)).ToList();
        // A stored condition type outside the fixed list, such as a custom value saved earlier, is
        // appended with the same text and value so the dropdown can still show it. Otherwise the
        // browser would post the first option and a plain save would silently replace the stored
        // value. An empty value adds nothing, and MapModelToAccountAsync later substitutes the
        // default.
        if (!string.IsNullOrEmpty(model.ConditionType) && !model.AvailableConditionTypes.Any(item => item.Value == model.ConditionType))
            model.AvailableConditionTypes.Add(new SelectListItem(model.ConditionType, model.ConditionType));
    }

    /// <summary>
    /// Prepares the account form model.
    /// </summary>
    /// <param name="account">Account</param>
    /// <returns>View model</returns>
    protected async Task<AccountModel> PrepareModelAsync(AmazonAccount account)
    {
        // Secrets are never copied into the model, only the HasClientSecret and HasRefreshToken
        // flags, so the rendered form never contains them. The two UTC dates are converted to the
        // current user's time zone, and a null date stays null.
        var model = new AccountModel
        {
            //fill in model from the entity
            Id = account.Id,
            Name = account.Name,
            Active = account.Active,
            StoreId = account.StoreId,
            DisplayOrder = account.DisplayOrder,
            MarketplaceId = account.MarketplaceId,
            SellerId = account.SellerId,
            ClientId = account.ClientId,
            HasClientSecret = !string.IsNullOrEmpty(account.ClientSecret),
            HasRefreshToken = !string.IsNullOrEmpty(account.RefreshToken),
            UseSandbox = account.UseSandbox,
            ListingModeId = account.ListingModeId,
            ProductKeyId = account.ProductKeyId,
            SkuPrefix = account.SkuPrefix,
            LinkByGtin = account.LinkByGtin,
            DefaultProductType = account.DefaultProductType,
            ConditionType = account.ConditionType,
            IncludeImages = account.IncludeImages,
            IncludeDescription = account.IncludeDescription,
            HandlingDays = account.HandlingDays,
            ListProductsWithoutGtin = account.ListProductsWithoutGtin,
            UpdateListedProducts = account.UpdateListedProducts,
            ListUnpublishedProducts = account.ListUnpublishedProducts,
            UploadPrices = account.UploadPrices,
            PriceMarkupPercent = account.PriceMarkupPercent,
            UploadQuantities = account.UploadQuantities,
            QuantityReserve = account.QuantityReserve,
            MaxQuantity = account.MaxQuantity,
            DefaultQuantity = account.DefaultQuantity,
            ImportOrders = account.ImportOrders,
            ImportOrdersFrom = account.ImportOrdersFromUtc != null ? await _dateTimeHelper.ConvertToUserTimeAsync(account.ImportOrdersFromUtc.Value, DateTimeKind.Utc) : null,
            LastOrdersSync = account.LastOrdersSyncUtc != null ? await _dateTimeHelper.ConvertToUserTimeAsync(account.LastOrdersSyncUtc.Value, DateTimeKind.Utc) : null,
            ImportFbaOrders = account.ImportFbaOrders,
            UseRestrictedDataToken = account.UseRestrictedDataToken,
            UseOneCustomerForAllOrders = account.UseOneCustomerForAllOrders,
            VirtualCustomerEmail = account.VirtualCustomerEmail,
            UnknownProductBehaviourId = account.UnknownProductBehaviourId,
            UploadTracking = account.UploadTracking,
            DefaultCarrierCode = account.DefaultCarrierCode,
            CarrierMapping = account.CarrierMapping
        };

        // The lists are filled after ConditionType is set, because the check that appends an
        // unknown condition type reads model.ConditionType.
        await PrepareListsAsync(model);

        return model;
    }

    /// <summary>
    /// Maps form data onto an account entity.
    /// </summary>
    /// <param name="model">View model</param>
    /// <param name="account">Account</param>
    protected async Task MapModelToAccountAsync(AccountModel model, AmazonAccount account)
    {
        //resolve the marketplace and its region from the marketplace identifier
        var marketplace = AmazonDefaults.GetMarketplace(model.MarketplaceId);

        // A null name stays null rather than becoming empty, so any required-name rule has to come
        // from model validation.
        account.Name = model.Name?.Trim();
        account.Active = model.Active;
        account.StoreId = model.StoreId;
        account.DisplayOrder = model.DisplayOrder;
        // When the id matches a known marketplace, the id from the defaults table is stored rather
        // than the typed text. Otherwise the trimmed input is kept as is, and the region falls
        // back to NorthAmerica because nothing else identifies it.
        account.MarketplaceId = marketplace?.Id ?? model.MarketplaceId?.Trim();
        account.Region = marketplace?.Region ?? AmazonRegion.NorthAmerica;
        account.SellerId = model.SellerId?.Trim();
        account.ClientId = model.ClientId?.Trim();
        //never overwritten with an empty value, so the stored secrets survive a plain save
        if (!string.IsNullOrWhiteSpace(model.ClientSecret))
            account.ClientSecret = model.ClientSecret.Trim();
        if (!string.IsNullOrWhiteSpace(model.RefreshToken))
            account.RefreshToken = model.RefreshToken.Trim();
        // Secret handling ends here: every field below is overwritten from the form on each save,
        // with no keep-existing rule.
        account.UseSandbox = model.UseSandbox;
        account.ListingModeId = model.ListingModeId;
        account.ProductKeyId = model.ProductKeyId;
        // The SKU prefix is stored as an empty string, never null, when the field is left blank.
        account.SkuPrefix = model.SkuPrefix?.Trim() ?? string.Empty;
        account.LinkByGtin = model.LinkByGtin;
        // The product type is trimmed and upper-cased with invariant culture, so " shirt " is
        // stored as "SHIRT". A blank value falls back to the plugin default.
        account.DefaultProductType = string.IsNullOrWhiteSpace(model.DefaultProductType) ? AmazonDefaults.DefaultProductType : model.DefaultProductType.Trim().ToUpperInvariant();
        // The condition type is only trimmed, not upper-cased, because the dropdown values are
        // lower-case with underscores.
        account.ConditionType = string.IsNullOrWhiteSpace(model.ConditionType) ? AmazonDefaults.DefaultConditionType : model.ConditionType.Trim();
        account.IncludeImages = model.IncludeImages;
        account.IncludeDescription = model.IncludeDescription;
        account.HandlingDays = model.HandlingDays;
        account.ListProductsWithoutGtin = model.ListProductsWithoutGtin;
        account.UpdateListedProducts = model.UpdateListedProducts;
        account.ListUnpublishedProducts = model.ListUnpublishedProducts;
        account.UploadPrices = model.UploadPrices;
        account.PriceMarkupPercent = model.PriceMarkupPercent;
        account.UploadQuantities = model.UploadQuantities;
        account.QuantityReserve = model.QuantityReserve;
        account.MaxQuantity = model.MaxQuantity;
        account.DefaultQuantity = model.DefaultQuantity;
        account.ImportOrders = model.ImportOrders;
        // The entered date is read as the current user's local time and converted to UTC. When the
        // field is blank, the stored value is kept, and an entity without one gets the current UTC
        // time. As a result, a blank field on a new account starts order import from the moment of
        // saving, and the form can never clear the date back to null.
        account.ImportOrdersFromUtc = model.ImportOrdersFrom != null ? _dateTimeHelper.ConvertToUtcTime(model.ImportOrdersFrom.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync()) : account.ImportOrdersFromUtc ?? DateTime.UtcNow;
        account.ImportFbaOrders = model.ImportFbaOrders;
        account.UseRestrictedDataToken = model.UseRestrictedDataToken;
        account.UseOneCustomerForAllOrders = model.UseOneCustomerForAllOrders;
        // A blank virtual customer email falls back to the plugin default, so the single-customer
        // option always has an address to use.
        account.VirtualCustomerEmail = string.IsNullOrWhiteSpace(model.VirtualCustomerEmail) ? AmazonDefaults.DefaultVirtualCustomerEmail : model.VirtualCustomerEmail.Trim();
        account.UnknownProductBehaviourId = model.UnknownProductBehaviourId;
        account.UploadTracking = model.UploadTracking;
        // A blank carrier code falls back to the default, while a blank carrier mapping is stored
        // as an empty string.
        account.DefaultCarrierCode = string.IsNullOrWhiteSpace(model.DefaultCarrierCode) ? AmazonDefaults.DefaultCarrierCode : model.DefaultCarrierCode.Trim();
        account.CarrierMapping = model.CarrierMapping?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Tests the connection to Amazon SP-API and displays the result.
    /// </summary>
    /// <param name="account">Account</param>
    protected async Task TestConnectionAsync(AmazonAccount account)
    {
        // The manager returns a store name, an error and a warning. The entity passed in is the
        // one just saved, so the test uses the stored secrets.
        var (storeName, error, warning) = await _amazonManager.TestConnectionAsync(account);
        // Any error text is shown alone and ends the method, so a warning that comes with an error
        // is never displayed.
        if (!string.IsNullOrEmpty(error))
        {
            _notificationService.ErrorNotification(string.Format(await _localizationService.GetResourceAsync("ZENDATRAPluginMarketplaceAmazon.Accounts.Test.Fail"), error));
            return;
        }

        // The store name is formatted into the localized success text, and a warning, if any, is
        // shown as a separate message after it.
        _notificationService.SuccessNotification(string.Format(await _localizationService.GetResourceAsync("ZENDATRAPluginMarketplaceAmazon.Accounts.Test.Success"), storeName));
        if (!string.IsNullOrEmpty(warning))
            _notificationService.WarningNotification(warning);
    }

    #endregion

    #region Methods

    //accounts list
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public IActionResult List()
    {
        //prepare model
        var model = new AccountSearchModel();
        // The grid page size comes from the admin area settings before the view renders, and the
        // rows are then fetched by the AccountList action.
        model.SetGridPageSize();

        return View("~/Plugins/MelveVo.Plugin.Marketplace.Amazon/Areas/Admin/Views/AmazonAccount/List.cshtml", model);
    }

    /// <summary>
    /// This action serves the grid's data request and returns JSON rather than a view.
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> AccountList(AccountSearchModel searchModel)
    {
        //get the models
        var accounts = (await _accountService.GetAllAccountsAsync(false)).ToPagedList(searchModel);
        // Store names are loaded once into a lookup by id. GetValueOrDefault leaves StoreName null
        // when an account points to a store that no longer exists, instead of throwing.
        var stores = (await _storeService.GetAllStoresAsync()).ToDictionary(store => store.Id, store => store.Name);
        // Status counts for all accounts are fetched in one call and then filtered per row in
        // memory, so the number of count queries does not grow with the number of accounts on the
        // page.
        var counts = await _listingService.GetStatusCountsAsync();

        //prepare list model
        var model = await new AccountListModel().PrepareToGridAsync(searchModel, accounts, () => accounts.SelectAwait(async account =>
        {
            // When the stored id matches no known marketplace, the grid shows the raw id as the
            // marketplace name.
            var marketplace = AmazonAccountService.GetMarketplace(account);

            //listing counts by status
            var listingCounts = new List<string>();
            // Each row is deconstructed as account id, status and count, ordered by status. For
            // example, two statuses with counts 12 and 3 produce "<first status>: 12, <second
            // status>: 3". An account with no listings gets an empty string.
            foreach (var (_, listingStatus, count) in counts.Where(item => item.AccountId == account.Id).OrderBy(item => item.Status))
            {
                var status = await _localizationService.GetLocalizedEnumAsync(listingStatus);
                listingCounts.Add($"{status}: {count}");
            }

            // Only the columns the grid shows are filled, so no secrets or sync settings leave the
            // server here.
            return new AccountModel
            {
                //fill in model from the entity
                Id = account.Id,
                Name = account.Name,
                Active = account.Active,
                StoreName = stores.GetValueOrDefault(account.StoreId),
                MarketplaceId = account.MarketplaceId,
                MarketplaceName = marketplace?.DisplayName ?? account.MarketplaceId,
                UseSandbox = account.UseSandbox,
                ListingMode = await _localizationService.GetLocalizedEnumAsync(account.ListingMode),
                ListingCounts = string.Join(", ", listingCounts),
                ImportOrders = account.ImportOrders,
                LastOrdersSync = account.LastOrdersSyncUtc != null ? await _dateTimeHelper.ConvertToUserTimeAsync(account.LastOrdersSyncUtc.Value, DateTimeKind.Utc) : null,
                DisplayOrder = account.DisplayOrder,
            };
        }));

        return Json(model);
    }

    //create account
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Create()
    {
        //prepare model with defaults
        var stores = await _storeService.GetAllStoresAsync();
        // A new account is prefilled with defaults and passed through the same preparation as an
        // edit. StoreId falls back to 0 when no store exists, and the POST check then rejects it
        // because no store has that id.
        var model = await PrepareModelAsync(new AmazonAccount
        {
            Active = true,
            StoreId = stores.FirstOrDefault()?.Id ?? 0,
            ListingMode = ListingMode.Manual,
            ProductKey = ProductKey.Sku,
            LinkByGtin = true,
            DefaultProductType = AmazonDefaults.DefaultProductType,
            ConditionType = AmazonDefaults.DefaultConditionType,
            IncludeImages = true,
            IncludeDescription = true,
            HandlingDays = AmazonDefaults.DefaultHandlingDays,
            ListProductsWithoutGtin = false,
            ListUnpublishedProducts = false,
            UploadPrices = true,
            UploadQuantities = true,
            ImportOrders = true,
            ImportOrdersFromUtc = DateTime.UtcNow,
            ImportFbaOrders = false,
            UseRestrictedDataToken = true,
            UseOneCustomerForAllOrders = true,
            VirtualCustomerEmail = AmazonDefaults.DefaultVirtualCustomerEmail,
            UnknownProductBehaviour = UnknownProductBehaviour.CreateUnpublishedProduct,
            UploadTracking = true,
            DefaultCarrierCode = AmazonDefaults.DefaultCarrierCode,
        });

        return View("~/Plugins/MelveVo.Plugin.Marketplace.Amazon/Areas/Admin/Views/AmazonAccount/Create.cshtml", model);
    }

    /// <summary>
    /// ParameterBasedOnFormName sets continueEditing when the save-continue button was pressed.
    /// FormValueRequired lets this action run only when one of the three buttons is part of the
    /// post.
    /// </summary>
    [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
    [FormValueRequired("save", "save-continue", "save-test")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Create(AccountModel model, bool continueEditing, IFormCollection form)
    {
        //the store relation is mandatory
        if (await _storeService.GetStoreByIdAsync(model.StoreId) == null)
            ModelState.AddModelError(nameof(model.StoreId), await _localizationService.GetResourceAsync("ZENDATRAPluginMarketplaceAmazon.Accounts.Store.Required"));

        // Select lists are not posted back, so they are rebuilt before the form is shown again
        // with its validation errors.
        if (!ModelState.IsValid)
        {
            await PrepareListsAsync(model);
            return View("~/Plugins/MelveVo.Plugin.Marketplace.Amazon/Areas/Admin/Views/AmazonAccount/Create.cshtml", model);
        }

        // Created and updated times share one timestamp, so a new account starts with both equal.
        var now = DateTime.UtcNow;
        var account = new AmazonAccount { CreatedOnUtc = now, UpdatedOnUtc = now };
        // The entity is mapped before insert, so the defaults in MapModelToAccountAsync also apply
        // to the first save, and the redirects below use account.Id after the insert.
        await MapModelToAccountAsync(model, account);
        await _accountService.InsertAccountAsync(account);

        // The save notice is queued before the test, so a failed test still shows that the account
        // was stored.
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Configuration.Updated"));

        // Save-and-test always lands on the Edit page, whatever the test result, so the messages
        // appear beside the saved form.
        if (form.ContainsKey("save-test"))
        {
            await TestConnectionAsync(account);
            return RedirectToAction("Edit", new { id = account.Id });
        }
        return continueEditing ? RedirectToAction("Edit", new { id = account.Id }) : RedirectToAction("List");
    }

    //edit account
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Edit(int id)
    {
        var account = await _accountService.GetAccountByIdAsync(id);
        // An unknown id sends the user back to the list without a message.
        if (account == null)
            return RedirectToAction("List");

        var model = await PrepareModelAsync(account);
        return View("~/Plugins/MelveVo.Plugin.Marketplace.Amazon/Areas/Admin/Views/AmazonAccount/Edit.cshtml", model);
    }

    [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
    [FormValueRequired("save", "save-continue", "save-test")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Edit(AccountModel model, bool continueEditing, IFormCollection form)
    {
        // The posted id is reloaded from the store rather than trusted, and an account deleted in
        // the meantime sends the user back to the list.
        var account = await _accountService.GetAccountByIdAsync(model.Id);
        if (account == null)
            return RedirectToAction("List");

        //the store relation is mandatory
        if (await _storeService.GetStoreByIdAsync(model.StoreId) == null)
            ModelState.AddModelError(nameof(model.StoreId), await _localizationService.GetResourceAsync("ZENDATRAPluginMarketplaceAmazon.Accounts.Store.Required"));

        // HasClientSecret, HasRefreshToken and LastOrdersSync are display-only and are not posted,
        // so they are recomputed from the stored entity before the form is shown again.
        if (!ModelState.IsValid)
        {
            //prepare model
            model.HasClientSecret = !string.IsNullOrEmpty(account.ClientSecret);
            model.HasRefreshToken = !string.IsNullOrEmpty(account.RefreshToken);
            model.LastOrdersSync = account.LastOrdersSyncUtc != null ? await _dateTimeHelper.ConvertToUserTimeAsync(account.LastOrdersSyncUtc.Value, DateTimeKind.Utc) : null;
            await PrepareListsAsync(model);

            //if we got this far, something failed, redisplay form
            return View("~/Plugins/MelveVo.Plugin.Marketplace.Amazon/Areas/Admin/Views/AmazonAccount/Edit.cshtml", model);
        }

        //clear the cached marketplace data when the marketplace or the authorization changes
        var refreshCache = !string.Equals(account.MarketplaceId, model.MarketplaceId, StringComparison.InvariantCultureIgnoreCase) ||
            !string.IsNullOrWhiteSpace(model.RefreshToken);

        // Mapping has to follow the refreshCache check, because it overwrites MarketplaceId and a
        // later comparison would always find the ids equal. The comparison ignores case, so
        // changing only the letter case of the id does not clear the cache, while entering any new
        // refresh token does.
        await MapModelToAccountAsync(model, account);
        await _accountService.UpdateAccountAsync(account);

        // The cache is cleared only after the update is saved, so whatever reloads it sees the new
        // marketplace or token.
        if (refreshCache)
            await _amazonManager.ClearCacheAsync();

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Configuration.Updated"));

        if (form.ContainsKey("save-test"))
        {
            await TestConnectionAsync(account);
            return RedirectToAction("Edit", new { id = account.Id });
        }
        return continueEditing ? RedirectToAction("Edit", new { id = account.Id }) : RedirectToAction("List");
    }

    /// <summary>
    /// Tests the connection to Amazon SP-API using the values as currently entered on the form.
    /// </summary>
    /// <param name="model">View model</param>
    /// <returns>JSON result</returns>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> TestConnection(AccountModel model)
    {
        //load the saved account, so the stored secrets can be reused when they are not re-entered on the form
        var existingAccount = model.Id > 0 ? await _accountService.GetAccountByIdAsync(model.Id) : null;
        // A temporary entity that is never saved is built from the form. The stored secrets and
        // import date are copied in first, so blank form fields keep them through
        // MapModelToAccountAsync. A new account, with id 0, starts without secrets, so the test
        // runs only on what was typed.
        var account = new AmazonAccount
        {
            Id = existingAccount?.Id ?? 0,
            ClientSecret = existingAccount?.ClientSecret,
            RefreshToken = existingAccount?.RefreshToken,
            ImportOrdersFromUtc = existingAccount?.ImportOrdersFromUtc,
        };
        // Non-blank secrets typed on the form override the copied ones, so unsaved credentials can
        // be tested before saving.
        await MapModelToAccountAsync(model, account);

        //test the connection
        var (storeName, error, warning) = await _amazonManager.TestConnectionAsync(account);
        // The JSON always carries success and message. On success it also carries warning, which
        // can be empty for the script to ignore.
        if (!string.IsNullOrEmpty(error))
            return Json(new { success = false, message = string.Format(await _localizationService.GetResourceAsync("ZENDATRAPluginMarketplaceAmazon.Accounts.Test.Fail"), error) });
        return Json(new { success = true, message = string.Format(await _localizationService.GetResourceAsync("ZENDATRAPluginMarketplaceAmazon.Accounts.Test.Success"), storeName), warning });
    }

    //delete account
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Delete(int id)
    {
        // Deleting an unknown id returns to the list without a message, so a repeated delete post
        // does nothing.
        var account = await _accountService.GetAccountByIdAsync(id);
        if (account == null)
            return RedirectToAction("List");

        //delete the account
        await _accountService.DeleteAccountAsync(account);

        // The confirmation is queued before the redirect so it shows on the list page.
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("ZENDATRAPluginMarketplaceAmazon.Accounts.Delete"));
        return RedirectToAction("List");
    }

    #endregion
}
