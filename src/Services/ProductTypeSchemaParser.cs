/*
 * Turns a product type definition JSON schema into an ordered list of ProductTypeAttributeInfo
 * records, one per top-level property. Parse drives the work: it reads the root's properties, its
 * top-level and conditional required lists and its property groups. For each property it hands the
 * item schema to ApplyMeasureAttribute, which decides which sub-property holds the value and which
 * holds the unit. That method calls ApplyFreeformAttribute, which uses ComposeSchemas,
 * DetermineValueType and ExtractValues to derive the value type and enum options. The root JObject
 * is passed to every helper so local $ref pointers can be resolved anywhere in the document, and
 * no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVo.Plugin.Marketplace.Amazon.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Helper methods for working with the Amazon Product Type Definitions API.
/// Static class: usable without instantiating any `AmazonHttpClient`.
/// </summary>
public static class ProductTypeSchemaParser
{
    #region Static Fields

    /// <summary>
    /// Item sub-properties that never become value, unit or measure parts; they also count as
    /// handled when ApplyMeasureAttribute checks that every required sub-property was consumed.
    /// </summary>
    private static readonly string[] SkippedItemProperties = [AmazonDefaults.LanguageTagProperty, AmazonDefaults.MarketplaceIdKey];
    /// <summary>
    /// Preference order for measure parts, matched against the lowercased sub-property name; names
    /// not listed sort after all of these.
    /// </summary>
    private static readonly string[] MeasurePartPriority = ["recommended", "required", "optional", "hadmin"];

    #endregion

    #region Static Methods

    #region Resolution

    /// <summary>
    /// Follows local JSON Pointer references ("#/...") and returns the final target, or the node
    /// itself when it has no usable $ref. At most five hops are followed, so reference cycles
    /// cannot loop forever; a non-local reference or a path that does not resolve ends the walk and
    /// returns the last node reached.
    /// </summary>
    private static JToken ResolveReference(JToken node, JObject root)
    {
        const int maxDepth = 5;
        for (var depth = 0; depth < maxDepth; depth++)
        {
            // A null node or a non-object node is returned unchanged, which callers then reject
            // with their JObject pattern checks.
            if (node is not JObject obj || obj["$ref"]?.Type is not JTokenType.String)
                break;

            var reference = obj["$ref"]!.ToString();
            if (!reference.StartsWith("#/", StringComparison.Ordinal))
                break;

            // Split into path segments (#/$defs/productDetails/properties/items)
            var segments = reference[2..].Split('/');
            // Segments are unescaped as JSON Pointer requires, ~1 before ~0, so "a~01" becomes
            // "a~1" and not "a/".
            JToken? resolved = root;
            foreach (var segment in segments)
                resolved = resolved?[segment.Replace("~1", "/").Replace("~0", "~")];

            // A missing segment leaves resolved null; the walk stops and keeps the last good node
            // instead of returning null.
            if (resolved is null)
                break;

            node = resolved;
        }

        return node;
    }

    /// <summary>Flattens composite schemas from the `anyOf`/`oneOf` branches.</summary>
    private static IList<JObject> ComposeSchemas(JToken node, JObject root)
    {
        var resolved = ResolveReference(node, root);
        // An empty list makes DetermineValueType fall back to boolean and ExtractValues return no
        // options.
        if (resolved is not JObject obj)
            return [];

        // When branches exist, only the resolved branches are returned, not the parent object;
        // non-object branches are dropped, and any anyOf/oneOf nested inside a branch is not
        // expanded.
        var members = (obj["anyOf"] as JArray ?? []).Concat(obj["oneOf"] as JArray ?? []).ToList();
        if (!members.Any())
            return [obj];

        var result = new List<JObject>();
        foreach (var member in members)
            if (ResolveReference(member, root) is JObject memberObj)
                result.Add(memberObj);

        return result;
    }

    #endregion
    #region JSON helpers

    /// <summary>
    /// Picks one type for all branches by fixed priority: number, then boolean (also when no branch
    /// declares a string type), then integer, then string, else boolean. For example integer plus
    /// string gives integer, number plus integer gives number, and a lone array type gives boolean.
    /// Array-form type keywords are ignored.
    /// </summary>
    private static string? DetermineValueType(IList<JObject> schemas)
    {
        var types = schemas
            .Select(schema => schema["type"] is { Type: JTokenType.String } ? schema["type"]!.ToString() : null)
            .Where(type => !string.IsNullOrEmpty(type))
            .ToList();

        if (types.Contains("number"))
            return "number";
        if (types.Contains("boolean") || !types.Any())
            return "boolean";
        if (types.Contains(ProductTypeAttributeInfo.TypeInteger))
            return ProductTypeAttributeInfo.TypeInteger;
        return types.Contains("string") ? "string" : "boolean";
    }

    /// <summary>
    /// Merges the enum values of all branches in first-seen order, dropping empty values and
    /// duplicates by value text. Each name comes from the enumNames entry at the same index and
    /// falls back to the value. Any branch without an enum sets hasOther, so an enum branch plus a
    /// free-text branch yields both options and hasOther true.
    /// </summary>
    private static List<ProductTypeValueOption> ExtractValues(IList<JObject> schemas, out bool hasOther)
    {
        var result = new List<ProductTypeValueOption>();
        hasOther = false;

        foreach (var schema in schemas)
        {
            if (schema["enum"] is not JArray enumValues)
            {
                // No enum → the attribute accepts free text (or another type).
                hasOther = true;
                continue;
            }

            var enumNames = schema["enumNames"] as JArray;
            for (var index = 0; index < enumValues.Count; index++)
            {
                var value = JTokenToString(enumValues[index]);
                if (string.IsNullOrEmpty(value) || result.Any(option => option.Value == value))
                    continue;

                var name = enumNames != null && index < enumNames.Count
                    ? enumNames[index]?.ToString()
                    : null;

                result.Add(new ProductTypeValueOption
                {
                    Value = value,
                    Name = string.IsNullOrWhiteSpace(name) ? value : name
                });
            }
        }

        return result;
    }

    /// <summary>
    /// Booleans map to the plugin's true/false constants, and numbers use invariant culture so 1.5
    /// never renders as "1,5". JSON null maps to null, and any other token becomes its JSON text.
    /// </summary>
    private static string? JTokenToString(JToken? token)
    {
        return token switch
        {
            null => null,
            { Type: JTokenType.Null } => null,
            JValue { Type: JTokenType.String } value => value.Value<string>(),
            { Type: JTokenType.Boolean } => token.Value<bool>() ? AmazonDefaults.Booleans.True : AmazonDefaults.Booleans.False,
            JValue { Type: JTokenType.Integer or JTokenType.Float } value => Convert.ToString(value.Value, System.Globalization.CultureInfo.InvariantCulture),
            _ => token.ToString()
        };
    }

    /// <summary>
    /// Returns the first integer found in maxItems, then in maximum, with negatives clamped to 0;
    /// non-integer values such as 2.5 are skipped, and 0 is also returned when neither key holds an
    /// integer.
    /// </summary>
    private static int ExtractMaxItems(JObject schema)
    {
        foreach (var property in new[] { "maxItems", "maximum" })
        {
            var value = schema[property];
            if (value?.Type == JTokenType.Integer)
                return Math.Max(0, value.Value<int>());
        }

        return 0;
    }

    #endregion
    #region Collection

    /// <summary>
    /// Adds every name listed under required anywhere below node to the caller's set, descending
    /// through allOf, anyOf, oneOf, then and else, but not if. Recursion stops past ten levels to
    /// bound self-referencing schemas, and a null node resolves to null and returns at once.
    /// </summary>
    private static void CollectRequiredNames(JToken? node, JObject root, HashSet<string> names, int depth = 0)
    {
        if (depth > 10)
            return;

        if (ResolveReference(node!, root) is not JObject schema)
            return;

        foreach (var required in schema["required"] as JArray ?? [])
            if (!string.IsNullOrWhiteSpace(required?.ToString()))
                names.Add(required.ToString());

        foreach (var keyword in new[] { "allOf", "anyOf", "oneOf" })
            foreach (var member in schema[keyword] as JArray ?? [])
                CollectRequiredNames(member, root, names, depth + 1);

        CollectRequiredNames(schema["then"], root, names, depth + 1);
        CollectRequiredNames(schema["else"], root, names, depth + 1);
    }

    #endregion
    #region Attribute analysis

    /// <summary>Resolves a free-value property: value type, allowed values and `other` support.</summary>
    private static void ApplyFreeformAttribute(ProductTypeAttributeInfo info, JToken? propertyNode, JObject root)
    {
        var schemas = ComposeSchemas(propertyNode!, root);
        info.ValueType = DetermineValueType(schemas);
        info.AllowedValues = ExtractValues(schemas, out var hasOther);
        info.AllowsOtherValues = hasOther;

        // Boolean attributes never accept other values; when the schema lists none, a Yes/No pair
        // is supplied so a choice always exists.
        if (info.ValueType == "boolean")
        {
            if (!info.AllowedValues.Any())
            {
                info.AllowedValues.Add(new ProductTypeValueOption { Value = AmazonDefaults.Booleans.True, Name = "Yes" });
                info.AllowedValues.Add(new ProductTypeValueOption { Value = AmazonDefaults.Booleans.False, Name = "No" });
            }

            info.AllowsOtherValues = false;
        }
    }

    /// <summary>Resolves a measure attribute (one with a unit): numeric value + unit of measure.</summary>
    private static void ApplyMeasureAttribute(
        ProductTypeAttributeInfo info,
        JObject items,
        JObject itemProperties,
        JObject root)
    {
        // These flags record presence only; the sub-properties themselves are not analysed.
        info.HasLanguageTag = itemProperties[AmazonDefaults.LanguageTagProperty] is not null;
        info.HasMarketplaceId = itemProperties[AmazonDefaults.MarketplaceIdKey] is not null;
        info.HasCurrency = itemProperties[AmazonDefaults.CurrencyProperty] is not null;

        // Required names of the item schema, matched case-insensitively; used to prefer required
        // parts and finally to decide IsSupported.
        var requiredNames = (items["required"] as JArray ?? [])
            .Select(token => token?.ToString())
            .Where(name => !string.IsNullOrEmpty(name))
            .ToList();

        bool NameIsRequired(string name) =>
            requiredNames.Contains(name, StringComparer.InvariantCultureIgnoreCase);

        // Names in this set count as handled; each branch below adds the parts it consumes.
        var skippedNames = new HashSet<string>(SkippedItemProperties, StringComparer.InvariantCultureIgnoreCase);
        if (info.HasCurrency)
            skippedNames.Add(AmazonDefaults.CurrencyProperty);

        var hasValue = itemProperties[AmazonDefaults.ValueProperty] is not null;
        var hasValueWithTax = itemProperties["value_with_tax"] is not null;

        // When both value forms exist, a form required on its own wins. If both or neither are
        // required, a currency sub-property selects value_with_tax and otherwise value is used.
        if (hasValue && hasValueWithTax)
            info.ValuePart = (NameIsRequired(AmazonDefaults.ValueProperty) && !NameIsRequired("value_with_tax")) ? AmazonDefaults.ValueProperty :
                (NameIsRequired("value_with_tax") && !NameIsRequired(AmazonDefaults.ValueProperty)) ? "value_with_tax" :
                info.HasCurrency ? "value_with_tax" : AmazonDefaults.ValueProperty;
        else if (hasValue)
            info.ValuePart = AmazonDefaults.ValueProperty;
        else if (hasValueWithTax)
            info.ValuePart = "value_with_tax";

        // Other sub-properties whose schema has a value property become candidates: those that
        // also have a unit are measure candidates, the rest unit candidates.
        var measureCandidates = new List<(string Name, JObject Properties)>();
        var unitCandidates = new List<(string Name, JObject Properties)>();
        foreach (var property in itemProperties.Properties())
        {
            if (skippedNames.Contains(property.Name))
                continue;

            // These names belong to the value/unit logic and never become candidates.
            if (property.Name is "value" or "value_with_tax" or "unit")
                continue;

            if (ResolveReference(property.Value, root) is not JObject propertySchema)
                continue;

            // A missing properties key resolves to null, so such sub-properties are skipped.
            var propertyProperties = ResolveReference(propertySchema["properties"]!, root) as JObject;
            if (propertyProperties?[AmazonDefaults.ValueProperty] is null)
                continue;

            if (propertyProperties[AmazonDefaults.UnitProperty] is not null)
                measureCandidates.Add((property.Name, propertyProperties));
            else
                unitCandidates.Add((property.Name, propertyProperties));
        }

        // Value-based attribute: the value part sets type and allowed values, and the unit comes
        // from a direct unit sub-property or from one unit candidate; measure candidates are
        // ignored here.
        if (!string.IsNullOrEmpty(info.ValuePart))
        {
            skippedNames.Add(info.ValuePart);
            ApplyFreeformAttribute(info, itemProperties[info.ValuePart], root);

            if (itemProperties[AmazonDefaults.UnitProperty] is not null)
            {
                info.HasUnit = true;
                info.Units = ExtractValues(
                    ComposeSchemas(itemProperties[AmazonDefaults.UnitProperty]!, root),
                    out var _);
                skippedNames.Add(AmazonDefaults.UnitProperty);
            }
            else
            {
                // A required unit candidate is preferred, otherwise the first in schema order; the
                // default tuple has a null Name, meaning no candidate.
                var chosenUnit = unitCandidates.FirstOrDefault(candidate => NameIsRequired(candidate.Name));
                if (chosenUnit.Name is null)
                    chosenUnit = unitCandidates.FirstOrDefault();

                if (chosenUnit.Name is not null)
                {
                    info.HasUnit = true;
                    info.UnitPart = chosenUnit.Name;
                    info.UnitHasLanguageTag = chosenUnit.Properties[AmazonDefaults.LanguageTagProperty] is not null;
                    // Units here come from the enum of the candidate's value sub-property.
                    info.Units = ExtractValues(
                        ComposeSchemas(chosenUnit.Properties[AmazonDefaults.ValueProperty]!, root),
                        out var _);

                    skippedNames.Add(chosenUnit.Name);
                }
            }
        }
        else if (measureCandidates.Any())
        {
            // Measure-only attribute: required measure candidates are kept when any exist;
            // otherwise all candidates are used.
            var measureParts = measureCandidates
                .Where(candidate => NameIsRequired(candidate.Name))
                .ToList();
            if (!measureParts.Any())
                measureParts = measureCandidates;

            // Stable sort by MeasurePartPriority, with unlisted names ranked after all listed ones
            // by original index. E.g. optional, custom, required get ranks 2, 5 and 1, giving
            // required, optional, custom.
            measureParts = measureParts
                .Select((item, index) => (item, index))
                .OrderBy(pair =>
                {
                    var priority = Array.IndexOf(MeasurePartPriority, pair.item.Name.ToLowerInvariant());
                    return priority >= 0 ? priority : MeasurePartPriority.Length + pair.index;
                })
                .Select(pair => pair.item)
                .ToList();

            info.MeasureParts = measureParts
                .Select(item => item.Name)
                .ToList();

            // Only the first part sets the value type and units; its enum values are then
            // discarded, so no value list is offered.
            ApplyFreeformAttribute(info, measureParts[0].Properties[AmazonDefaults.ValueProperty], root);
            info.AllowedValues = new ();
            info.AllowsOtherValues = false;

            info.HasUnit = true;
            info.Units = ExtractValues(
                ComposeSchemas(measureParts[0].Properties[AmazonDefaults.UnitProperty]!, root),
                out var _);

            foreach (var item in measureParts)
            {
                skippedNames.Add(item.Name);
            }
        }

        // Unsupported when neither a value part nor measures were found, or when any required
        // sub-property was neither consumed nor skipped.
        info.IsSupported = (!string.IsNullOrEmpty(info.ValuePart) || info.HasMeasures)
            && requiredNames.All(name => skippedNames.Contains(name!));
    }

    #endregion

    #region Parsing

    /// <summary>
    /// Entry point of the parser; this is where the attributes are interpreted.
    /// </summary>
    public static List<ProductTypeAttributeInfo> Parse(string json)
    {
        // Uses the client's shared serializer settings; the resulting root is passed to every
        // helper for $ref resolution.
        var root = JsonConvert.DeserializeObject<JObject>(json, AmazonHttpClient.SerializerSettings);
        var result = new List<ProductTypeAttributeInfo>();

        if (root?["properties"] is not JObject properties)
            return result;

        var requiredNames = (root["required"] as JArray ?? [])
            .Select(token => token?.ToString())
            .ToHashSet(StringComparer.InvariantCultureIgnoreCase);

        // Names required through the root allOf conditions; they mark only attributes that are not
        // already required outright.
        var conditionalNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        foreach (var groupNode in root["allOf"] as JArray ?? [])
            CollectRequiredNames(groupNode, root, conditionalNames);

        // Maps each property name to its group's display name and a running index across all
        // groups in document order, so the index orders properties, not groups. E.g. group A
        // listing x and y and group B listing z give x 0, y 1 and z 2.
        var groups = new Dictionary<string, (string displayName, int sortIndex)>(StringComparer.InvariantCultureIgnoreCase);
        var groupIndex = 0;
        if (root["propertyGroups"] is JObject groupsObject)
        {
            foreach (var groupProperty in groupsObject.Properties())
            {
                var displayName = groupProperty.Value[AmazonDefaults.Meta.Title]?.ToString();
                foreach (var propertyNameToken in groupProperty.Value["propertyNames"] as JArray ?? [])
                {
                    var propertyName = propertyNameToken?.ToString();
                    // A property listed in several groups keeps its first group.
                    if (!string.IsNullOrEmpty(propertyName) && !groups.ContainsKey(propertyName))
                        groups[propertyName] = (string.IsNullOrWhiteSpace(displayName) ? groupProperty.Name : displayName, groupIndex++);
                }
            }
        }

        foreach (var propertyNode in properties.Properties())
        {
            // Properties whose schema does not resolve to an object are left out of the result.
            if (ResolveReference(propertyNode.Value, root) is not JObject propertySchema)
                continue;

            // Defaults assume an array-valued attribute; ApplyMeasureAttribute overrides the value
            // type when item properties exist.
            var info = new ProductTypeAttributeInfo
            {
                Name = propertyNode.Name,
                Title = propertySchema[AmazonDefaults.Meta.Title]?.ToString() ?? propertyNode.Name,
                Description = propertySchema["description"]?.ToString(),
                Group = groups.TryGetValue(propertyNode.Name, out var group) ? group.displayName : null,
                IsRequired = requiredNames.Contains(propertyNode.Name),
                IsConditionallyRequired = !requiredNames.Contains(propertyNode.Name)
                    && conditionalNames.Contains(propertyNode.Name),
                ValueType = AmazonDefaults.ValueTypes.Array,
                MaxItems = ExtractMaxItems(propertySchema),
                IsFilledByPlugin = AmazonDefaults.IsFilledByPlugin(propertyNode.Name)
            };

            // Added before item analysis, so attributes without item properties still appear with
            // their defaults.
            result.Add(info);

            if (ResolveReference(propertySchema["items"]!, root) is not JObject items)
                continue;

            if (ResolveReference(items["properties"]!, root) is not JObject itemProperties)
                continue;

            ApplyMeasureAttribute(info, items, itemProperties, root);
        }

        var position = result
            .Select((attribute, index) => (attribute.Name, index))
            .ToDictionary(pair => pair.Name, pair => pair.index);

        // Grouped attributes come first by group index; ungrouped ones share int.MaxValue and keep
        // schema order, so an ungrouped w follows x, y and z from the example above.
        return result
            .OrderBy(attribute => groups.TryGetValue(attribute.Name, out var group) ? group.sortIndex : int.MaxValue)
            .ThenBy(attribute => position[attribute.Name])
            .ToList();
    }
    #endregion

    #endregion
}
