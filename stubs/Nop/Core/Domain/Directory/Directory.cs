// Stand-in for nopCommerce's Nop.Core.Domain.Directory (countries, states, currencies, measures and their settings).
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Directory;

/// <summary>
/// Country
/// </summary>
public partial class Country : BaseEntity
{
    public string Name { get; set; }
    public string TwoLetterIsoCode { get; set; }
    public bool Published { get; set; }
    public int DisplayOrder { get; set; }
}

/// <summary>
/// State or province
/// </summary>
public partial class StateProvince : BaseEntity
{
    public int CountryId { get; set; }
    public string Name { get; set; }
    public string Abbreviation { get; set; }
    public bool Published { get; set; }
    public int DisplayOrder { get; set; }
}

/// <summary>
/// Currency
/// </summary>
public partial class Currency : BaseEntity
{
    public string Name { get; set; }
    public string CurrencyCode { get; set; }
    public decimal Rate { get; set; }
    public bool Published { get; set; }
    public int DisplayOrder { get; set; }
}

/// <summary>
/// Dimension measure
/// </summary>
public partial class MeasureDimension : BaseEntity
{
    public string Name { get; set; }
    public string SystemKeyword { get; set; }
}

/// <summary>
/// Weight measure
/// </summary>
public partial class MeasureWeight : BaseEntity
{
    public string Name { get; set; }
    public string SystemKeyword { get; set; }
}

/// <summary>
/// Currency settings
/// </summary>
public partial class CurrencySettings : ISettings
{
    public int PrimaryStoreCurrencyId { get; set; }
}

/// <summary>
/// Measure settings
/// </summary>
public partial class MeasureSettings : ISettings
{
    public int BaseDimensionId { get; set; }

    public int BaseWeightId { get; set; }
}
