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
        if (!widgetZone.Equals(AdminWidgetZones.OrderDetailsBlock) || additionalData is not OrderModel orderModel || orderModel.Id == 0)
            return Content(string.Empty);

        if (!await _permissionService.AuthorizeAsync(AmazonPermissionProvider.ReadOrders))
            return Content(string.Empty);

        var order = await _amazonOrderService.GetByOrderIdAsync(orderModel.Id);
        if (order is null)
            return Content(string.Empty);

        var account = await _accountService.GetAccountByIdAsync(order.AccountId);
        var marketplace = AmazonAccountService.GetMarketplace(account);
        var items = await _amazonOrderService.GetItemsAsync(order.Id);

        var model = new OrderPanelModel
            {
                Id = order.Id,
                OrderId = order.OrderId,
                AccountName = account?.Name,
                MarketplaceName = marketplace?.DisplayName,
                AmazonOrderId = order.AmazonOrderId,
                SellerCentralUrl = marketplace?.GetSellerCentralOrderUrl(order.AmazonOrderId),
                AmazonStatus = order.AmazonStatus,
                FulfillmentChannel = order.FulfillmentChannel,
                ImportStatusId = order.ImportStatusId,
                ImportStatus = await _localizationService.GetLocalizedEnumAsync(order.ImportStatus),
                TrackingStatusId = order.TrackingStatusId,
                TrackingStatus = await _localizationService.GetLocalizedEnumAsync(order.TrackingStatus),
                NextTrackingAttemptOn = order.NextTrackingAttemptOnUtc is { } next
                    && order.TrackingStatus == Domain.AmazonTrackingStatus.Failed
                    ? await _dateTimeHelper.ConvertToUserTimeAsync(next, DateTimeKind.Utc)
                    : null,
                LastError = order.LastError,
                PurchaseDate = order.PurchaseDateUtc is { } purchase
                    ? await _dateTimeHelper.ConvertToUserTimeAsync(purchase, DateTimeKind.Utc)
                    : null,
                PiiDeletedOn = order.PiiDeletedOnUtc is { } deleted
                    ? await _dateTimeHelper.ConvertToUserTimeAsync(deleted, DateTimeKind.Utc)
                    : null,
                Items = string.Join(" | ", items.Select(item =>
                    $"{item.SellerSku} x{item.QuantityShipped}/{item.QuantityOrdered}")),
                CanSendTracking = account?.UploadTracking == true
                    && order.TrackingStatus != Domain.AmazonTrackingStatus.NotApplicable
                    && await _permissionService.AuthorizeAsync(AmazonPermissionProvider.ModifyOrders),
                LogCount = await _logService.CountByOrderAsync(order.OrderId)
            };

        ViewBag.HideOrderBlock =
            await _genericAttributeService.GetAttributeAsync<bool>(await _workContext.GetCurrentCustomerAsync(),
                AmazonDefaults.HideOrderBlock);

        return View("~/Plugins/MelveVo.Plugin.Marketplace.Amazon/Areas/Admin/Views/Order/_OrderPanel.cshtml", model);
    }
}
