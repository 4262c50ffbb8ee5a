/*
 * Shapes one attribute-mapping row for the admin page. AttributeMapRowModel pairs an attribute's
 * description and choice lists with its current mapping, and AttributeMapSaveRow carries only the
 * mapping fields back. Both share Name, Source, FixedValue, Unit and Values, so a saved row can be
 * matched to a shown row by Name. The small positional records fill the value and option lists.
 */
using System.Collections.Generic;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

public record AttributeMapRowModel
{
    /// <summary>
    /// Marked non-null only through null!, so whoever builds the row must set it; nothing here
    /// checks.
    /// </summary>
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

    /// <summary>
    /// Collections start empty instead of null, so a row with no choices can be looped over without
    /// a null check.
    /// </summary>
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

public record AttributeMapSaveRow
{
    public string Name { get; set; } = null!;

    public string? Source { get; set; }

    public string? FixedValue { get; set; }

    public string? Unit { get; set; }

    /// <summary>
    /// Unlike the row model's IDictionary, this is a concrete Dictionary, and it starts empty when
    /// no values are given.
    /// </summary>
    public Dictionary<int, string> Values { get; set; } = new Dictionary<int, string>();
}
