/*
 * Shows an Amazon order panel on the admin order details page. InvokeAsync returns empty content
 * unless the widget zone is the order details block, the data is an OrderModel with a non-zero Id,
 * the user may read Amazon orders, and an Amazon record is linked to that order. It then loads the
 * account, its marketplace and the order items into an OrderPanelModel, converting stored UTC
 * dates to the user's time. It also reads a per-customer flag that tells the view whether the
 * block is hidden.
 */
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Amazon.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Services.Common;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Components;

public class AmazonOrderPanelViewComponent : NopViewComponent
{
    protected readonly IDateTimeHelper _dateTimeHelper;
    protected readonly IGenericAttributeService _genericAttributeService;
    protected readonly ILocalizationService _localizationService;
    protected readonly IPermissionService _permissionService;
    protected readonly IWorkContext _workContext;
    protected readonly AmazonAccountService _accountService;
    protected readonly AmazonLogService _logService;
    protected readonly AmazonOrderService _amazonOrderService;

    public AmazonOrderPanelViewComponent(IDateTimeHelper dateTimeHelper,
        IGenericAttributeService genericAttributeService,
        ILocalizationService localizationService,
        IPermissionService permissionService,
        IWorkContext workContext,
        AmazonAccountService accountService,
        AmazonLogService logService,
        AmazonOrderService amazonOrderService)
    {
        _dateTimeHelper = dateTimeHelper;
        _genericAttributeService = genericAttributeService;
        _localizationService = localizationService;
        _permissionService = permissionService;
        _workContext = workContext;
        _accountService = accountService;
        _logService = logService;
        _amazonOrderService = amazonOrderService;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // Each check returns empty content rather than an error, so the page renders normally when
        // the panel does not apply. An order Id of zero leaves nothing to look up.
        if (!widgetZone.Equals(AdminWidgetZones.OrderDetailsBlock) || additionalData is not OrderModel orderModel || orderModel.Id == 0)
            return Content(string.Empty);

        if (!await _permissionService.AuthorizeAsync(AmazonPermissionProvider.ReadOrders))
            return Content(string.Empty);

        // A null result means this order has no Amazon record, so no panel is shown.
        var amazonOrder = await _amazonOrderService.GetByOrderIdAsync(orderModel.Id);
        if (amazonOrder is null)
            return Content(string.Empty);

        // The account may be null, which is why the account name, marketplace name and Seller
        // Central URL use null-conditional access and can end up null.
        var account = await _accountService.GetAccountByIdAsync(amazonOrder.AccountId);
        var marketplace = AmazonAccountService.GetMarketplace(account);
        var items = await _amazonOrderService.GetItemsAsync(amazonOrder.Id);

        // NextTrackingAttemptOn is set only when tracking has Failed and a next attempt time
        // exists. Items joins each line as SKU, shipped and ordered quantities. For example, two
        // items give "A1 x1/2 | B7 x0/1", and no items give an empty string. CanSendTracking needs
        // three things: the account uploads tracking, the tracking status is not NotApplicable,
        // and the user may modify orders. Because && short-circuits, the ModifyOrders permission
        // check runs only when the first two conditions hold.
        var model = new OrderPanelModel
            {
                Id = amazonOrder.Id,
                OrderId = amazonOrder.OrderId,
                AccountName = account?.Name,
                MarketplaceName = marketplace?.DisplayName,
                AmazonOrderId = amazonOrder.AmazonOrderId,
                SellerCentralUrl = marketplace?.GetSellerCentralOrderUrl(amazonOrder.AmazonOrderId),
                AmazonStatus = amazonOrder.AmazonStatus,
                FulfillmentChannel = amazonOrder.FulfillmentChannel,
                ImportStatusId = amazonOrder.ImportStatusId,
                ImportStatus = await _localizationService.GetLocalizedEnumAsync(amazonOrder.ImportStatus),
                TrackingStatusId = amazonOrder.TrackingStatusId,
                TrackingStatus = await _localizationService.GetLocalizedEnumAsync(amazonOrder.TrackingStatus),
                NextTrackingAttemptOn = amazonOrder.NextTrackingAttemptOnUtc is { } next
                    && amazonOrder.TrackingStatus == Domain.AmazonTrackingStatus.Failed
                    ? await _dateTimeHelper.ConvertToUserTimeAsync(next, DateTimeKind.Utc)
                    : null,
                LastError = amazonOrder.LastError,
                PurchaseDate = amazonOrder.PurchaseDateUtc is { } purchase
                    ? await _dateTimeHelper.ConvertToUserTimeAsync(purchase, DateTimeKind.Utc)
                    : null,
                PiiDeletedOn = amazonOrder.PiiDeletedOnUtc is { } deleted
                    ? await _dateTimeHelper.ConvertToUserTimeAsync(deleted, DateTimeKind.Utc)
                    : null,
                Items = string.Join(" | ", items.Select(item =>
                    $"{item.SellerSku} x{item.QuantityShipped}/{item.QuantityOrdered}")),
                CanSendTracking = account?.UploadTracking == true
                    && amazonOrder.TrackingStatus != Domain.AmazonTrackingStatus.NotApplicable
                    && await _permissionService.AuthorizeAsync(AmazonPermissionProvider.ModifyOrders),
                LogCount = await _logService.CountByOrderAsync(amazonOrder.OrderId)
            };

        // The flag is a generic attribute stored on the current customer. Each admin user
        // therefore keeps their own choice. The view reads it from ViewBag.
        ViewBag.HideOrderBlock =
            await _genericAttributeService.GetAttributeAsync<bool>(await _workContext.GetCurrentCustomerAsync(),
                AmazonDefaults.HideOrderBlock);

        // The view is addressed by its full path inside the plugin's folder.
        return View("~/Plugins/MelveVo.Plugin.Marketplace.Amazon/Areas/Admin/Views/Order/_OrderPanel.cshtml", model);
    }
}
