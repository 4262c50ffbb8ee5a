using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Assembles the values that are sent to Amazon for a product.
/// </summary>
public partial class AmazonListingBuilder
{
    /// <summary>
    /// Determines, depending on the product data type, which values have to be read for a product.
    /// </summary>
    /// <param name="attribute">The attribute element from the product type definition</param>
    /// <returns>The values of the product entity that are required for the mapping value</returns>
    public static IList<AmazonProductField> GetProductFields(ProductTypeAttributeInfo attribute)
    {
        var fields = new List<AmazonProductField>();

        if (attribute is null || !attribute.IsSupported ||
            (attribute.IsFilledByPlugin && !AmazonDefaults.IsOverridable(attribute.Name)))
            return fields;

        if (attribute.HasMeasures)
        {
            if (attribute.MeasureParts.All(part => GetProductDimension(part) is not null))
                fields.Add(AmazonProductField.Dimensions);
        }
        else if (attribute.HasCurrency)
        {
            fields.Add(AmazonProductField.Price);
            fields.Add(AmazonProductField.OldPrice);
        }
        else if (attribute.HasUnit && !attribute.HasUnitObject &&
                 (!attribute.Units.Any() ||
                  attribute.Units.Any(unit => AmazonDefaults.WeightUnits.Values.Contains(unit.Value, StringComparer.InvariantCultureIgnoreCase))))
            fields.Add(AmazonProductField.Weight);

        return fields;
    }

    /// <summary>
    /// Parses a value and splits it into the individual numbers of the measures.
    /// </summary>
    /// <param name="attribute">The attribute element from the product type definition</param>
    /// <param name="text">The value that is to be split (e.g. "12,5x7x9")</param>
    /// <returns>Either the individual values or an error message</returns>
    public static (IList<JToken> Measures, string Error) ParseMeasures(ProductTypeAttributeInfo attribute, string text)
    {
        var expected = attribute.MeasureParts.Count;
        var numbers = NumberRegex().Matches(text ?? string.Empty)
            .Select(match => decimal.Parse(match.Value.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture))
            .ToList();

        if (numbers.Count != expected)
            return (null, $"'{text}': expected {expected} values ({string.Join("/", attribute.MeasureParts)})");

        var measures = new List<JToken>();

        foreach (var number in numbers)
        {
            if (number <= 0)
                return (null, "'" + text + "': values must be greater than zero");

            if (attribute.ValueType == ProductTypeAttributeInfo.TypeInteger)
            {
                if (number != Math.Truncate(number))
                    return (null, "'" + text + "': values must be whole numbers");

                measures.Add((long)number);
            }
            else
                measures.Add(number);
        }

        return (measures, null);
    }

    /// <summary>
    /// Assembles the value of a regularly mapped attribute.
    /// </summary>
    /// <param name="attribute">The attribute element from the product type definition</param>
    /// <param name="value">The converted value (null for a measures attribute)</param>
    /// <param name="measures">The individual measures in the order of the measures parts (null otherwise)</param>
    /// <param name="unit">The unit (null when the attribute does not support a unit)</param>
    /// <param name="data">The mapped listing data</param>
    /// <returns>The entry of the attribute value</returns>
    public static JObject CreateMappedEntry(ProductTypeAttributeInfo attribute, JToken value, IList<JToken> measures, string unit, AmazonListingData data)
    {
        var entry = new JObject();

        if (attribute.HasMeasures)
        {
            for (var i = 0; i < attribute.MeasureParts.Count; i++)
                entry[attribute.MeasureParts[i]] = new JObject { [AmazonDefaults.ValueProperty] = measures[i], [AmazonDefaults.UnitProperty] = unit };
        }
        else
        {
            entry[string.IsNullOrEmpty(attribute.ValuePart) ? AmazonDefaults.ValueProperty : attribute.ValuePart] = value;

            if (attribute.HasUnit && !string.IsNullOrEmpty(unit))
            {
                if (attribute.HasUnitObject)
                {
                    var unitObject = new JObject { [AmazonDefaults.ValueProperty] = unit };
                    if (attribute.UnitHasLanguageTag)
                        unitObject[AmazonDefaults.LanguageTagProperty] = data.LanguageTag;

                    entry[attribute.UnitPart] = unitObject;
                }
                else
                    entry[AmazonDefaults.UnitProperty] = unit;
            }
        }

        if (attribute.HasCurrency)
            entry[AmazonDefaults.CurrencyProperty] = data.CurrencyCode;

        if (attribute.HasLanguageTag)
            entry[AmazonDefaults.LanguageTagProperty] = data.LanguageTag;

        if (attribute.HasMarketplaceId)
            entry[AmazonDefaults.MarketplaceIdKey] = data.MarketplaceId;

        return entry;
    }

