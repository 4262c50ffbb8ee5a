using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Newtonsoft.Json.Linq;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Catalog;
using Nop.Services.Media;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Builds the Listings Items JSON model.
/// </summary>
public partial class AmazonListingBuilder
{
    protected readonly ICurrencyService _currencyService;
    protected readonly ILanguageService _languageService;
    protected readonly ILocalizationService _localizationService;
    protected readonly IManufacturerService _manufacturerService;
    protected readonly IMeasureService _measureService;
    protected readonly IPictureService _pictureService;
    protected readonly IProductAttributeParser _productAttributeParser;
    protected readonly IProductAttributeService _productAttributeService;
    protected readonly IProductService _productService;
    protected readonly ISpecificationAttributeService _specificationAttributeService;
    protected readonly MeasureSettings _measureSettings;
    protected readonly AmazonAttributeMapService _attributeMapService;

    public AmazonListingBuilder(ICurrencyService currencyService, ILanguageService languageService,
        ILocalizationService localizationService, IManufacturerService manufacturerService,
        IMeasureService measureService, IPictureService pictureService,
        IProductAttributeParser productAttributeParser, IProductAttributeService productAttributeService,
        IProductService productService, ISpecificationAttributeService specificationAttributeService,
        MeasureSettings measureSettings, AmazonAttributeMapService attributeMapService)
    {
        _currencyService = currencyService;
        _languageService = languageService;
        _localizationService = localizationService;
        _manufacturerService = manufacturerService;
        _measureService = measureService;
        _pictureService = pictureService;
        _productAttributeParser = productAttributeParser;
        _productAttributeService = productAttributeService;
        _productService = productService;
        _specificationAttributeService = specificationAttributeService;
        _measureSettings = measureSettings;
        _attributeMapService = attributeMapService;
    }

    protected static JArray Localized(string value, AmazonListingData data) => new(new JObject
    {
        [AmazonDefaults.ValueProperty] = value,
        [AmazonDefaults.LanguageTagProperty] = data.LanguageTag,
        [AmazonDefaults.MarketplaceIdKey] = data.MarketplaceId
    });

    protected static JArray Marketplaced(JToken value, AmazonListingData data) => new(new JObject
    {
        [AmazonDefaults.ValueProperty] = value,
        [AmazonDefaults.MarketplaceIdKey] = data.MarketplaceId
    });

    protected static JArray FulfillmentAvailability(int quantity, int handlingDays) => new(new JObject
    {
        ["fulfillment_channel_code"] = "DEFAULT",
        ["quantity"] = Math.Max(0, quantity),
        ["lead_time_to_ship_max_days"] = Math.Max(1, handlingDays)
    });

    protected static JArray PurchasableOffer(decimal price, string currencyCode, string marketplaceId) => new(new JObject
    {
        ["audience"] = "ALL",
        [AmazonDefaults.CurrencyProperty] = currencyCode,
        [AmazonDefaults.MarketplaceIdKey] = marketplaceId,
        ["our_price"] = new JArray(new JObject
        {
            ["schedule"] = new JArray(new JObject { ["value_with_tax"] = price })
        })
    });

    public static string StripHtml(string html, bool keepLines = false)
    {
        if (string.IsNullOrWhiteSpace(html))
            return string.Empty;

        var value = html;

        if (keepLines)
            value = Regex.Replace(value, @"<br\s*/?>|</p>|</li>|</div>", "\n", RegexOptions.IgnoreCase);

        value = Regex.Replace(value, @"<[^>]+>", " ");

        value = WebUtility.HtmlDecode(value);

        return keepLines
            ? string.Join("\n", value.Split('\n').Select(line => Regex.Replace(line, @"\s+", " ").Trim()).Where(line => line.Length > 0))
            : Regex.Replace(value, @"\s+", " ").Trim();
    }

