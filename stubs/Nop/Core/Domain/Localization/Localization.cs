// Stand-in for nopCommerce's Nop.Core.Domain.Localization.Language.
using Nop.Core.Domain.Stores;

namespace Nop.Core.Domain.Localization;

/// <summary>
/// Language
/// </summary>
public partial class Language : BaseEntity, IStoreMappingSupported
{
    /// <summary>
    /// nopCommerce's Language also has Rtl and DefaultCurrencyId, which this stub leaves out.
    /// </summary>
    public string Name { get; set; }
    public string LanguageCulture { get; set; }
    public string UniqueSeoCode { get; set; }
    public bool LimitedToStores { get; set; }
    public bool Published { get; set; }
    public int DisplayOrder { get; set; }
}
