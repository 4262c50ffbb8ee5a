// Stand-in for nopCommerce's Nop.Services.Catalog.ICategoryService / CategoryService (in memory, over IRepository).
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Stores;

namespace Nop.Services.Catalog;

/// <summary>
/// Category service
/// </summary>
public partial interface ICategoryService
{
    Task<Category> GetCategoryByIdAsync(int categoryId);
    Task<IList<Category>> GetAllCategoriesAsync(int storeId = 0, bool showHidden = false);
    Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false);
    Task<string> GetFormattedBreadCrumbAsync(Category category, IList<Category> allCategories = null, string separator = ">>", int languageId = 0);
}

/// <summary>
/// Category service over the repositories
/// </summary>
public partial class CategoryService : ICategoryService
{
    #region Fields

    protected readonly IRepository<Category> _categoryRepository;
    protected readonly IRepository<ProductCategory> _productCategoryRepository;
    protected readonly IStoreMappingService _storeMappingService;

    #endregion

    #region Ctor

    public CategoryService(IRepository<Category> categoryRepository,
        IRepository<ProductCategory> productCategoryRepository,
        IStoreMappingService storeMappingService)
    {
        _categoryRepository = categoryRepository;
        _productCategoryRepository = productCategoryRepository;
        _storeMappingService = storeMappingService;
    }

    #endregion

    #region Methods

    public virtual Task<Category> GetCategoryByIdAsync(int categoryId) => _categoryRepository.GetByIdAsync(categoryId);

    public virtual async Task<IList<Category>> GetAllCategoriesAsync(int storeId = 0, bool showHidden = false)
    {
        var query = _categoryRepository.Table.Where(c => !c.Deleted && (showHidden || c.Published));
        query = await _storeMappingService.ApplyStoreMapping(query, storeId);
        // Sorts flatly by parent id, then display order, then id, with no ACL filter;
        // nopCommerce's CategoryService filters by ACL unless showHidden and returns the list in
        // tree order, each parent followed by its children.
        return query.OrderBy(c => c.ParentCategoryId).ThenBy(c => c.DisplayOrder).ThenBy(c => c.Id).ToList();
    }

    /// <summary>
    /// Gets the product's category mappings (only of published categories unless showHidden)
    /// </summary>
    public virtual Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false) =>
        Task.FromResult<IList<ProductCategory>>(_productCategoryRepository.Table
            .Where(pc => pc.ProductId == productId
                && _categoryRepository.Table.Any(c => c.Id == pc.CategoryId && !c.Deleted && (showHidden || c.Published)))
            .OrderBy(pc => pc.DisplayOrder).ThenBy(pc => pc.Id).ToList());

    /// <summary>
    /// Gets "Parent >> Child" names up from the category
    /// </summary>
    public virtual async Task<string> GetFormattedBreadCrumbAsync(Category category, IList<Category> allCategories = null, string separator = ">>", int languageId = 0)
    {
        var names = new List<string>();
        var visited = new HashSet<int>();
        while (category != null && visited.Add(category.Id))
        {
            // Uses the raw Name and ignores languageId; nopCommerce puts the localized name for
            // that language in the breadcrumb.
            names.Insert(0, category.Name);
            var parentId = category.ParentCategoryId;
            category = allCategories != null ? allCategories.FirstOrDefault(c => c.Id == parentId)
                : parentId > 0 ? await GetCategoryByIdAsync(parentId) : null;
        }

        return string.Join($" {separator} ", names);
    }

    #endregion
}
