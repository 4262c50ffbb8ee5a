namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// The exchange rate of an order's currency
/// </summary>
public struct ExchangeInfo
{
    public decimal currencyRate;
}
