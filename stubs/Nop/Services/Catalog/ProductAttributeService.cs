// Stand-in for nopCommerce's Nop.Services.Catalog.IProductAttributeService / ProductAttributeService (in memory, over IRepository).
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Nop.Services.Catalog;

/// <summary>
/// Product attribute service
/// </summary>
public partial interface IProductAttributeService
{
    Task<ProductAttribute> GetProductAttributeByIdAsync(int productAttributeId);
    Task<ProductAttributeMapping> GetProductAttributeMappingByIdAsync(int productAttributeMappingId);
    Task<IList<ProductAttributeCombination>> GetAllProductAttributeCombinationsAsync(int productId);
    Task<ProductAttributeCombination> GetProductAttributeCombinationByIdAsync(int productAttributeCombinationId);
    Task<ProductAttributeCombination> GetProductAttributeCombinationBySkuAsync(string sku);
    Task<IList<ProductAttributeCombinationPicture>> GetProductAttributeCombinationPicturesAsync(int combinationId);
}

/// <summary>
/// Product attribute service over the repositories
/// </summary>
public partial class ProductAttributeService : IProductAttributeService
{
    #region Fields

    protected readonly IRepository<ProductAttribute> _productAttributeRepository;
    protected readonly IRepository<ProductAttributeMapping> _productAttributeMappingRepository;
    protected readonly IRepository<ProductAttributeCombination> _combinationRepository;
    protected readonly IRepository<ProductAttributeCombinationPicture> _combinationPictureRepository;
    protected readonly IRepository<Product> _productRepository;

    #endregion

    #region Ctor

    public ProductAttributeService(IRepository<ProductAttribute> productAttributeRepository,
        IRepository<ProductAttributeMapping> productAttributeMappingRepository,
        IRepository<ProductAttributeCombination> combinationRepository,
        IRepository<ProductAttributeCombinationPicture> combinationPictureRepository,
        IRepository<Product> productRepository)
    {
        _productAttributeRepository = productAttributeRepository;
        _productAttributeMappingRepository = productAttributeMappingRepository;
        _combinationRepository = combinationRepository;
        _combinationPictureRepository = combinationPictureRepository;
        _productRepository = productRepository;
    }

    #endregion

    #region Methods

    public virtual Task<ProductAttribute> GetProductAttributeByIdAsync(int productAttributeId) =>
        _productAttributeRepository.GetByIdAsync(productAttributeId);

    public virtual Task<ProductAttributeMapping> GetProductAttributeMappingByIdAsync(int productAttributeMappingId) =>
        _productAttributeMappingRepository.GetByIdAsync(productAttributeMappingId);

    public virtual Task<IList<ProductAttributeCombination>> GetAllProductAttributeCombinationsAsync(int productId) =>
        Task.FromResult<IList<ProductAttributeCombination>>(_combinationRepository.Table
            .Where(c => c.ProductId == productId).OrderBy(c => c.Id).ToList());

    public virtual Task<ProductAttributeCombination> GetProductAttributeCombinationByIdAsync(int productAttributeCombinationId) =>
        _combinationRepository.GetByIdAsync(productAttributeCombinationId);

    /// <summary>
    /// Gets a combination by SKU (of a product not deleted)
    /// </summary>
    public virtual Task<ProductAttributeCombination> GetProductAttributeCombinationBySkuAsync(string sku)
    {
        // Because this stub trims before the empty check, a SKU of only spaces returns null.
        // nopCommerce checks for empty first and then searches with the trimmed empty string.
        sku = sku?.Trim();
        return Task.FromResult(string.IsNullOrEmpty(sku) ? null : _combinationRepository.Table
            .Where(c => c.Sku == sku && _productRepository.Table.Any(p => p.Id == c.ProductId && !p.Deleted))
            .OrderBy(c => c.Id).FirstOrDefault());
    }

    public virtual Task<IList<ProductAttributeCombinationPicture>> GetProductAttributeCombinationPicturesAsync(int combinationId) =>
        Task.FromResult<IList<ProductAttributeCombinationPicture>>(_combinationPictureRepository.Table
            .Where(p => p.ProductAttributeCombinationId == combinationId).ToList());

    #endregion
}
