/*
 * Pairs a product type's attribute definitions with its saved attribute maps in one settable
 * container that has no logic of its own.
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
    /// Both properties have no initializer, so they stay null until a caller assigns them.
    /// </summary>
    public IDictionary<string, ProductTypeAttributeInfo> Attributes { get; set; }
    /// <summary>
    /// Each tuple pairs one saved map with its own value translations, keyed by int.
    /// </summary>
    public IList<(AmazonAttributeMap amazonAttributeMap, IDictionary<int, string> attributeValueMaps)> Maps { get; set; }
}