    /// <summary>
    /// Formats a numeric value invariantly for the attribute value.
    /// </summary>
    /// <param name="value">The number</param>
    /// <returns>The formatted number</returns>
    public static string FormatNumber(decimal value) => value.ToString(AmazonDefaults.DecimalFormat, CultureInfo.InvariantCulture);

    /// <summary>
    /// Assembles the attributes of the listing from the mapped values.
    /// </summary>
    /// <param name="data">The mapped listing data</param>
    /// <returns>The attributes of the listing</returns>
    public static JObject BuildAttributes(AmazonListingData data)
    {
        var attributes = new JObject
        {
            [AmazonDefaults.ConditionTypeProperty] = Marketplaced(new JValue(data.ConditionType), data)
        };

        var isChild = data.ParentageLevel == AmazonDefaults.ParentageChild;

        if (data.Requirements == AmazonDefaults.OfferOnlyRequirements)
        {
            attributes[AmazonDefaults.MerchantSuggestedAsinProperty] = Marketplaced(new JValue(data.MerchantSuggestedAsin), data);
        }
        else
        {
            // Relationship -> variantrelationship -> attribute values of the variation dimensions -> variation theme

            if (data.ParentageLevel == AmazonDefaults.ParentageParent)
            {
                attributes[AmazonDefaults.ParentageLevelProperty] = new JArray(new JObject { [AmazonDefaults.ValueProperty] = AmazonDefaults.ParentageParent });
            }
            else if (isChild)
            {
                attributes[AmazonDefaults.ParentageLevelProperty] = new JArray(new JObject { [AmazonDefaults.ValueProperty] = AmazonDefaults.ParentageChild });
                attributes[AmazonDefaults.ChildParentSkuRelationshipProperty] = new JArray(new JObject
                {
                    [AmazonDefaults.RelationshipTypeProperty] = "variation",
                    [AmazonDefaults.ParentSkuProperty] = data.ParentSku
                });

                foreach (var (name, value) in data.VariationAttributes)
                {
                    if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(value))
                        attributes[name] = Localized(value, data);
                }
            }

            if (!string.IsNullOrWhiteSpace(data.ParentageLevel) && !string.IsNullOrWhiteSpace(data.VariationTheme))
                attributes[AmazonDefaults.VariationThemeProperty] = new JArray(new JObject { [AmazonDefaults.NameProperty] = data.VariationTheme });

            if (!string.IsNullOrWhiteSpace(data.ItemName))
                attributes[AmazonDefaults.ItemNameProperty] = Localized(data.ItemName, data);

            if (!string.IsNullOrWhiteSpace(data.Brand))
                attributes[AmazonDefaults.BrandProperty] = Localized(data.Brand, data);

            if (!string.IsNullOrWhiteSpace(data.Manufacturer))
                attributes[AmazonDefaults.ManufacturerProperty] = Localized(data.Manufacturer, data);

            if (!string.IsNullOrWhiteSpace(data.Description))
                attributes[AmazonDefaults.ProductDescriptionProperty] = Localized(data.Description, data);

            if (data.BulletPoints.Any())
                attributes[AmazonDefaults.BulletPointProperty] = new JArray(data.BulletPoints.Select(bullet => (JToken)new JObject
                {
                    [AmazonDefaults.ValueProperty] = bullet,
                    [AmazonDefaults.LanguageTagProperty] = data.LanguageTag,
                    [AmazonDefaults.MarketplaceIdKey] = data.MarketplaceId
                }));

            if (data.ParentageLevel != AmazonDefaults.ParentageParent)
            {
                if (!string.IsNullOrWhiteSpace(data.Gtin))
                    attributes[AmazonDefaults.ExternalProductIdProperty] = new JArray(new JObject
                    {
                        [AmazonDefaults.TypeProperty] = data.GtinType,
                        [AmazonDefaults.ValueProperty] = data.Gtin,
                        [AmazonDefaults.MarketplaceIdKey] = data.MarketplaceId
                    });
                else if (data.IdentifierExemption)
                    attributes[AmazonDefaults.ProductIdentifierExemptionProperty] = Marketplaced(new JValue(true), data);
            }

            if (!string.IsNullOrWhiteSpace(data.MainImageUrl))
                attributes[AmazonDefaults.MainProductImageProperty] = new JArray(new JObject
                {
                    [AmazonDefaults.MediaLocationProperty] = data.MainImageUrl,
                    [AmazonDefaults.MarketplaceIdKey] = data.MarketplaceId
                });

            var image = 1;
            foreach (var url in data.OtherImageUrls.Where(url => !string.IsNullOrWhiteSpace(url)).Take(AmazonDefaults.MaxOtherImages))
                attributes[$"{AmazonDefaults.OtherProductImageProperty}{image++}"] = new JArray(new JObject
                {
                    [AmazonDefaults.MediaLocationProperty] = url,
                    [AmazonDefaults.MarketplaceIdKey] = data.MarketplaceId
                });

            if (!string.IsNullOrWhiteSpace(data.BrowseNodeId))
                attributes[AmazonDefaults.RecommendedBrowseNodesProperty] = Marketplaced(new JValue(data.BrowseNodeId), data);

            foreach (var (name, values) in data.MappedAttributes)
                if (AmazonDefaults.IsOverridable(name) || (!attributes.ContainsKey(name) && !AmazonDefaults.IsFilledByPlugin(name)))
                    attributes[name] = values.DeepClone();
        }

