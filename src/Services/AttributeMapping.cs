/*
 * Pairs a product type's attribute definitions with its saved attribute maps.
 */
using System.Collections.Generic;
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Holds product type attributes together with their attribute maps and attribute value maps.
/// </summary>
public class AttributeMapping
{
    /// <summary>
    /// Gets or sets the product type attributes by name.
    /// </summary>
    public IDictionary<string, ProductTypeAttributeInfo> Attributes { get; set; }
    /// <summary>
    /// Gets or sets the saved maps with their value maps (option id → Amazon value).
    /// </summary>
    public IList<(AmazonAttributeMap Map, IDictionary<int, string> Values)> Maps { get; set; }
}
