using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Represents an Amazon account service.
/// </summary>
public class AmazonAccountService
{
    #region Fields

    protected readonly IRepository<AmazonAccount> _accountRepository;
    protected readonly IRepository<AmazonCategoryMap> _categoryMapRepository;
    protected readonly IRepository<AmazonListing> _listingRepository;
    protected readonly IRepository<AmazonOrder> _orderRepository;
    protected readonly IRepository<AmazonOrderItem> _orderItemRepository;
    protected readonly AmazonAttributeMapService _attributeMapService;

    #endregion

    #region Ctor

    public AmazonAccountService(IRepository<AmazonAccount> accountRepository,
        IRepository<AmazonCategoryMap> categoryMapRepository,
        IRepository<AmazonListing> listingRepository,
        IRepository<AmazonOrder> orderRepository,
        IRepository<AmazonOrderItem> orderItemRepository,
        AmazonAttributeMapService attributeMapService)
    {
        _accountRepository = accountRepository;
        _categoryMapRepository = categoryMapRepository;
        _listingRepository = listingRepository;
        _orderRepository = orderRepository;
        _orderItemRepository = orderItemRepository;
        _attributeMapService = attributeMapService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets marketplace descriptor for account.
    /// </summary>
    /// <param name="account">Amazon account.</param>
    /// <returns>Marketplace descriptor.</returns>
    public static AmazonMarketplaceInfo GetMarketplace(AmazonAccount account)
    {
        return AmazonDefaults.GetMarketplace(account?.MarketplaceId);
    }

    /// <summary>
    /// Checks whether account has required credentials.
    /// </summary>
    /// <param name="account">Amazon account.</param>
    /// <returns>True when account has credentials.</returns>
    public static bool HasCredentials(AmazonAccount account)
    {
        if (account == null || GetMarketplace(account) == null)
            return false;

        if (string.IsNullOrWhiteSpace(account.ClientId) || string.IsNullOrWhiteSpace(account.ClientSecret) ||
            string.IsNullOrWhiteSpace(account.RefreshToken))
            return false;

        return account.UseSandbox || !string.IsNullOrWhiteSpace(account.SellerId);
    }

    /// <summary>
    /// Gets all accounts.
    /// </summary>
    /// <param name="activeOnly">Whether to include active records only.</param>
    /// <returns>Accounts.</returns>
    public virtual async Task<IList<AmazonAccount>> GetAllAccountsAsync(bool activeOnly = false)
    {
        var accounts = await _accountRepository.Table
            .OrderBy(account => account.DisplayOrder)
            .ThenBy(account => account.Name)
            .ThenBy(account => account.Id)
            .ToListAsync();

        return activeOnly
            ? accounts.Where(account => account.Active && HasCredentials(account)).ToList()
            : accounts;
    }

    /// <summary>
    /// Gets an account by identifier.
    /// </summary>
    /// <param name="accountId">Account identifier.</param>
    /// <returns>Account.</returns>
    public virtual async Task<AmazonAccount> GetAccountByIdAsync(int accountId)
    {
        return accountId > 0 ? await _accountRepository.GetByIdAsync(accountId) : null;
    }

    /// <summary>
    /// Inserts an account.
    /// </summary>
    /// <param name="account">Account.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public virtual async Task InsertAccountAsync(AmazonAccount account)
    {
        await _accountRepository.InsertAsync(account);
    }

    /// <summary>
    /// Updates an account.
    /// </summary>
    /// <param name="account">Account.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public virtual async Task UpdateAccountAsync(AmazonAccount account)
    {
        account.UpdatedOnUtc = DateTime.UtcNow;
        await _accountRepository.UpdateAsync(account);
    }

    /// <summary>
    /// Deletes an account and its related records.
    /// </summary>
    /// <param name="account">Account.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public virtual async Task DeleteAccountAsync(AmazonAccount account)
    {
        ArgumentNullException.ThrowIfNull(account);

        var accountId = account.Id;

        await _listingRepository.DeleteAsync(listing => listing.AccountId == accountId);
        await _categoryMapRepository.DeleteAsync(map => map.AccountId == accountId);
        await _attributeMapService.DeleteByAccountAsync(accountId);

        var orderIds = await _orderRepository.Table
            .Where(order => order.AccountId == accountId)
            .Select(order => order.Id)
            .ToListAsync();

        foreach (var chunk in orderIds.Chunk(1000))
        {
            await _orderItemRepository.DeleteAsync(item => chunk.Contains(item.AmazonOrderId));
        }

        await _orderRepository.DeleteAsync(order => order.AccountId == accountId);
        await _accountRepository.DeleteAsync(account);
    }

    #endregion
}
