// Stand-in for nopCommerce's Nop.Services.Catalog.ISpecificationAttributeService / SpecificationAttributeService (in memory, over IRepository).
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Nop.Services.Catalog;

/// <summary>
/// Specification attribute service
/// </summary>
public partial interface ISpecificationAttributeService
{
    Task<SpecificationAttribute> GetSpecificationAttributeByIdAsync(int specificationAttributeId);
    Task<IList<SpecificationAttribute>> GetAllSpecificationAttributesAsync();
    Task<SpecificationAttributeOption> GetSpecificationAttributeOptionByIdAsync(int specificationAttributeOptionId);
    Task<IList<SpecificationAttributeOption>> GetSpecificationAttributeOptionsBySpecificationAttributeAsync(int specificationAttributeId);
    /// <summary>
    /// The stub takes only the product id. nopCommerce's method also takes option, filtering,
    /// show-on-product-page and group arguments.
    /// </summary>
    Task<IList<ProductSpecificationAttribute>> GetProductSpecificationAttributesAsync(int productId = 0);
}

/// <summary>
/// Specification attribute service over the repositories
/// </summary>
public partial class SpecificationAttributeService : ISpecificationAttributeService
{
    #region Fields

    protected readonly IRepository<SpecificationAttribute> _specificationAttributeRepository;
    protected readonly IRepository<SpecificationAttributeOption> _specificationAttributeOptionRepository;
    protected readonly IRepository<ProductSpecificationAttribute> _productSpecificationAttributeRepository;

    #endregion

    #region Ctor

    public SpecificationAttributeService(IRepository<SpecificationAttribute> specificationAttributeRepository,
        IRepository<SpecificationAttributeOption> specificationAttributeOptionRepository,
        IRepository<ProductSpecificationAttribute> productSpecificationAttributeRepository)
    {
        _specificationAttributeRepository = specificationAttributeRepository;
        _specificationAttributeOptionRepository = specificationAttributeOptionRepository;
        _productSpecificationAttributeRepository = productSpecificationAttributeRepository;
    }

    #endregion

    #region Methods

    public virtual Task<SpecificationAttribute> GetSpecificationAttributeByIdAsync(int specificationAttributeId) =>
        _specificationAttributeRepository.GetByIdAsync(specificationAttributeId);

    public virtual Task<IList<SpecificationAttribute>> GetAllSpecificationAttributesAsync() =>
        Task.FromResult<IList<SpecificationAttribute>>(_specificationAttributeRepository.Table
            .OrderBy(a => a.DisplayOrder).ThenBy(a => a.Id).ToList());

    public virtual Task<SpecificationAttributeOption> GetSpecificationAttributeOptionByIdAsync(int specificationAttributeOptionId) =>
        _specificationAttributeOptionRepository.GetByIdAsync(specificationAttributeOptionId);

    public virtual Task<IList<SpecificationAttributeOption>> GetSpecificationAttributeOptionsBySpecificationAttributeAsync(int specificationAttributeId) =>
        Task.FromResult<IList<SpecificationAttributeOption>>(_specificationAttributeOptionRepository.Table
            .Where(o => o.SpecificationAttributeId == specificationAttributeId)
            .OrderBy(o => o.DisplayOrder).ThenBy(o => o.Id).ToList());

    /// <summary>
    /// Gets the product's specification attributes (all when productId is 0)
    /// </summary>
    public virtual Task<IList<ProductSpecificationAttribute>> GetProductSpecificationAttributesAsync(int productId = 0) =>
        Task.FromResult<IList<ProductSpecificationAttribute>>(_productSpecificationAttributeRepository.Table
            .Where(a => productId == 0 || a.ProductId == productId)
            .OrderBy(a => a.DisplayOrder).ThenBy(a => a.Id).ToList());

    #endregion
}
