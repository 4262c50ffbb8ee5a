// Stand-in for nopCommerce's Nop.Services.Catalog.IProductAttributeFormatter / ProductAttributeFormatter.
using System.Net;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;

namespace Nop.Services.Catalog;

/// <summary>
/// Product attribute formatter
/// </summary>
public partial interface IProductAttributeFormatter
{
    Task<string> FormatAttributesAsync(Product product, string attributesXml, Customer customer = null, Store store = null,
        string separator = "<br />", bool htmlEncode = true, bool renderPrices = true, bool renderProductAttributes = true,
        bool renderGiftCardAttributes = true, bool allowHyperlinks = true);
}

/// <summary>
/// Formats the chosen attribute values as "Attribute: Value" lines (prices are not rendered)
/// </summary>
public partial class ProductAttributeFormatter : IProductAttributeFormatter
{
    protected readonly IProductAttributeParser _productAttributeParser;
    protected readonly IProductAttributeService _productAttributeService;

    public ProductAttributeFormatter(IProductAttributeParser productAttributeParser, IProductAttributeService productAttributeService)
    {
        _productAttributeParser = productAttributeParser;
        _productAttributeService = productAttributeService;
    }

    public virtual async Task<string> FormatAttributesAsync(Product product, string attributesXml, Customer customer = null, Store store = null,
        string separator = "<br />", bool htmlEncode = true, bool renderPrices = true, bool renderProductAttributes = true,
        bool renderGiftCardAttributes = true, bool allowHyperlinks = true)
    {
        // Returns an empty string at once; nopCommerce's formatter still renders gift card
        // attributes here when renderGiftCardAttributes is set and the product is a gift card.
        if (!renderProductAttributes)
            return string.Empty;

        var lines = new List<string>();
        foreach (var value in await _productAttributeParser.ParseProductAttributeValuesAsync(attributesXml))
        {
            var mapping = await _productAttributeService.GetProductAttributeMappingByIdAsync(value.ProductAttributeMappingId);
            var attribute = mapping == null ? null : await _productAttributeService.GetProductAttributeByIdAsync(mapping.ProductAttributeId);
            var line = $"{attribute?.Name}: {value.Name}";
            lines.Add(htmlEncode ? WebUtility.HtmlEncode(line) : line);
        }

        return string.Join(separator, lines);
    }
}
