namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Product type schema metadata: required attributes and allowed variation themes
/// </summary>
public class ProductTypeSchemaInfo
{
    public IList<string> RequiredAttributes { get; set; } = new List<string>();

    public IList<string> VariationThemes { get; set; } = new List<string>();

    public bool IsAvailable { get; set; }
}
