using System.Globalization;
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Newtonsoft.Json.Linq;
using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

public partial class AmazonManager
{
    /// <summary>
    /// Extracts catalog values from the item's attribute structure for the account's marketplace
    /// and returns the flat values for the given attribute path.
    /// </summary>
    internal static IList<string> GetCatalogValues(AmazonAccount account, CatalogItem item, string attribute)
    {
        var (group, path) = ParseAmazonAttribute(attribute);
        if (string.IsNullOrEmpty(group) || item?.Attributes?[group] is not JArray rows)
        {
            return new List<string>();
        }

        var entries = rows.OfType<JObject>()
            .Where(entry => string.Equals(entry.Value<string>(AmazonDefaults.MarketplaceIdKey), account.MarketplaceId, StringComparison.InvariantCultureIgnoreCase))
            .ToList();
        if (!entries.Any())
        {
            entries = rows.OfType<JObject>().Where(entry => entry[AmazonDefaults.MarketplaceIdKey] == null).ToList();
        }

        return entries
            .Select(entry => entry.SelectToken(path) as JValue)
            .Where(value => value?.Value != null)
            .Select(value => Convert.ToString(value.Value, CultureInfo.InvariantCulture)?.Trim())
            .Where(value => !string.IsNullOrEmpty(value))
            .ToList();
    }

    /// <summary>
    /// Collects specification attribute values for the product, keyed by specification attribute name.
    /// For custom-value attributes, HTML is stripped from the custom value.
    /// </summary>
    protected virtual async Task<IDictionary<string, IList<string>>> GetSpecificationValuesAsync(Product product)
    {
        var values = new Dictionary<string, IList<string>>(StringComparer.InvariantCultureIgnoreCase);
        var productAttributes = await _specificationAttributeService.GetProductSpecificationAttributesAsync(product.Id);
        foreach (var productAttribute in productAttributes)
        {
            var option = await _specificationAttributeService.GetSpecificationAttributeOptionByIdAsync(productAttribute.SpecificationAttributeOptionId);
            if (option == null)
            {
                continue;
            }

            var specificationAttribute = await _specificationAttributeService.GetSpecificationAttributeByIdAsync(option.SpecificationAttributeId);
            if (string.IsNullOrWhiteSpace(specificationAttribute?.Name))
            {
                continue;
            }

            var value = productAttribute.AttributeType == SpecificationAttributeType.Option
                ? option.Name
                : AmazonListingBuilder.StripHtml(productAttribute.CustomValue);
            if (string.IsNullOrWhiteSpace(value))
            {
                continue;
            }

            var name = specificationAttribute.Name.Trim();
            if (!values.TryGetValue(name, out var list))
            {
                values[name] = list = new List<string>();
            }

            list.Add(value.Trim());
        }

        return values;
    }

    /// <summary>
    /// Picks the catalog candidate for a listing that the configured match rules single out.
    /// If exactly one candidate matches, it is chosen; otherwise nothing is chosen and a reason
    /// listing the rules and the candidate ASINs is returned.
    /// </summary>
    protected virtual async Task<(CatalogItem Item, string Reason)> ChooseCatalogItemAsync(AmazonListingContext context, string gtin, IList<CatalogItem> items)
    {
        var candidates = items.Where(item => !string.IsNullOrEmpty(item?.Asin)).ToList();
        if (!candidates.Any())
        {
            return (null, null);
        }

        var rules = await GetAsinMatchRulesAsync(context.Product);
        var scored = candidates.Select(item => (Item: item, Score: AmazonListingBuilder.ScoreCandidate(context.Account, item, rules))).ToList();
        var exactWinners = scored.Where(candidate => candidate.Score >= AmazonListingBuilder.ExactRuleScore).ToList();
        if (exactWinners.Count == 1)
        {
            return (exactWinners[0].Item, null);
        }

        var rulesDescription = string.Join(", ", rules.Select(rule => rule.Name + ": " + FormatRuleValues(rule.Values)));
        var candidatesDescription = string.Join("; ", scored.Select(candidate => $"{candidate.Item.Asin}:{candidate.Score}"));

        var message = exactWinners.Count != 0
            ? $"GTIN {gtin} matched {exactWinners.Count} catalog ASINs for rules: {rulesDescription} [{candidatesDescription}]"
            : $"GTIN {gtin} matched no catalog ASIN for rules: {rulesDescription} [{candidatesDescription}]";
        return (null, message + " but could not be chosen confidently");
    }

    /// <summary>
    /// The stored operator-selected catalog ASIN for the listing. Returns null when none is stored.
    /// </summary>
    public virtual async Task<string> GetAsinChoiceAsync(AmazonListing listing)
    {
        if (listing == null || listing.Id == 0 || listing.IsParent)
        {
            return null;
        }

        var value = await _genericAttributeService.GetAttributeAsync<string>(listing, AmazonDefaults.AsinChoiceAttribute);
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
