// Stand-in for nopCommerce's Nop.Services.Directory.IStateProvinceService / StateProvinceService (in memory, over IRepository).
using Nop.Core.Domain.Directory;
using Nop.Data;

namespace Nop.Services.Directory;

/// <summary>
/// State/province service
/// </summary>
public partial interface IStateProvinceService
{
    Task<StateProvince> GetStateProvinceByAbbreviationAsync(string abbreviation, int? countryId = null);
    Task<IList<StateProvince>> GetStateProvincesByCountryIdAsync(int countryId, int languageId = 0, bool showHidden = false);
}

/// <summary>
/// State/province service over the repository
/// </summary>
public partial class StateProvinceService : IStateProvinceService
{
    protected readonly IRepository<StateProvince> _stateProvinceRepository;

    public StateProvinceService(IRepository<StateProvince> stateProvinceRepository)
    {
        _stateProvinceRepository = stateProvinceRepository;
    }

    public virtual Task<StateProvince> GetStateProvinceByAbbreviationAsync(string abbreviation, int? countryId = null) =>
        Task.FromResult(string.IsNullOrEmpty(abbreviation) ? null : _stateProvinceRepository.Table
            .FirstOrDefault(s => string.Equals(s.Abbreviation, abbreviation, StringComparison.InvariantCultureIgnoreCase)
                && (!countryId.HasValue || s.CountryId == countryId.Value)));

    /// <summary>
    /// languageId is ignored here, while nopCommerce re-sorts states of equal display order by
    /// their localized names when languageId is above zero.
    /// </summary>
    public virtual Task<IList<StateProvince>> GetStateProvincesByCountryIdAsync(int countryId, int languageId = 0, bool showHidden = false) =>
        Task.FromResult<IList<StateProvince>>(_stateProvinceRepository.Table
            .Where(s => s.CountryId == countryId && (showHidden || s.Published))
            .OrderBy(s => s.DisplayOrder).ThenBy(s => s.Name).ToList());
}