    /// <summary>
    /// Reads the identifier selected by the product key from the product.
    /// </summary>
    protected static string GetProductKeyValue(ProductKey productKey, Product product)
    {
        var value = productKey switch
        {
            ProductKey.Id => product.Id.ToString(CultureInfo.InvariantCulture),
            ProductKey.Gtin => product.Gtin,
            ProductKey.ManufacturerPartNumber => product.ManufacturerPartNumber,
            _ => product.Sku
        };

        return value?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Combination-level keys come from the combination; keys a combination
    /// does not have yield an empty value.
    /// </summary>
    protected static string GetCombinationKeyValue(ProductKey productKey, ProductAttributeCombination combination)
    {
        var value = productKey switch
        {
            ProductKey.Gtin => combination.Gtin,
            ProductKey.ManufacturerPartNumber => combination.ManufacturerPartNumber,
            ProductKey.Sku => combination.Sku,
            _ => null
        };

        return value?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Classifies a GTIN/EAN/UPC value: 12 digits for UPC, 13 for EAN/GTIN,
    /// 8 for GTIN‑8/EAN‑8, 14 for GTIN‑14. Returns the normalized digits plus
    /// the identifier type and exemption type; null when the value is blank,
    /// not digits or of another length.
    /// </summary>
    public static (string Value, string Type, string ExemptionType)? ClassifyGtin(string gtin)
    {
        if (string.IsNullOrWhiteSpace(gtin))
            return null;

        var digits = new string(gtin.Where(char.IsLetterOrDigit).ToArray());

        if (digits.Length == 0 || !digits.All(char.IsDigit))
            return null;

        return digits.Length switch
        {
            12 => (digits, "upc", "NOT_APPLICABLE"),
            13 => (digits, "ean", "NOT_APPLICABLE"),
            8 => (digits, "gtin", "NOT_APPLICABLE"),
            14 => (digits, "gtin", "NOT_APPLICABLE"),
            _ => null
        };
    }

    /// <summary>
    /// Numeric identifier check that ignores leading zeros, so the same printed
    /// number matches whether one side lost a leading zero or gained one.
    /// </summary>
    public static bool IsSameIdentifier(string first, string second)
    {
        if (string.IsNullOrWhiteSpace(first) || string.IsNullOrWhiteSpace(second))
            return false;

        return string.Equals(first.Trim().TrimStart('0'), second.Trim().TrimStart('0'), StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// The score of a catalog candidate that no ASIN match rule contradicts.
    /// </summary>
    public const int ExactRuleScore = 100;

    /// <summary>
    /// Scores a catalog candidate against the ASIN match rules: ExactRuleScore plus one for each rule
    /// whose values the candidate has, less ExactRuleScore for each rule whose values it lacks.
    /// </summary>
    public static int ScoreCandidate(AmazonAccount account, CatalogItem item, IList<(string Name, IList<string> Values, bool SplitByLine)> rules)
    {
        var score = ExactRuleScore;
        foreach (var rule in rules)
        {
            var values = rule.Values.SelectMany(value => rule.SplitByLine ? value.Split('\n') : [value])
                .Select(value => value.Trim()).Where(value => value.Length > 0).ToList();
            if (values.Any())
                score += AmazonManager.GetCatalogValues(account, item, rule.Name)
                    .Any(found => values.Any(value => AmazonManager.IsSameValue(found, value))) ? 1 : -ExactRuleScore;
        }

        return score;
    }

    /// <summary>
    /// Cuts a text to the maximum length.
    /// </summary>
    public static string Truncate(string text, int maxLength) =>
        text?.Length > maxLength ? text[..maxLength] : text;

    [GeneratedRegex(@"\d+(?:[.,]\d+)?")]
    private static partial Regex NumberRegex();

    /// <summary>
    /// Converts a storefront attribute name into the lowercase underscore token
    /// Amazon uses inside variation themes ("Color" -> "color"). Unknown names
    /// fall back to a normalized variant so a new attribute still produces
    /// valid theme tokens.
    /// </summary>
    public static string MapVariationAttributeName(string nopName)
    {
        var value = (nopName ?? string.Empty).Trim().ToLowerInvariant();

        if (value.Contains("color") || value.Contains("colour"))
            return "color";

        if (value.Contains("material"))
            return "material";

        if (value.Contains("size"))
            return "size";

        if (value.Contains("pattern"))
            return "pattern";

        if (value.Contains("flavor") || value.Contains("flavour"))
            return "flavor";

        if (value.Contains("style"))
            return "style";

        var normalized = Regex.Replace(value, @"[^a-z0-9]+", "_").Trim('_');

        return string.IsNullOrWhiteSpace(normalized) ? "size" : normalized;
    }

    /// <summary>
    /// Converts a storefront attribute name into the uppercase variation token
    /// Amazon expects inside the theme name ("Color" -> "COLOR"). Unknown names
    /// fall back to a normalized uppercase variant.
    /// </summary>
    public static string MapThemeToken(string nopName)
    {
        var value = (nopName ?? string.Empty).Trim().ToLowerInvariant();

        if (value.Contains("color") || value.Contains("colour"))
            return "COLOR";

        if (value.Contains("material"))
            return "MATERIAL";

        if (value.Contains("size"))
            return "SIZE";

        if (value.Contains("pattern"))
            return "PATTERN";

        if (value.Contains("flavor") || value.Contains("flavour"))
            return "FLAVOR";

        if (value.Contains("style"))
            return "STYLE";

        var normalized = Regex.Replace(value, @"[^a-z0-9]+", "_").Trim('_').ToUpperInvariant();

        return string.IsNullOrWhiteSpace(normalized) ? "SIZE" : normalized;
    }

    /// <summary>
    /// Picks the variation theme from the parent's attribute set, ordering the
    /// tokens by priority. When the product type's schema declares themes, an
    /// exactly matching declared theme is preferred, then the single declared
    /// theme with the same tokens.
    /// </summary>
    public static string ResolveVariationTheme(IList<string> tokens, IList<string> schemaThemes)
    {
        if (tokens == null || !tokens.Any())
            return string.Empty;

        var priority = new List<string> { "SIZE", "COLOR", "FLAVOR", "SCENT", "PATTERN", "MATERIAL" };

        var ordered = tokens
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(token =>
            {
                var index = priority.IndexOf(token);

                return index >= 0 ? index : int.MaxValue;
            })
            .ToList();

        var candidate = string.Join("_", ordered);

        if (schemaThemes == null || !schemaThemes.Any())
            return candidate;

        var exact = schemaThemes.FirstOrDefault(theme =>
            string.Equals(theme, candidate, StringComparison.OrdinalIgnoreCase)
            || string.Equals(theme, string.Join("/", ordered), StringComparison.OrdinalIgnoreCase));

        if (exact != null)
            return exact;

        var wanted = new HashSet<string>(ordered, StringComparer.OrdinalIgnoreCase);

        var reordered = schemaThemes
            .Where(theme =>
            {
                var parts = theme.Split(['/', '_'], StringSplitOptions.RemoveEmptyEntries)
                    .Where(part => !string.Equals(part, "ASIN", StringComparison.OrdinalIgnoreCase))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();

                return parts.Count == wanted.Count && parts.All(wanted.Contains);
            })
            .ToList();

        return reordered.Count == 1 ? reordered[0] : candidate;
    }

    /// <summary>
    /// Converts an imported storefront value into the typed Listings attribute
    /// value its property expects: closed-list properties go to the matching
    /// allowed_values wire value, boolean/number properties parse to their JSON
    /// type, anything else is plain text. Closed-list values that match nothing
    /// and unparseable numbers/booleans return the reason instead.
    /// </summary>
    public static (JToken Value, string SkipReason) ConvertMappedValue(ProductTypeAttributeInfo attribute, string text)
    {
        text = text?.Trim();

        if (string.IsNullOrEmpty(text))
            return (null, null);

        var option = attribute.AllowedValues.FirstOrDefault(option =>
            string.Equals(option.Value, text, StringComparison.InvariantCultureIgnoreCase))
            ?? attribute.AllowedValues.FirstOrDefault(option =>
            string.Equals(option.Name, text, StringComparison.InvariantCultureIgnoreCase));

        switch (attribute.ValueType)
        {
            case "boolean":
                {
                    var booleanText = option?.Value ?? text.ToLowerInvariant();

                    if (booleanText is "true" or "yes" or "1" or "y" or "on" or "enabled" or "active" or "checked" or "x")
                        return (true, null);

                    if (booleanText is "false" or "no" or "0" or "n" or "off" or "disabled")
                        return (false, null);

                    return (null, $"'{text}' is not a boolean value");
                }

            case "number":
            case ProductTypeAttributeInfo.TypeInteger:
                {
                    var match = Regex.Match(text, @"-?\d+(?:[.,]\d+)?");

                    if (!match.Success
                        || !decimal.TryParse(match.Value.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var number))
                    {
                        return (null, $"'{text}' is not a number");
                    }

                    if (attribute.ValueType == ProductTypeAttributeInfo.TypeInteger)
                    {
                        if (number != decimal.Truncate(number))
                            return (null, $"'{text}' is not a whole number");

                        return ((long)number, null);
                    }

                    return (number, null);
                }
        }

        if (option != null)
            return (option.Value, null);

        if (attribute.HasClosedValues)
            return (null, $"'{text}' matches none of the allowed values");

        return (text, null);
    }

    /// <summary>
    /// Length/Width/Height are scalars on Product (MeasureDimension holds the
    /// unit). The import mapping picks one, identifying it by this accessor.
    /// </summary>
    public static Func<Product, decimal> GetProductDimension(string measurePart)
    {
        return measurePart?.Trim().ToLowerInvariant() switch
        {
            "length" or "depth" => product => product.Length,
            "width" => product => product.Width,
            "height" => product => product.Height,
            _ => null
        };
    }
}
