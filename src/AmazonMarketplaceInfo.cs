/*
 * Describes one Amazon marketplace; the domain suffix cut from its Seller Central URL feeds the
 * display name and the escaped product and order links, while the currency sets price precision.
 */
using MelveVo.Plugin.Marketplace.Amazon.Domain;

namespace MelveVo.Plugin.Marketplace.Amazon;

public record AmazonMarketplaceInfo(
    string Id,
    string CountryCode,
    string CountryName,
    string SellerCentralUrl,
    AmazonRegion Region,
    string CurrencyCode,
    string LanguageTag)
{
    public string DomainSuffix => SellerCentralUrl["https://sellercentral.amazon.".Length..];

    public string DisplayName => $"{CountryName} (amazon.{DomainSuffix})";

    public int PriceDecimals => CurrencyCode == "JPY" ? 0 : 2;

    public string GetProductUrl(string asin)
        => $"https://www.amazon.{DomainSuffix}/dp/{Uri.EscapeDataString(asin ?? string.Empty)}";

    public string GetSellerCentralOrderUrl(string amazonOrderId)
        => $"https://sellercentral.amazon.{DomainSuffix}/orders-v3/order/{Uri.EscapeDataString(amazonOrderId ?? string.Empty)}";
}
