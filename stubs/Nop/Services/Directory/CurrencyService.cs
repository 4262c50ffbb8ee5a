// Stand-in for nopCommerce's Nop.Services.Directory.ICurrencyService / CurrencyService (in memory, over IRepository).
using Nop.Core.Domain.Directory;
using Nop.Data;

namespace Nop.Services.Directory;

/// <summary>
/// Currency service
/// </summary>
public partial interface ICurrencyService
{
    Task<Currency> GetCurrencyByIdAsync(int currencyId);
    Task<Currency> GetCurrencyByCodeAsync(string currencyCode);
    Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency);
}

/// <summary>
/// Currency service over the repository; rates are relative to one exchange currency
/// </summary>
public partial class CurrencyService : ICurrencyService
{
    protected readonly CurrencySettings _currencySettings;
    protected readonly IRepository<Currency> _currencyRepository;

    public CurrencyService(CurrencySettings currencySettings, IRepository<Currency> currencyRepository)
    {
        _currencySettings = currencySettings;
        _currencyRepository = currencyRepository;
    }

    public virtual Task<Currency> GetCurrencyByIdAsync(int currencyId) => _currencyRepository.GetByIdAsync(currencyId);

    public virtual Task<Currency> GetCurrencyByCodeAsync(string currencyCode) =>
        Task.FromResult(string.IsNullOrEmpty(currencyCode) ? null : _currencyRepository.Table
            .FirstOrDefault(c => string.Equals(c.CurrencyCode, currencyCode, StringComparison.InvariantCultureIgnoreCase)));

    /// <summary>
    /// Converts an amount in the primary store currency to the target currency
    /// </summary>
    public virtual async Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency)
    {
        var primary = await GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId)
            ?? throw new Exception("Primary store currency cannot be loaded");
        return primary.Id == targetCurrency.Id ? amount : amount / primary.Rate * targetCurrency.Rate;
    }
}
