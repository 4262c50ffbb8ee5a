// Stand-in for nopCommerce's Nop.Data.Mapping.INameCompatibility.
namespace Nop.Data.Mapping;

/// <summary>
/// Table and column names that differ from the entity's names
/// </summary>
public partial interface INameCompatibility
{
    /// <summary>
    /// Gets table names by entity type
    /// </summary>
    Dictionary<Type, string> TableNames { get; }

    /// <summary>
    /// Gets column names by entity type and property name
    /// </summary>
    Dictionary<(Type, string), string> ColumnName { get; }
}
