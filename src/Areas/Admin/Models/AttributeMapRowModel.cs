using System.Collections.Generic;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

/// <summary>
/// Represents an Amazon attribute of a Product Type with its current mapping
/// </summary>
public record AttributeMapRowModel
{
    /// <summary>Amazon attribute name.</summary>
    public string Name { get; set; } = null!;

    public string? Title { get; set; }

    public string? Description { get; set; }

    public string? Group { get; set; }

    public bool Required { get; set; }

    public bool ConditionallyRequired { get; set; }

    public string? ValueType { get; set; }

    public bool Supported { get; set; }

    public bool Filled { get; set; }

    public bool Overridable { get; set; }

    public string? PluginSource { get; set; }

    /// <summary>Dimension parts that make up a measure attribute.</summary>
    public IList<string> MeasureParts { get; set; } = new List<string>();

    public bool HasCurrency { get; set; }

    public bool UnitObject { get; set; }

    public IList<AttributeMapValueModel> ProductFields { get; set; } = new List<AttributeMapValueModel>();

    public bool HasUnit { get; set; }

    public IList<AttributeMapValueModel> Units { get; set; } = new List<AttributeMapValueModel>();

    public IList<AttributeMapValueModel> Allowed { get; set; } = new List<AttributeMapValueModel>();

    public bool AllowsOther { get; set; }

    public int MaxItems { get; set; }

    public string? Source { get; set; }

    public string? FixedValue { get; set; }

    public string? Unit { get; set; }

    public IDictionary<int, string> Values { get; set; } = new Dictionary<int, string>();

    public IList<AttributeMapOptionModel> Options { get; set; } = new List<AttributeMapOptionModel>();
}

public record AttributeMapValueModel(string Value, string Name);

public record AttributeMapOptionModel(int Id, string Name);

/// <summary>
/// Represents an attribute mapping posted back for saving
/// </summary>
public record AttributeMapSaveRow
{
    public string Name { get; set; } = null!;

    public string? Source { get; set; }

    public string? FixedValue { get; set; }

    public string? Unit { get; set; }

    /// <summary>Amazon values by specification attribute option identifier.</summary>
    public Dictionary<int, string> Values { get; set; } = new Dictionary<int, string>();
}
