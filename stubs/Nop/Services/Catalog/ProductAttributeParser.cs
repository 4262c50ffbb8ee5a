// Stand-in for nopCommerce's Nop.Services.Catalog.IProductAttributeParser / ProductAttributeParser.
using System.Xml.Linq;
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Nop.Services.Catalog;

/// <summary>
/// Product attribute parser
/// </summary>
public partial interface IProductAttributeParser
{
    Task<IList<ProductAttributeValue>> ParseProductAttributeValuesAsync(string attributesXml, int productAttributeMappingId = 0);
}

/// <summary>
/// Reads attributes XML of the form
/// &lt;Attributes&gt;&lt;ProductAttribute ID="mappingId"&gt;&lt;ProductAttributeValue&gt;&lt;Value&gt;valueId&lt;/Value&gt;...
/// </summary>
public partial class ProductAttributeParser : IProductAttributeParser
{
    protected readonly IRepository<ProductAttributeValue> _productAttributeValueRepository;

    public ProductAttributeParser(IRepository<ProductAttributeValue> productAttributeValueRepository)
    {
        _productAttributeValueRepository = productAttributeValueRepository;
    }

    /// <summary>
    /// Gets the attribute values chosen in the XML (text entries are not values and are skipped)
    /// </summary>
    public virtual async Task<IList<ProductAttributeValue>> ParseProductAttributeValuesAsync(string attributesXml, int productAttributeMappingId = 0)
    {
        var values = new List<ProductAttributeValue>();
        if (string.IsNullOrWhiteSpace(attributesXml))
            return values;

        foreach (var attribute in XElement.Parse(attributesXml).Elements("ProductAttribute"))
        {
            if (!int.TryParse((string)attribute.Attribute("ID"), out var mappingId)
                || (productAttributeMappingId > 0 && mappingId != productAttributeMappingId))
                continue;

            // The attribute's control type is not checked, so a text box entry such as "5" counts
            // as a value if a value with id 5 belongs to that mapping; nopCommerce skips mappings
            // whose control takes no values.
            foreach (var element in attribute.Elements("ProductAttributeValue").Elements("Value"))
                if (int.TryParse(element.Value, out var valueId)
                    && await _productAttributeValueRepository.GetByIdAsync(valueId) is { } value
                    && value.ProductAttributeMappingId == mappingId)
                    values.Add(value);
        }

        return values;
    }
}
