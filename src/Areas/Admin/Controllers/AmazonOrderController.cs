/*
 * An admin controller for orders brought in from Amazon, all of whose actions require the
 * plugin-management permission. List builds the grid page's filter dropdowns. OrderList answers
 * the grid's POST: it searches the stored Amazon order records, then joins accounts, stores and
 * shop orders in memory to build the rows. Three POST actions hand selected records to
 * AmazonManager, either to send tracking or to retry import, and answer with JSON carrying a
 * success flag and a localized message.
 */
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using MelveVo.Plugin.Marketplace.Amazon.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Controllers;

public class AmazonOrderController : Nop.Web.Areas.Admin.Controllers.BaseAdminController
{
    protected readonly IDateTimeHelper _dateTimeHelper;
    protected readonly ILocalizationService _localizationService;
    protected readonly IOrderService _orderService;
    protected readonly IStoreService _storeService;
    protected readonly AmazonAccountService _accountService;
    protected readonly AmazonManager _amazonManager;
    protected readonly AmazonModelFactory _modelFactory;
    protected readonly AmazonOrderService _amazonOrderService;

    public AmazonOrderController(
        IDateTimeHelper dateTimeHelper,
        ILocalizationService localizationService,
        IOrderService orderService,
        IStoreService storeService,
        AmazonAccountService accountService,
        AmazonManager amazonManager,
        AmazonModelFactory modelFactory,
        AmazonOrderService amazonOrderService)
    {
        _dateTimeHelper = dateTimeHelper;
        _localizationService = localizationService;
        _orderService = orderService;
        _storeService = storeService;
        _accountService = accountService;
        _amazonManager = amazonManager;
        _modelFactory = modelFactory;
        _amazonOrderService = amazonOrderService;
    }

    #region List

