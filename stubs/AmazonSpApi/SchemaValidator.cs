// Stands in for Amazon's checking of listings against a product type's JSON schema (the subset of JSON Schema that Amazon's product type schemas use).
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace AmazonSpApi;

/// <summary>
/// A problem found in a document: the path of the value and the message
/// </summary>
public record SchemaProblem(string Path, string Message)
{
    /// <summary>
    /// Gets the name of the listing attribute the problem is in
    /// </summary>
    public string Attribute => Path.Split('/')[0];
}

/// <summary>
/// Checks JSON values against product type schemas
/// </summary>
public static class SchemaValidator
{
    /// <summary>
    /// Resolves a local reference ("#/$defs/...")
    /// </summary>
    public static JsonObject Resolve(JsonNode schema, JsonObject root)
    {
        for (var depth = 0; depth < 10 && schema is JsonObject obj && obj["$ref"]?.GetValue<string>() is string reference && reference.StartsWith("#/"); depth++)
        {
            JsonNode target = root;
            foreach (var segment in reference[2..].Split('/'))
                target = target?[segment.Replace("~1", "/").Replace("~0", "~")];
            schema = target;
        }

        return schema as JsonObject;
    }

    /// <summary>
    /// Gets whether the value matches the schema
    /// </summary>
    public static bool Matches(JsonNode value, JsonNode schema, JsonObject root)
    {
        var problems = new List<SchemaProblem>();
        Check(value, schema, root, string.Empty, problems);
        return problems.Count == 0;
    }

