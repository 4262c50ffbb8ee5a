/*
 * Serves the admin pages for browsing and removing marketplace log entries. List builds the filter
 * form through PrepareSearchModelAsync, and the grid on that page posts its filters to LogList.
 * LogList converts the user's dates to UTC, runs a paged search, then loads in batches the orders,
 * products, accounts and stores that the page refers to, so each row shows names instead of bare
 * ids. View loads one entry and its related records one at a time, while Delete, DeleteSelected
 * and ClearAll remove entries. Each action requires the plugin-management permission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using MelveVo.Plugin.Marketplace.Amazon.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Areas.Admin.Controllers;


namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Controllers
{
    public class AmazonLogController : BaseAdminController
    {
        #region Fields

        protected readonly IDateTimeHelper _dateTimeHelper;
        protected readonly ILocalizationService _localizationService;
        protected readonly INotificationService _notificationService;
        protected readonly IOrderService _orderService;
        protected readonly IProductService _productService;
        protected readonly IStoreService _storeService;
        protected readonly AmazonAccountService _accountService;
        protected readonly AmazonLogService _logService;

        #endregion

        #region Ctor

        public AmazonLogController(IDateTimeHelper dateTimeHelper,
            ILocalizationService localizationService,
            INotificationService notificationService,
            IOrderService orderService,
            IProductService productService,
            IStoreService storeService,
            AmazonAccountService accountService,
            AmazonLogService logService)
        {
            _dateTimeHelper = dateTimeHelper;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _orderService = orderService;
            _productService = productService;
            _storeService = storeService;
            _accountService = accountService;
            _logService = logService;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Prepare search model
        /// </summary>
        /// <param name="searchModel">Search model</param>
        protected async Task PrepareSearchModelAsync(LogSearchModel searchModel)
        {
            // The same localized "All" text heads every dropdown with an empty value, which
            // LogList's "> 0" checks treat as no filter.
            var allText = await _localizationService.GetResourceAsync("Admin.Common.All");
            searchModel.SetGridPageSize();

            //prepare available accounts
            searchModel.AvailableAccounts.Add(new SelectListItem(allText, string.Empty));
            // Inactive accounts are included so that entries written under accounts that were
            // later deactivated can still be filtered.
            var accounts = await _accountService.GetAllAccountsAsync(activeOnly: false);
            foreach (var account in accounts)
                searchModel.AvailableAccounts.Add(new SelectListItem(AmazonModelFactory.GetAccountDisplayName(account), account.Id.ToString()));

            //prepare available log types
            searchModel.AvailableLogTypes = (await AmazonLogType.Listing.ToSelectListAsync(false)).Select(item => new SelectListItem(item.Text, item.Value)).ToList();
            // The enum member on the line above only selects which enum to list, and false keeps
            // it from being marked as selected. The "All" option is inserted afterwards so that it
            // comes first.
            searchModel.AvailableLogTypes.Insert(0, new SelectListItem(allText, string.Empty));

            //prepare available log levels
            searchModel.AvailableLogLevels = (await AmazonLogLevel.Success.ToSelectListAsync(false)).Select(item => new SelectListItem(item.Text, item.Value)).ToList();
            searchModel.AvailableLogLevels.Insert(0, new SelectListItem(allText, string.Empty));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Ids from the query string that are zero or negative become null, so a link such as
        /// List?orderId=0 opens the unfiltered list instead of filtering on order 0.
        /// </summary>
        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        public async Task<IActionResult> List(int? orderId = null, int? productId = null)
        {
            //prepare model
            var model = new LogSearchModel
            {
                OrderId = orderId > 0 ? orderId : null,
                ProductId = productId > 0 ? productId : null
            };
            await PrepareSearchModelAsync(model);

            // The view is named by full path because the plugin's views are not in the default
            // locations searched by controller name.
            return View("~/Plugins/MelveVo.Plugin.Marketplace.Amazon/Areas/Admin/Views/AmazonLog/List.cshtml", model);
        }

        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        [HttpPost]
        public async Task<IActionResult> LogList(LogSearchModel searchModel)
        {
            // Dates typed into the filter are taken as local to this time zone and are converted
            // to UTC before searching.
            var timeZone = await _dateTimeHelper.GetCurrentTimeZoneAsync();

            var createdFrom = searchModel.CreatedFrom.HasValue
                ? (DateTime?)_dateTimeHelper.ConvertToUtcTime(searchModel.CreatedFrom.Value, timeZone)
                : null;
            // The chosen end date is midnight at the start of that day. Adding one day moves the
            // bound to the start of the next day, so entries made during the chosen day still
            // match.
            var createdTo = searchModel.CreatedTo.HasValue
                ? (DateTime?)_dateTimeHelper.ConvertToUtcTime(searchModel.CreatedTo.Value, timeZone).AddDays(1)
                : null;

            // The grid counts pages from 1 and the service from 0, so page 1 becomes index 0.
            // Filter ids that are not positive are passed as null, meaning no filter.
            var logItems = await _logService.SearchAsync(createdFrom, createdTo,
                searchModel.AccountId > 0 ? searchModel.AccountId : null,
                searchModel.LogTypeId > 0 ? searchModel.LogTypeId : null,
                searchModel.LogLevelId > 0 ? searchModel.LogLevelId : null,
                searchModel.OrderId > 0 ? searchModel.OrderId : null,
                searchModel.ProductId > 0 ? searchModel.ProductId : null,
                searchModel.SearchText, pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);

            // Ids are taken only from the current page and de-duplicated, so one query per entity
            // type replaces a lookup per row. Rows without an order (id 0) are skipped.
            var orderIds = logItems
                .Where(item => item.OrderId > 0)
                .Select(item => item.OrderId)
                .Distinct()
                .ToArray();
            // Orders that no longer exist are simply absent from the dictionary, and their rows
            // use the fallback text below.
            var orders = (await _orderService.GetOrdersByIdsAsync(orderIds)).ToDictionary(order => order.Id);

            var productIds = logItems
                .Where(item => item.ProductId > 0)
                .Select(item => item.ProductId)
                .Distinct()
                .ToArray();
            var products = (await _productService.GetProductsByIdsAsync(productIds)).ToDictionary(product => product.Id);

            // Here accounts map to their plain Name, not the display name used by the filter
            // dropdown and by View.
            var accounts = (await _accountService.GetAllAccountsAsync(activeOnly: false)).ToDictionary(account => account.Id, account => account.Name);

            var stores = (await _storeService.GetAllStoresAsync()).ToDictionary(store => store.Id, store => store.Name);

            // PrepareToGridAsync takes the paged result for its totals and this factory for the
            // row models. The factory awaits localization and time conversion for each row through
            // SelectAwait.
            var model = await new LogListModel().PrepareToGridAsync(searchModel, logItems, () =>
            {
                return logItems.SelectAwait(async logItem =>
                {
                    // GetValueOrDefault yields null for ids missing from the maps. A deleted order
                    // 42 then shows "42", a deleted product 42 shows "ID: 42", and id 0 gives
                    // null. Details is left out of grid rows and is filled only by View.
                    return new LogModel
                    {
                        Id = logItem.Id,
                        AccountName = accounts.GetValueOrDefault(logItem.AccountId),
                        StoreName = stores.GetValueOrDefault(logItem.StoreId),
                        LogTypeId = logItem.LogTypeId,
                        LogType = await _localizationService.GetLocalizedEnumAsync(logItem.LogType),
                        LogLevelId = logItem.LogLevelId,
                        LogLevel = await _localizationService.GetLocalizedEnumAsync(logItem.LogLevel),
                        OrderId = logItem.OrderId,
                        CustomOrderNumber = orders.GetValueOrDefault(logItem.OrderId)?.CustomOrderNumber
                            ?? (logItem.OrderId > 0 ? logItem.OrderId.ToString() : null),
                        ProductId = logItem.ProductId,
                        ProductName = products.GetValueOrDefault(logItem.ProductId)?.Name
                            ?? (logItem.ProductId > 0 ? $"ID: {logItem.ProductId}" : null),
                        Sku = logItem.Sku,
                        Message = logItem.Message,
                        CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(logItem.CreatedOnUtc, DateTimeKind.Utc)
                    };
                });
            });

            // The grid reads this JSON as its data source.
            return Json(model);
        }

        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        public async Task<IActionResult> View(int id)
        {
            var logItem = await _logService.GetByIdAsync(id);
            // An unknown id sends the user back to the list instead of showing an empty page.
            if (logItem == null)
                return RedirectToAction("List");

            // Each related record is fetched only when its id is positive. A record that has since
            // been deleted comes back null and falls back to the id text below.
            var order = logItem.OrderId > 0 ? await _orderService.GetOrderByIdAsync(logItem.OrderId) : null;
            var product = logItem.ProductId > 0 ? await _productService.GetProductByIdAsync(logItem.ProductId) : null;
            var account = logItem.AccountId > 0 ? await _accountService.GetAccountByIdAsync(logItem.AccountId) : null;
            var store = logItem.StoreId > 0 ? await _storeService.GetStoreByIdAsync(logItem.StoreId) : null;

            // Unlike the grid rows, the account here shows the display name from
            // AmazonModelFactory.
            var model = new LogModel
            {
                Id = logItem.Id,
                AccountName = account == null ? null : AmazonModelFactory.GetAccountDisplayName(account),
                StoreName = store?.Name,
                LogTypeId = logItem.LogTypeId,
                LogType = await _localizationService.GetLocalizedEnumAsync(logItem.LogType),
                LogLevelId = logItem.LogLevelId,
                LogLevel = await _localizationService.GetLocalizedEnumAsync(logItem.LogLevel),
                OrderId = logItem.OrderId,
                CustomOrderNumber = order?.CustomOrderNumber ?? (logItem.OrderId > 0 ? logItem.OrderId.ToString() : null),
                ProductId = logItem.ProductId,
                ProductName = product?.Name ?? (logItem.ProductId > 0 ? $"ID: {logItem.ProductId}" : null),
                Sku = logItem.Sku,
                Message = logItem.Message,
                Details = logItem.Details,
                CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(logItem.CreatedOnUtc, DateTimeKind.Utc)
            };

            return View("~/Plugins/MelveVo.Plugin.Marketplace.Amazon/Areas/Admin/Views/AmazonLog/View.cshtml", model);
        }

        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        [HttpPost]
        public async Task<IActionResult> Delete(int id)
        {
            var logItem = await _logService.GetByIdAsync(id);
            // An unknown id deletes nothing and shows no message, but still redirects to the list.
            if (logItem != null)
            {
                await _logService.DeleteAsync(logItem);

                _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("MelveVo.Plugin.Marketplace.Amazon.Logs.Deleted"));
            }

            return RedirectToAction("List");
        }

        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        [HttpPost]
        public async Task<IActionResult> DeleteSelected(ICollection<int> selectedIds)
        {
            // A null or empty selection returns 204 and does not reach the service.
            if (selectedIds?.Any() != true)
                return NoContent();

            // The whole id set is passed in one call to the array overload of DeleteAsync.
            await _logService.DeleteAsync(selectedIds.ToArray());

            return Json(new { Result = true });
        }

        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        [HttpPost]
        public async Task<IActionResult> ClearAll()
        {
            // Removes every log entry regardless of any filters set in the grid.
            await _logService.ClearAsync();
            return Json(new { Result = true });
        }

        #endregion
    }
}
