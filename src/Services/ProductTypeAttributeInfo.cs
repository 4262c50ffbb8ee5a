using Newtonsoft.Json;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// An attribute of a product type schema, as parsed by <see cref="ProductTypeSchemaParser"/>
/// </summary>
public class ProductTypeAttributeInfo
{
    public const string TypeObject = "object";
    public const string TypeArray = "array";
    public const string TypeInteger = "integer";

    public string Name { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    public string Group { get; set; }

    public bool IsRequired { get; set; }

    public bool IsConditionallyRequired { get; set; }

    public string ValueType { get; set; }

    public int MaxItems { get; set; }

    public bool IsFilledByPlugin { get; set; }

    public bool IsSupported { get; set; }

    public bool HasLanguageTag { get; set; }

    public bool HasMarketplaceId { get; set; }

    public bool HasCurrency { get; set; }

    public bool HasUnit { get; set; }

    /// <summary>
    /// Gets or sets the name of the unit object (empty when the unit is a plain property)
    /// </summary>
    public string UnitPart { get; set; }

    public bool UnitHasLanguageTag { get; set; }

    /// <summary>
    /// Gets or sets the name of the value property (value or value_with_tax)
    /// </summary>
    public string ValuePart { get; set; }

    public bool AllowsOtherValues { get; set; }

    /// <summary>
    /// Gets or sets the names of the measure parts (e.g. length, width, height)
    /// </summary>
    public List<string> MeasureParts { get; set; } = new();

    public List<ProductTypeValueOption> AllowedValues { get; set; } = new();

    public List<ProductTypeValueOption> Units { get; set; } = new();

    [JsonIgnore]
    public bool HasMeasures => MeasureParts.Any();

    [JsonIgnore]
    public bool HasUnitObject => !string.IsNullOrEmpty(UnitPart);

    [JsonIgnore]
    public bool HasClosedValues => AllowedValues.Any() && !AllowsOtherValues;
}

/// <summary>
/// An allowed value of a product type attribute
/// </summary>
public class ProductTypeValueOption
{
    public string Value { get; set; }

    public string Name { get; set; }
}
