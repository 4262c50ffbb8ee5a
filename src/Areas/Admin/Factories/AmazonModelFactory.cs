using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using MelveVo.Plugin.Marketplace.Amazon.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Catalog;
using Nop.Services.Helpers;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Factories
{
    /// <summary>
    /// Represents the Amazon plugin model factory
    /// </summary>
    public class AmazonModelFactory
    {
        #region Fields

        protected readonly IDateTimeHelper _dateTimeHelper;
        protected readonly ILocalizationService _localizationService;
        protected readonly AmazonAccountService _accountService;

        #endregion

        #region Ctor

        public AmazonModelFactory(
            IDateTimeHelper dateTimeHelper,
            ILocalizationService localizationService,
            AmazonAccountService accountService)
        {
            _dateTimeHelper = dateTimeHelper;
            _localizationService = localizationService;
            _accountService = accountService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the account display name including its marketplace
        /// </summary>
        /// <param name="account">Amazon account</param>
        /// <returns>Display name with marketplace</returns>
        public static string GetAccountDisplayName(AmazonAccount account)
        {
            //append the marketplace to the account name
            var marketplace = AmazonAccountService.GetMarketplace(account);
            return marketplace is null
                ? account.Name
                : $"{account.Name} ({marketplace.DisplayName})";
        }

        /// <summary>
        /// Prepare the available account items
        /// </summary>
        /// <param name="items">List of select list items to add</param>
        /// <param name="accountId">The identifier of the account to select</param>
        /// <returns>Identifier of the selected account</returns>
        public virtual async Task<int> PrepareAccountsAsync(IList<SelectListItem> items, int accountId)
        {
            //get all accounts
            var accounts = await _accountService.GetAllAccountsAsync(false);

            //the provided account may not exist anymore, default to the first account
            if (!accounts.Any(account => account.Id == accountId))
            {
                accountId = (accounts.FirstOrDefault(account => account.Active) ??
                    accounts.FirstOrDefault())?.Id ?? 0;
            }

            var inactive = await _localizationService.GetResourceAsync("Admin.Plugins.MelveVo.Amazon.Account.Inactive");
            foreach (var account in accounts)
            {
                var name = GetAccountDisplayName(account);
                if (!account.Active)
                    name += $" {inactive}";
                items.Add(new SelectListItem(name, account.Id.ToString(), account.Id == accountId));
            }

            return accountId;
        }

        /// <summary>
        /// Prepare the Amazon listing model
        /// </summary>
        /// <param name="listing">Amazon listing</param>
        /// <param name="product">Product; pass null if it is unknown</param>
        /// <param name="marketplace">Amazon marketplace; pass null if it is unknown</param>
        /// <returns>Amazon listing model</returns>
        public virtual async Task<ListingModel> PrepareListingModelAsync(AmazonListing listing, Product product,
            AmazonMarketplaceInfo marketplace)
        {
            var type = listing.IsParent ? "Parent" :
                listing.CombinationId > 0 ? "Combination" : "Product";

            return new ListingModel
            {
                Id = listing.Id,
                AccountId = listing.AccountId,
                ProductId = listing.ProductId,
                ProductName = product?.Name ?? $"#{listing.ProductId}",
                CombinationId = listing.CombinationId,
                IsParent = listing.IsParent,
                Type = await _localizationService
                    .GetResourceAsync($"MelveVo.Amazon.Marketplace.Listing.Type.{type}"),
                Sku = listing.Sku,
                Asin = listing.Asin,
                AsinUrl = string.IsNullOrEmpty(listing.Asin) || marketplace == null
                    ? null
                    : marketplace.GetProductUrl(listing.Asin),
                LinkedByGtin = listing.LinkedByGtin,
                ProductType = listing.ProductType,
                ProductTypeOverride = listing.ProductTypeOverride,
                StatusId = listing.StatusId,
                Status = await _localizationService.GetLocalizedEnumAsync(listing.Status),
                LastPrice = listing.LastPrice is { } price
                    ? $"{price.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)} {marketplace?.CurrencyCode}"
                        .Trim()
                    : null,
                LastQuantity = listing.LastQuantity,
                LastError = listing.LastError,
                LastIssues = listing.LastIssues,
                Attempts = listing.Attempts,
                NextAttemptOn = listing.NextAttemptOnUtc is { } nextAttempt
                    && listing.Status == AmazonListingStatus.Error
                        ? await _dateTimeHelper.ConvertToUserTimeAsync(nextAttempt, System.DateTimeKind.Utc)
                        : null,
                SubmittedOn = listing.SubmittedOnUtc is { } submitted
                    ? await _dateTimeHelper.ConvertToUserTimeAsync(submitted, System.DateTimeKind.Utc)
                    : null,
                LastStatusCheck = listing.LastStatusCheckUtc is { } checkedOn
                    ? await _dateTimeHelper.ConvertToUserTimeAsync(checkedOn, System.DateTimeKind.Utc)
                    : null,
                UpdatedOn = await _dateTimeHelper
                    .ConvertToUserTimeAsync(listing.UpdatedOnUtc, System.DateTimeKind.Utc)
            };
        }

        /// <summary>
        /// Format the result of a manual execution
        /// </summary>
        /// <param name="result">Execution result</param>
        /// <param name="resourceName">Result message resource name</param>
        /// <returns>Result text and success state</returns>
        public virtual async Task<(string Result, bool Success)> FormatRunResultAsync(AmazonRunResult result, string resourceName)
        {
            //the execution was skipped because another one is in progress
            if (result.IsBusy)
            {
                var busy = await _localizationService.GetResourceAsync("Plugins.MelveVo.Amazon.StatusCheck.Busy");
                return (busy, false);
            }

            var message = await _localizationService.GetResourceAsync(resourceName);
            var text = string.Format(message, result.Processed, result.Succeeded, result.Failed, result.Skipped);

            if (result.Errors.Any())
                text += $"{System.Environment.NewLine}{string.Join(System.Environment.NewLine, result.Errors)}";

            return (text, result.Failed == 0 && !result.Errors.Any());
        }

        #endregion
    }
}
