// Stand-in for nopCommerce's Nop.Core.Domain.Tax (TaxSettings, TaxDisplayType).
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Tax;

/// <summary>
/// Tax settings
/// </summary>
public partial class TaxSettings : ISettings
{
    public TaxDisplayType TaxDisplayType { get; set; } = TaxDisplayType.IncludingTax;
}

/// <summary>
/// Tax display type
/// </summary>
public enum TaxDisplayType
{
    IncludingTax = 0,
    ExcludingTax = 10
}
