/*
 * Collects product data for an Amazon attribute. It resolves the manufacturer name in a given
 * language. For one attribute it also gathers the product values that fill it (dimensions, price,
 * list price or weight) and returns them with the Amazon unit, a source label and an optional
 * warning. GetProductFieldValuesAsync first checks the attribute with GetProductFields, so a field
 * is read only when it applies to that attribute.
 */
using System.Reflection;
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

public partial class AmazonListingBuilder
{
    private async Task<string> GetManufacturerNameAsync(Product product, int languageId)
    {
        // The manufacturer link with the lowest DisplayOrder is used; a product with no links
        // yields an empty name.
        var productManufacturer = (await _manufacturerService.GetProductManufacturersByProductIdAsync(product.Id, true))
            .OrderBy(item => item.DisplayOrder)
            .FirstOrDefault();
        if (productManufacturer == null)
            return string.Empty;

        var manufacturer = await _manufacturerService.GetManufacturerByIdAsync(productManufacturer.ManufacturerId);
        if (manufacturer == null)
            return string.Empty;

        var name = await _localizationService.GetLocalizedAsync(manufacturer, item => item.Name, languageId, true, true);
        // A null localized name becomes an empty string, so callers never receive null.
        return name?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// A non-null Warning means the field could not be mapped. An empty Values list with a null
    /// Warning means the mapping works but the product has no usable value, for example a weight of
    /// zero.
    /// </summary>
    private async Task<(List<(string RawValue, string DisplayText)> Values, string Unit, string Source, string Warning)> GetProductFieldValuesAsync(AmazonListingContext context, ProductTypeAttributeInfo attribute, AmazonProductField field)
    {
        var product = context.Product;
        var currencyCode = context.Marketplace.CurrencyCode;
        var values = new List<(string, string)>();

        if (!GetProductFields(attribute).Contains(field))
            return (values, null, $"Field {field}", "not required");

        switch (field)
        {
            case AmazonProductField.Dimensions:
            {
                var description = "Use product dimensions: " + string.Join(", ", attribute.MeasureParts) + " values";
                var (dimensionUnit, amazonDimensionUnit) = await GetDimensionUnitAsync();
                if (amazonDimensionUnit == null)
                    return (values, null, description, "Missing Amazon length_unit mapping for unit " + dimensionUnit + " for selected marketplace.");

                // Each measure part is read by reflection as a public instance property whose name
                // matches case-insensitively. A missing property, or one that is not a decimal,
                // counts as 0.
                var measures = attribute.MeasureParts
                    .Select(measurePart => product.GetType().GetProperty(measurePart, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase)?.GetValue(product) as decimal? ?? 0m)
                    .ToList();
                // Every measure must be positive, otherwise nothing is added. With parts Length,
                // Width and Height of 10, 5 and 0, Values stays empty. When all are positive they
                // become a single entry joined by ", ".
                if (measures.All(value => value > 0m))
                {
                    var text = string.Join(", ", measures.Select(FormatNumber));
                    values.Add((text, text + " " + dimensionUnit));
                }
                return (values, amazonDimensionUnit, description, null);
            }
            case AmazonProductField.Price:
            {
                var (price, priceError) = await GetPriceAsync(context.Account, context.Marketplace, product, context.Combination);
                if (!string.IsNullOrEmpty(priceError))
                    return (values, null, "Amazon standard_price", priceError);

                // A missing price error is taken to mean that price has a value.
                values.Add((FormatNumber(price.Value), FormatNumber(price.Value) + " " + currencyCode));
                return (values, null, "Amazon standard_price", null);
            }
            case AmazonProductField.OldPrice:
            {
                var (listPrice, isOldPrice, listPriceError) = await GetListPriceAsync(context.Account, context.Marketplace, product, context.Combination);
                if (!string.IsNullOrEmpty(listPriceError))
                    return (values, null, "Amazon old_price (list_price)", listPriceError);

                // The "(older price)" marker changes only the display text, not the raw value.
                values.Add((FormatNumber(listPrice.Value), FormatNumber(listPrice.Value) + " " + currencyCode + (isOldPrice ? " (older price)" : string.Empty)));
                return (values, null, "Amazon old_price (list_price)", null);
            }
            case AmazonProductField.Weight:
            {
                var (weightUnit, amazonWeightUnit) = await GetWeightUnitAsync();
                if (amazonWeightUnit == null)
                    return (values, null, "Use product weight", "Missing Amazon weight_unit mapping for unit " + weightUnit + " for selected marketplace.");

                // A weight of zero or less adds no value but still returns the unit and no
                // warning.
                if (product.Weight > 0m)
                    values.Add((FormatNumber(product.Weight), FormatNumber(product.Weight) + " " + weightUnit));
                return (values, amazonWeightUnit, "Use product weight", null);
            }
            default:
                return (values, null, $"Field {field}", "not handled");
        }
    }
}
