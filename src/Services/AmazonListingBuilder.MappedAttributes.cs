/*
 * Turns the account's attribute mapping for the listing's product type into Amazon attribute
 * entries on the listing data. Each map is first screened: it is rejected if undefined,
 * plugin-owned, unsupported, overlapping a variation attribute, or a price on a parent. Its values
 * then come from a product field, a fixed value or the product's specification attributes. Those
 * values are split, truncated, filtered, given a unit and serialized into JSON entries, with
 * duplicates dropped. Accepted entries go to MappedAttributes and Sources; each rejection leaves a
 * MappingNotes line and sometimes a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Marketplace.Amazon.Services
{
    public partial class AmazonListingBuilder
    {
        /// <summary>
        /// Adds the attribute values mapped for the listing's product type to the listing data.
        /// </summary>
        private async Task PrepareMappedAttributesAsync(AmazonListingContext context, AmazonListingData data)
        {
            // A null mapping means none is stored for this account and product type. The method
            // stops with a note, so the required-attribute warning at the end is not produced
            // either.
            var mapping = await _attributeMapService.GetMappingAsync(context.Account.Id, data.ProductType);
            if (mapping == null)
            {
                data.MappingNotes.Add($"No attribute mappings are defined for '{data.ProductType}'. Select the required optional attributes.");
                return;
            }

            // An empty Maps does not return, so the required-attribute check at the end can still
            // warn.
            if (!mapping.Maps.Any())
                data.MappingNotes.Add($"Optional attribute mappings are not defined for '{data.ProductType}'.");

            // Specification assignments are loaded lazily by the first map that needs them, then
            // reused by later maps in the same call.
            IList<(int AttributeId, ProductSpecificationAttribute Assignment, SpecificationAttributeOption Option)> productAttributes = null;
            foreach (var (map, valueMaps) in mapping.Maps)
            {
                // A null attribute name is looked up as an empty string, so it ends in the
                // not-defined note instead of passing a null key to the lookup.
                if (!mapping.Attributes.TryGetValue(map.AmazonAttribute ?? string.Empty, out var amazonAttribute))
                {
                    data.MappingNotes.Add($"{map.AmazonAttribute} is not defined for '{data.ProductType}'.");
                    continue;
                }

                // A plugin-filled attribute can be mapped only when AmazonDefaults.IsOverridable
                // allows that name.
                if (amazonAttribute.IsFilledByPlugin && !AmazonDefaults.IsOverridable(amazonAttribute.Name))
                {
                    data.MappingNotes.Add($"{amazonAttribute.Name} is plugin-owned and cannot be overridden.");
                    continue;
                }

                if (!amazonAttribute.IsSupported)
                {
                    data.MappingNotes.Add($"{amazonAttribute.Name} is not supported by this exporter.");
                    continue;
                }

                // Variation attributes, set by the caller before this method runs, take precedence
                // over a mapping with the same name.
                if (data.VariationAttributes.ContainsKey(amazonAttribute.Name))
                {
                    data.MappingNotes.Add($"{amazonAttribute.Name} overlaps a variation theme attribute.");
                    continue;
                }

                // Price and old-price mappings are refused for a parent, which carries no offer.
                if (data.ParentageLevel == AmazonDefaults.ParentageParent
                    && map.ProductField is AmazonProductField.Price or AmazonProductField.OldPrice)
                {
                    data.MappingNotes.Add($"{amazonAttribute.Name} is not exported for a variation parent.");
                    continue;
                }

                string unit = null;
                List<(string RawValue, string DisplayText)> values = [];
                string source;

                // Values come from one of three sources, checked in order: a product field when
                // one is set, a fixed value when no specification attribute is chosen, and
                // otherwise the product's specification attributes.
                if (map.ProductField != AmazonProductField.None)
                {
                    var fieldValue = await GetProductFieldValuesAsync(context, amazonAttribute, map.ProductField);
                    values = fieldValue.Values;
                    unit = fieldValue.Unit;
                    source = fieldValue.Source;
                    // A field warning drops the whole attribute and is recorded both as a warning
                    // and as a note.
                    if (!string.IsNullOrEmpty(fieldValue.Warning))
                    {
                        data.Warnings.Add($"{amazonAttribute.Name}: {fieldValue.Warning}");
                        data.MappingNotes.Add($"{amazonAttribute.Name} <= {source}, {fieldValue.Warning}");
                        continue;
                    }
                }
                else if (map.SpecificationAttributeId == 0)
                {
                    source = "Fixed value";
                    // A null FixedValue still enters the list, but the blank filter below removes
                    // it, which ends in a no-value note.
                    values.Add((map.FixedValue, $"\"{map.FixedValue}\""));
                }
                else
                {
                    var specificationAttribute = await _specificationAttributeService.GetSpecificationAttributeByIdAsync(map.SpecificationAttributeId);
                    // A specification attribute that cannot be loaded only changes the label;
                    // values are still looked up by its id.
                    source = $"specification attribute '{specificationAttribute?.Name ?? "Specification Attribute"}' (ID {map.SpecificationAttributeId})";
                    if (productAttributes == null)
                    {
                        productAttributes = new List<(int AttributeId, ProductSpecificationAttribute Assignment, SpecificationAttributeOption Option)>();
                        var assignments = await _specificationAttributeService.GetProductSpecificationAttributesAsync(context.Product.Id);
                        foreach (var assignment in assignments)
                        {
                            var assignedOption = await _specificationAttributeService.GetSpecificationAttributeOptionByIdAsync(assignment.SpecificationAttributeOptionId);
                            // Assignments whose option cannot be loaded are dropped. Each tuple is
                            // keyed on the option's SpecificationAttributeId so that later maps
                            // can filter by attribute.
                            if (assignedOption != null)
                                productAttributes.Add((assignedOption.SpecificationAttributeId, assignment, assignedOption));
                        }
                    }

                    // Localization applies only with a positive language id, a language-tagged
                    // attribute and no allowed-value list. Attributes with allowed values
                    // therefore keep the untranslated text.
                    var useLocalization = context.LanguageId > 0 && amazonAttribute.HasLanguageTag
                        && !amazonAttribute.AllowedValues.Any();
                    var isBulletPoint = string.Equals(amazonAttribute.Name, AmazonDefaults.BulletPointProperty,
                        StringComparison.InvariantCultureIgnoreCase);
                    foreach (var (_, productAttribute, option) in productAttributes
                        .Where(item => item.AttributeId == map.SpecificationAttributeId))
                    {
                        // A non-option assignment contributes its custom value. An option
                        // assignment uses the value map first and falls back to the option name.
                        if (productAttribute.AttributeType != SpecificationAttributeType.Option)
                        {
                            string value;
                            if (!useLocalization)
                            {
                                value = productAttribute.CustomValue;
                            }
                            else
                            {
                                value = await _localizationService.GetLocalizedAsync(productAttribute,
                                    attr => attr.CustomValue,
                                    context.LanguageId,
                                    returnDefaultValue: true,
                                    ensureTwoPublishedLanguages: true);
                            }

                            // StripHtml keeps line breaks only for bullet points, so the split
                            // further down can turn each line into its own value.
                            var text = StripHtml(value, isBulletPoint);
                            values.Add((text, $"\"{text}\""));
                        }
                        else if (valueMaps.TryGetValue(option.Id, out var amazonValue))
                        {
                            // A value-map hit sends the Amazon value, while the display text shows
                            // the option name next to it.
                            values.Add((amazonValue, $"\"{option.Name}\"=\"{amazonValue}\""));
                        }
                        else
                        {
                            string optionName;
                            if (!useLocalization)
                            {
                                optionName = option.Name;
                            }
                            else
                            {
                                optionName = await _localizationService.GetLocalizedAsync(option,
                                    attr => attr.Name,
                                    context.LanguageId,
                                    returnDefaultValue: true,
                                    ensureTwoPublishedLanguages: true);
                            }
                            values.Add((optionName, $"\"{optionName}\""));
                        }
                    }
                }

                // For bullet points, a raw value "Soft\n\nWarm " becomes the two values "Soft" and
                // "Warm": empty lines are removed and each line is trimmed.
                if (string.Equals(amazonAttribute.Name, AmazonDefaults.BulletPointProperty, StringComparison.InvariantCultureIgnoreCase))
                    values = values
                        .SelectMany(item => item.RawValue?.Contains('\n') == true
                            ? item.RawValue.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                                .Select(line => (line, $"\"{line}\""))
                            : [item])
                        .ToList();

                // The name is lowercased before it is matched against the constants. Any other
                // attribute gets 0, which means no truncation.
                var maxLength = amazonAttribute.Name.ToLowerInvariant() switch
                {
                    AmazonDefaults.ProductDescriptionProperty => AmazonDefaults.MaxDescriptionLength,
                    AmazonDefaults.BulletPointProperty => AmazonDefaults.MaxBulletPointLength,
                    _ => 0
                };
                // Only RawValue is truncated; DisplayText keeps the full text for notes and
                // sources.
                if (maxLength > 0)
                    values = values
                        .Select(item => (Truncate(item.RawValue, maxLength), item.DisplayText))
                        .ToList();
                // Blank values are removed after truncation, so whitespace-only values never reach
                // conversion.
                values = values
                    .Where(item => !string.IsNullOrWhiteSpace(item.RawValue))
                    .ToList();

                if (!values.Any())
                {
                    data.MappingNotes.Add($"{amazonAttribute.Name}: no value was produced by {source}");
                    continue;
                }

                // A product field may already supply a unit. Otherwise a measurable attribute
                // takes the map's trimmed unit, or the single unit Amazon allows. With several
                // allowed units and none mapped, the attribute is skipped.
                if (unit is null && amazonAttribute.HasUnit)
                {
                    unit = !string.IsNullOrWhiteSpace(map.Unit) ? map.Unit.Trim()
                        : amazonAttribute.Units.Count == 1 ? amazonAttribute.Units[0].Value : null;
                    if (string.IsNullOrEmpty(unit))
                    {
                        data.Warnings.Add($"{amazonAttribute.Name}: measurable Amazon attribute is missing a unit.");
                        data.MappingNotes.Add($"{amazonAttribute.Name}: measurable Amazon attribute is missing a unit.");
                        continue;
                    }
                }

                // A unit must match one of the attribute's listed units by exact comparison. An
                // attribute with no unit list accepts any unit.
                if (unit is not null && amazonAttribute.Units.Any()
                    && !amazonAttribute.Units.Any(item => item.Value == unit))
                {
                    var reason = $"Unit '{unit}' is not supported (supported values: {string.Join(", ", amazonAttribute.Units.Select(item => item.Value))})";
                    data.Warnings.Add($"{amazonAttribute.Name}: {reason}");
                    data.MappingNotes.Add($"{amazonAttribute.Name}: {reason}");
                    continue;
                }

                var entries = new JArray();
                var seen = new HashSet<string>();
                // Each value is either parsed into measures or converted to a single value. A
                // warning skips only that value, not the whole attribute.
                foreach (var value in values.Select(item => item.RawValue))
                {
                    JToken mappedValue = null;
                    IList<JToken> measures = null;
                    string warning;
                    if (amazonAttribute.HasMeasures)
                        (measures, warning) = ParseMeasures(amazonAttribute, value);
                    else
                        (mappedValue, warning) = ConvertMappedValue(amazonAttribute, value);
                    if (!string.IsNullOrEmpty(warning))
                    {
                        data.Warnings.Add($"{amazonAttribute.Name}: {warning}");
                        continue;
                    }

                    if (mappedValue is null && measures is null)
                        continue;

                    var entry = CreateMappedEntry(amazonAttribute, mappedValue, measures, unit, data);
                    // Duplicates are detected on the compact JSON of the finished entry, so two
                    // raw values that convert to the same entry count once.
                    if (!seen.Add(entry.ToString(Formatting.None)))
                        continue;

                    // The limit is checked after de-duplication and before adding. With MaxItems 2
                    // and three distinct entries, the third raises one truncation warning and ends
                    // the loop.
                    if (amazonAttribute.MaxItems > 0 && entries.Count >= amazonAttribute.MaxItems)
                    {
                        data.Warnings.Add($"{amazonAttribute.Name}: truncated to {amazonAttribute.MaxItems} mapped items.");
                        break;
                    }

                    entries.Add(entry);
                }

                // The display list also includes values that failed conversion or were
                // de-duplicated, so notes can show more values than were sent.
                var displayValue = string.Join(", ", values.Select(item => item.DisplayText));
                if (entries.Any())
                {
                    data.MappedAttributes[amazonAttribute.Name] = entries;
                    // The first letter of source is capitalized, so "specification attribute ..."
                    // becomes "Specification attribute ...".
                    data.Sources[amazonAttribute.Name] = $"{char.ToUpperInvariant(source[0])}{source[1..]}: {displayValue}";
                    data.MappingNotes.Add($"{amazonAttribute.Name}: {displayValue} from {source} => {entries.ToString(Formatting.None)}");
                }
                else
                {
                    data.MappingNotes.Add($"{amazonAttribute.Name}: {displayValue} from {source}; mapped value could not be serialized.");
                }
            }

            // Parents are skipped here. An attribute counts as covered by either a Sources entry
            // or a mapped value, so fields filled earlier in PrepareListingDataAsync also satisfy
            // the check.
            if (data.ParentageLevel != AmazonDefaults.ParentageParent)
            {
                var unmapped = mapping.Attributes.Values
                    .Where(attribute => attribute.IsRequired && !attribute.IsFilledByPlugin && !data.Sources.ContainsKey(attribute.Name) &&
                        !data.MappedAttributes.ContainsKey(attribute.Name))
                    .Select(attribute => attribute.Name)
                    .ToList();
                if (unmapped.Any())
                    data.Warnings.Add($"Required attributes without mappings for '{data.ProductType}': {string.Join(", ", unmapped)}");
            }
        }
    }
}