    /// <summary>
    /// Every dropdown begins with an "All" item whose value is "0". OrderList passes an id on to
    /// the search only when it is greater than zero, so "All" means no filter.
    /// </summary>
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> List()
    {
        var allText = await _localizationService.GetResourceAsync(AmazonDefaults.ResourceStrings.All);

        var model = new AmazonOrderSearchModel();
        model.SetGridPageSize();
        model.AvailableAccounts.Add(new SelectListItem { Text = allText, Value = "0" });
        foreach (var account in await _accountService.GetAllAccountsAsync())
            model.AvailableAccounts.Add(new SelectListItem
            {
                Text  = AmazonModelFactory.GetAccountDisplayName(account),
                Value = account.Id.ToString()
            });

        // Imported serves only to reach the enum type for ToSelectListAsync. With
        // markCurrentAsSelected false, no status starts out selected. The items are copied into
        // new SelectListItem objects that keep just their text and value.
        model.AvailableImportStatuses = (await AmazonOrderImportStatus.Imported.ToSelectListAsync(markCurrentAsSelected: false, useLocalization: true))
            .Select(item => new SelectListItem { Text = item.Text, Value = item.Value })
            .ToList();
        model.AvailableImportStatuses.Insert(0, new SelectListItem { Text = allText, Value = "0" });

        // The enum entry with value "0" is dropped, so the only "0" in this list is the "All" item
        // inserted next.
        model.AvailableTrackingStatuses = (await AmazonTrackingStatus.Pending.ToSelectListAsync(markCurrentAsSelected: false, useLocalization: true))
            .Where(item => item.Value != "0")
            .Select(item => new SelectListItem { Text = item.Text, Value = item.Value })
            .ToList();
        model.AvailableTrackingStatuses.Insert(0, new SelectListItem { Text = allText, Value = "0" });

        return View($"{AmazonDefaults.AdminViewPath}OrderList.cshtml", model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> OrderList(AmazonOrderSearchModel searchModel)
    {
        // The user's time zone turns the date filters, entered in local time, into UTC bounds.
        var timeZone = await _dateTimeHelper.GetCurrentTimeZoneAsync();

        var records = await _amazonOrderService.SearchAsync(
            accountId: searchModel.AccountId > 0 ? searchModel.AccountId : null,
            importStatusId: searchModel.ImportStatusId > 0 ? searchModel.ImportStatusId : null,
            trackingStatusId: searchModel.TrackingStatusId > 0 ? searchModel.TrackingStatusId : null,
            amazonOrderId: searchModel.AmazonOrderId,
            orderId: searchModel.OrderId > 0 ? searchModel.OrderId : null,
            purchasedFromUtc: searchModel.PurchasedFrom.HasValue ? _dateTimeHelper.ConvertToUtcTime(searchModel.PurchasedFrom.Value, timeZone) : null,
            purchasedToUtc: searchModel.PurchasedTo.HasValue ? _dateTimeHelper.ConvertToUtcTime(searchModel.PurchasedTo.Value, timeZone).AddDays(1) : null,
            pageIndex: searchModel.Page - 1,
            pageSize: searchModel.PageSize);

        // Accounts and stores are loaded whole into dictionaries keyed by id. Each row can then be
        // filled by lookup instead of by a query per record.
        var accounts = (await _accountService.GetAllAccountsAsync()).ToDictionary(account => account.Id);
        var stores = (await _storeService.GetAllStoresAsync()).ToDictionary(store => store.Id, store => store.Name);
        
        // Only records linked to a shop order (OrderId > 0) are looked up. The ids are
        // deduplicated and fetched in one call.
        var orders = (await _orderService.GetOrdersByIdsAsync(records.Where(record => record.OrderId > 0).Select(record => record.OrderId).Distinct().ToArray())).ToDictionary(order => order.Id);

        // PrepareToGridAsync takes the paged records for the grid's paging data and a delegate
        // that builds the row models. SelectAwait runs the asynchronous per-row conversions.
        var model = await new AmazonOrderListModel().PrepareToGridAsync(searchModel, records, () =>
        {
            return records.SelectAwait(async record =>
            {
                // GetValueOrDefault yields null when a record's account id is not among the loaded
                // accounts. In that case AccountName is null, and the "?." on marketplace also
                // tolerates a null marketplace.
                var account = accounts.GetValueOrDefault(record.AccountId);
                var marketplace = AmazonAccountService.GetMarketplace(account);

                return new AmazonOrderModel
                {
                    Id = record.Id,
                    AccountId = record.AccountId,
                    AccountName = account?.Name,
                    AmazonOrderId = record.AmazonOrderId,
                    SellerCentralUrl = marketplace?.GetSellerCentralOrderUrl(record.AmazonOrderId),
                    OrderId = record.OrderId,
                    CustomOrderNumber = orders.GetValueOrDefault(record.OrderId)?.CustomOrderNumber
                        ?? (record.OrderId > 0 ? record.OrderId.ToString() : null),
                    StoreName = stores.GetValueOrDefault(record.StoreId),
                    AmazonStatus = record.AmazonStatus,
                    FulfillmentChannel = record.FulfillmentChannel,
                    PurchaseDate = record.PurchaseDateUtc.HasValue ? await _dateTimeHelper.ConvertToUserTimeAsync(record.PurchaseDateUtc.Value, DateTimeKind.Utc) : null,
                    ImportStatusId = record.ImportStatusId,
                    ImportStatus = await _localizationService.GetLocalizedEnumAsync(record.ImportStatus),
                    TrackingStatusId = record.TrackingStatusId,
                    TrackingStatus = await _localizationService.GetLocalizedEnumAsync(record.TrackingStatus),
                    NextTrackingAttemptOn = record.NextTrackingAttemptOnUtc.HasValue && record.TrackingStatus == AmazonTrackingStatus.Failed
                        ? await _dateTimeHelper.ConvertToUserTimeAsync(record.NextTrackingAttemptOnUtc.Value, DateTimeKind.Utc)
                        : null,
                    LastError = record.LastError,
                    UpdatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(record.UpdatedOnUtc, DateTimeKind.Utc)
                };
            });
        });
                
        return Json(model);
    }

    #endregion

    #region Actions

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> SendTrackingSelected(ICollection<int> selectedIds)
    {
        // A null or empty selection returns a localized message at once and never reaches the
        // manager.
        if (selectedIds is null || !selectedIds.Any())
        {
            var message = await _localizationService.GetResourceAsync("MelveVo.Plugin.Marketplace.Amazon.Common.NoOrdersSelected");
            return Json(new { success = false, message });
        }

        var result = await _amazonManager.SendTrackingNowAsync(selectedIds.ToList());
        // FormatRunResultAsync turns the run result into both the message text and the success
        // flag that go back to the grid.
        var (text, success) = await _modelFactory.FormatRunResultAsync(result, "MelveVo.Plugin.Marketplace.Amazon.Actions.SendTracking.QueueNote");

        return Json(new { success, message = text });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> RetryImportSelected(ICollection<int> selectedIds)
    {
        if (selectedIds is null || !selectedIds.Any())
        {
            var message = await _localizationService.GetResourceAsync("MelveVo.Plugin.Marketplace.Amazon.Common.NoOrdersSelected");
            return Json(new { success = false, message });
        }

        // RetryImportAsync returns a count that fills the placeholder in the success template.
        // This action reports success whenever the selection is not empty.
        var count = await _amazonManager.RetryImportAsync(selectedIds.ToList());

        var template = await _localizationService.GetResourceAsync("MelveVo.Plugin.Marketplace.Amazon.Actions.RetryImport.Success");

        return Json(new { success = true, message = string.Format(template, count) });
    }

    /// <summary>
    /// Unlike SendTrackingSelected, this action receives a shop order id, not an Amazon record id.
    /// It first resolves the matching Amazon record.
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> SendTracking(int orderId)
    {
        var amazonOrder = await _amazonOrderService.GetByOrderIdAsync(orderId);
        // A shop order with no Amazon record gets a "not mapped" message instead of a tracking
        // attempt.
        if (amazonOrder is null)
        {
            var notMappedMessage = await _localizationService.GetResourceAsync("MelveVo.Plugin.Marketplace.Amazon.Actions.SendTracking.NotMapped");
            return Json(new { success = false, message = notMappedMessage });
        }

        // The single record goes through the same SendTrackingNowAsync path as a grid selection,
        // wrapped in a one-element list of its Amazon record id.
        var result =  await _amazonManager.SendTrackingNowAsync(new List<int> { amazonOrder.Id });

        var (text, success) = await _modelFactory.FormatRunResultAsync(result, "MelveVo.Plugin.Marketplace.Amazon.Actions.SendTracking.QueueNote");
        return Json(new { success, message = text });
    }
    #endregion
}