        if (data.ParentageLevel != AmazonDefaults.ParentageParent)
        {
            if (data.Price.HasValue)
                attributes[AmazonDefaults.PurchasableOfferProperty] = PurchasableOffer(data.Price.Value, data.CurrencyCode, data.MarketplaceId);

            if (data.Quantity.HasValue)
                attributes[AmazonDefaults.FulfillmentAvailabilityProperty] = FulfillmentAvailability(data.Quantity.Value, data.HandlingDays);
        }

        return attributes;
    }

    /// <summary>
    /// Assembles the put request of a product.
    /// </summary>
    /// <param name="data">The mapped listing data</param>
    /// <returns>The put request</returns>
    public static ListingsItemPutRequest BuildPutRequest(AmazonListingData data) => new()
    {
        ProductType = data.ProductType,
        Requirements = data.Requirements,
        Attributes = BuildAttributes(data)
    };

    /// <summary>
    /// Computes the change hash of a put request; two attributes of the request are left out of the hash.
    /// </summary>
    /// <param name="request">The put request</param>
    /// <returns>The hash as hexadecimal string</returns>
    public static string ComputeDataHash(ListingsItemPutRequest request)
    {
        var hashed = (JObject)request.Attributes.DeepClone();

        hashed.Remove(AmazonDefaults.PurchasableOfferProperty);
        hashed.Remove(AmazonDefaults.FulfillmentAvailabilityProperty);

        var json = JsonConvert.SerializeObject(new { request.ProductType, request.Requirements, Attributes = hashed }, Formatting.None);

        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(json)));
    }

    /// <summary>
    /// Assembles a partial update for an existing product that only changes the purchasable offer and the fulfillment
    /// availability.
    /// </summary>
    /// <param name="productType">The product type of the product</param>
    /// <param name="marketplace">The marketplace</param>
    /// <param name="price">The new price or null</param>
    /// <param name="quantity">The new quantity or null</param>
    /// <param name="handlingDays">The handling days</param>
    /// <returns>The patch request</returns>
    public static ListingsItemPatchRequest BuildPriceQuantityPatch(string productType, AmazonMarketplaceInfo marketplace, decimal? price, int? quantity, int handlingDays)
    {
        var request = new ListingsItemPatchRequest { ProductType = productType };

        if (price.HasValue)
            request.Patches.Add(new PatchOperation
            {
                Op = "replace",
                Path = $"/attributes/{AmazonDefaults.PurchasableOfferProperty}",
                Value = PurchasableOffer(price.Value, marketplace.CurrencyCode, marketplace.Id)
            });

        if (quantity.HasValue)
            request.Patches.Add(new PatchOperation
            {
                Op = "replace",
                Path = $"/attributes/{AmazonDefaults.FulfillmentAvailabilityProperty}",
                Value = FulfillmentAvailability(quantity.Value, handlingDays)
            });

        return request;
    }

    /// <summary>
    /// Builds the seller SKU of a product or a combination.
    /// </summary>
    /// <param name="account">The selected account</param>
    /// <param name="product">The product</param>
    /// <param name="combination">The combination or null for the main product</param>
    /// <param name="parentSku">The seller SKU of the main product; used as base when the combinations own key is empty</param>
    /// <returns>The seller SKU; an empty string when the product does not provide a key</returns>
    public virtual string GetSellerSku(AmazonAccount account, Product product, ProductAttributeCombination combination = null, string parentSku = null)
    {
        var prefix = account.SkuPrefix?.Trim() ?? string.Empty;

        if (combination is null)
        {
            var value = GetProductKeyValue(account.ProductKey, product);

            return !string.IsNullOrEmpty(value) ? prefix + value : string.Empty;
        }

        var combinationValue = GetCombinationKeyValue(account.ProductKey, combination);
        if (!string.IsNullOrEmpty(combinationValue))
            return prefix + combinationValue;

        // Standard: the combination gets the parent's SKU plus the suffix "-_"+id.
        if (!string.IsNullOrEmpty(parentSku))
            return $"{parentSku}-_{combination.Id}";

        return string.Empty;
    }
}
