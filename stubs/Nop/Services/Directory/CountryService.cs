// Stand-in for nopCommerce's Nop.Services.Directory.ICountryService / CountryService (in memory, over IRepository).
using Nop.Core.Domain.Directory;
using Nop.Data;

namespace Nop.Services.Directory;

/// <summary>
/// Country service
/// </summary>
public partial interface ICountryService
{
    Task<Country> GetCountryByTwoLetterIsoCodeAsync(string twoLetterIsoCode);
}

/// <summary>
/// Country service over the country repository
/// </summary>
public partial class CountryService : ICountryService
{
    protected readonly IRepository<Country> _countryRepository;

    public CountryService(IRepository<Country> countryRepository)
    {
        _countryRepository = countryRepository;
    }

    public virtual Task<Country> GetCountryByTwoLetterIsoCodeAsync(string twoLetterIsoCode) =>
        Task.FromResult(string.IsNullOrEmpty(twoLetterIsoCode) ? null : _countryRepository.Table
            .FirstOrDefault(c => string.Equals(c.TwoLetterIsoCode, twoLetterIsoCode, StringComparison.InvariantCultureIgnoreCase)));
}
