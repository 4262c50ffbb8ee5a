// Stand-in for nopCommerce's Nop.Services.Localization.ILanguageService / LanguageService (in memory, over IRepository).
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Services.Stores;

namespace Nop.Services.Localization;

/// <summary>
/// Language service
/// </summary>
public partial interface ILanguageService
{
    Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0);
}

/// <summary>
/// Language service over the language repository
/// </summary>
public partial class LanguageService : ILanguageService
{
    protected readonly IRepository<Language> _languageRepository;
    protected readonly IStoreMappingService _storeMappingService;

    public LanguageService(IRepository<Language> languageRepository, IStoreMappingService storeMappingService)
    {
        _languageRepository = languageRepository;
        _storeMappingService = storeMappingService;
    }

    /// <summary>
    /// Gets the languages (published ones unless showHidden; those of the store when storeId is set)
    /// </summary>
    public virtual async Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0)
    {
        var query = _languageRepository.Table.Where(l => showHidden || l.Published);
        query = await _storeMappingService.ApplyStoreMapping(query, storeId);
        return query.OrderBy(l => l.DisplayOrder).ThenBy(l => l.Id).ToList();
    }
}