    /// <summary>
    /// Checks the value against the schema and adds the problems found
    /// </summary>
    public static void Check(JsonNode value, JsonNode schemaNode, JsonObject root, string path, List<SchemaProblem> problems)
    {
        var schema = Resolve(schemaNode, root);
        if (schema is null)
            return;

        var shown = path.Length == 0 ? "the document" : $"'{path}'";
        if (schema["type"] is JsonNode type && !TypeMatches(value, type))
        {
            problems.Add(new(path, $"{shown} must be of type {type.ToJsonString().Trim('"')}."));
            return;
        }

        if (schema["enum"] is JsonArray allowed && !allowed.Any(option => JsonNode.DeepEquals(option, value)))
            problems.Add(new(path, $"The value '{Text(value)}' of {shown} is not one of the allowed values: {string.Join(", ", allowed.Select(Text))}."));

        switch (value)
        {
            case JsonValue scalar when scalar.GetValueKind() == JsonValueKind.String:
                var text = scalar.GetValue<string>();
                if (schema["minLength"] is JsonNode minLength && text.Length < minLength.GetValue<int>())
                    problems.Add(new(path, $"{shown} must have at least {minLength} characters."));
                if (schema["maxLength"] is JsonNode maxLength && text.Length > maxLength.GetValue<int>())
                    problems.Add(new(path, $"{shown} must have no more than {maxLength} characters."));
                if (schema["pattern"] is JsonNode pattern && !Regex.IsMatch(text, pattern.GetValue<string>()))
                    problems.Add(new(path, $"The value '{text}' of {shown} does not match the expected format."));
                break;

            case JsonValue scalar when scalar.GetValueKind() == JsonValueKind.Number:
                var number = Number(scalar).Value;
                if (Number(schema["minimum"]) is decimal minimum && number < minimum)
                    problems.Add(new(path, $"{shown} must be at least {minimum}."));
                if (Number(schema["maximum"]) is decimal maximum && number > maximum)
                    problems.Add(new(path, $"{shown} must be no more than {maximum}."));
                if (Number(schema["exclusiveMinimum"]) is decimal exclusive && number <= exclusive)
                    problems.Add(new(path, $"{shown} must be greater than {exclusive}."));
                break;

            case JsonArray array:
                if (schema["minItems"] is JsonNode minItems && array.Count < minItems.GetValue<int>())
                    problems.Add(new(path, $"{shown} must have at least {minItems} value(s)."));
                if (schema["maxItems"] is JsonNode maxItems && array.Count > maxItems.GetValue<int>())
                    problems.Add(new(path, $"{shown} allows no more than {maxItems} value(s)."));
                if (schema["items"] is JsonNode items)
                    for (var index = 0; index < array.Count; index++)
                        Check(array[index], items, root, Join(path, index.ToString(CultureInfo.InvariantCulture)), problems);
                if (schema["contains"] is JsonNode contains && !array.Any(item => Matches(item, contains, root)))
                    problems.Add(new(path, $"{shown} has no matching value."));
                break;

            case JsonObject obj:
                var properties = Resolve(schema["properties"], root);
                foreach (var name in (schema["required"] as JsonArray ?? []).Select(node => node.GetValue<string>()))
                    if (!obj.ContainsKey(name) || obj[name] is null || obj[name] is JsonArray { Count: 0 })
                    {
                        var title = Resolve(properties?[name] ?? (path.Length == 0 ? root["properties"]?[name] : null), root)?["title"]?.GetValue<string>() ?? name;
                        problems.Add(new(Join(path, name), path.Length == 0 ? $"'{title}' is required but not supplied." : $"'{title}' ({Join(path, name)}) is required but not supplied."));
                    }
                foreach (var (name, item) in obj)
                {
                    if (properties?[name] is JsonNode propertySchema)
                        Check(item, propertySchema, root, Join(path, name), problems);
                    else if (schema["additionalProperties"] is JsonValue additional && !additional.GetValue<bool>())
                        problems.Add(new(Join(path, name), $"'{Join(path, name)}' is not an allowed property."));
                }
                break;
        }

        foreach (var member in schema["allOf"] as JsonArray ?? [])
            Check(value, member, root, path, problems);

        foreach (var keyword in new[] { "anyOf", "oneOf" })
            if (schema[keyword] is JsonArray alternatives && !alternatives.Any(member => Matches(value, member, root)))
            {
                var first = new List<SchemaProblem>();
                Check(value, alternatives[0], root, path, first);
                problems.Add(new(path, $"{shown} matches none of the allowed forms ({string.Join(" ", first.Select(problem => problem.Message))})"));
            }

        if (schema["not"] is JsonNode not && Matches(value, not, root))
            problems.Add(new(path, $"{shown} has a value that is not allowed."));

        if (schema["if"] is JsonNode condition)
        {
            var branch = Matches(value, condition, root) ? schema["then"] : schema["else"];
            if (branch is not null)
                Check(value, branch, root, path, problems);
        }
    }

    /// <summary>
    /// Gets the number a JSON value holds
    /// </summary>
    public static decimal? Number(JsonNode node) =>
        node is JsonValue value && value.GetValueKind() == JsonValueKind.Number
            ? decimal.Parse(value.ToJsonString(), NumberStyles.Float, CultureInfo.InvariantCulture)
            : null;

    private static string Join(string path, string name) => path.Length == 0 ? name : $"{path}/{name}";

    private static string Text(JsonNode node) => node is JsonValue value && value.GetValueKind() == JsonValueKind.String
        ? value.GetValue<string>()
        : node?.ToJsonString() ?? "null";

    private static bool TypeMatches(JsonNode value, JsonNode type)
    {
        if (type is JsonArray types)
            return types.Any(item => TypeMatches(value, item));

        var kind = value?.GetValueKind() ?? JsonValueKind.Null;
        return type.GetValue<string>() switch
        {
            "object" => kind == JsonValueKind.Object,
            "array" => kind == JsonValueKind.Array,
            "string" => kind == JsonValueKind.String,
            "boolean" => kind is JsonValueKind.True or JsonValueKind.False,
            "number" => kind == JsonValueKind.Number,
            "integer" => kind == JsonValueKind.Number && Number(value) % 1 == 0,
            "null" => kind == JsonValueKind.Null,
            _ => true
        };
    }
}
