// Stand-in for nopCommerce's Nop.Services.Catalog.IProductService / ProductService (in memory, over IRepository).
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Stores;

namespace Nop.Services.Catalog;

/// <summary>
/// Product service
/// </summary>
public partial interface IProductService
{
    Task<Product> GetProductByIdAsync(int productId);
    Task<Product> GetProductBySkuAsync(string sku);
    Task<IList<Product>> GetProductsByIdsAsync(int[] productIds);
    Task InsertProductAsync(Product product);
    Task DeleteProductAsync(Product product);
    /// <summary>
    /// The implementation returns product.StockQuantity whatever the arguments; nopCommerce returns
    /// 0 unless stock is managed per product, and with multiple warehouses it sums warehouse stock,
    /// less reserved quantity when asked.
    /// </summary>
    Task<int> GetTotalStockQuantityAsync(Product product, bool useReservedQuantity = true, int warehouseId = 0);
    Task AdjustInventoryAsync(Product product, int quantityToChange, string attributesXml = "", string message = "");
    Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, IList<int> categoryIds = null,
        int storeId = 0, ProductType? productType = null, string keywords = null, bool showHidden = false);
}

/// <summary>
/// Product service over the product repository
/// </summary>
public partial class ProductService : IProductService
{
    #region Fields

    protected readonly IRepository<Product> _productRepository;
    protected readonly IRepository<ProductCategory> _productCategoryRepository;
    protected readonly IRepository<ProductAttributeCombination> _combinationRepository;
    protected readonly IStoreMappingService _storeMappingService;

    #endregion

    #region Ctor

    public ProductService(IRepository<Product> productRepository,
        IRepository<ProductCategory> productCategoryRepository,
        IRepository<ProductAttributeCombination> combinationRepository,
        IStoreMappingService storeMappingService)
    {
        _productRepository = productRepository;
        _productCategoryRepository = productCategoryRepository;
        _combinationRepository = combinationRepository;
        _storeMappingService = storeMappingService;
    }

    #endregion

    #region Methods

    public virtual Task<Product> GetProductByIdAsync(int productId) => _productRepository.GetByIdAsync(productId);

    public virtual Task<Product> GetProductBySkuAsync(string sku)
    {
        sku = sku?.Trim();
        return Task.FromResult(string.IsNullOrEmpty(sku) ? null
            : _productRepository.Table.Where(p => !p.Deleted && p.Sku == sku).OrderBy(p => p.Id).FirstOrDefault());
    }

    public virtual Task<IList<Product>> GetProductsByIdsAsync(int[] productIds) =>
        Task.FromResult<IList<Product>>(_productRepository.Table.Where(p => productIds.Contains(p.Id)).ToList());

    public virtual Task InsertProductAsync(Product product) => _productRepository.InsertAsync(product);

    /// <summary>
    /// Deletes a product (the repository publishes EntityDeletedEvent)
    /// </summary>
    public virtual Task DeleteProductAsync(Product product) => _productRepository.DeleteAsync(product);

    /// <summary>
    /// Gets the stock quantity (one warehouse: the product's own stock)
    /// </summary>
    public virtual Task<int> GetTotalStockQuantityAsync(Product product, bool useReservedQuantity = true, int warehouseId = 0) =>
        Task.FromResult(product.StockQuantity);

    /// <summary>
    /// Changes the stock of the product, or of its combination when stock is managed by attributes
    /// </summary>
    public virtual async Task AdjustInventoryAsync(Product product, int quantityToChange, string attributesXml = "", string message = "")
    {
        // No stock quantity history, warehouse booking, low-stock action or notification happens
        // here, unlike nopCommerce; other inventory methods change nothing.
        if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStock)
        {
            product.StockQuantity += quantityToChange;
            await _productRepository.UpdateAsync(product);
        }
        else if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStockByAttributes)
        {
            // Matches by exact AttributesXml text, where nopCommerce compares parsed attribute
            // values; XML with the same choices in another order or spacing finds no combination,
            // and the change is silently dropped.
            var combination = _combinationRepository.Table
                .FirstOrDefault(c => c.ProductId == product.Id && c.AttributesXml == attributesXml);
            if (combination == null)
                return;
            combination.StockQuantity += quantityToChange;
            await _combinationRepository.UpdateAsync(combination);
        }
    }

    public virtual async Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, IList<int> categoryIds = null,
        int storeId = 0, ProductType? productType = null, string keywords = null, bool showHidden = false)
    {
        var query = _productRepository.Table.Where(p => !p.Deleted && (showHidden || p.Published));
        if (productType.HasValue)
            query = query.Where(p => p.ProductType == productType.Value);
        if (!string.IsNullOrWhiteSpace(keywords))
            query = query.Where(p => (p.Name != null && p.Name.Contains(keywords, StringComparison.InvariantCultureIgnoreCase)) || p.Sku == keywords);
        if (categoryIds?.Any() == true)
            query = query.Where(p => _productCategoryRepository.Table.Any(pc => pc.ProductId == p.Id && categoryIds.Contains(pc.CategoryId)));
        query = await _storeMappingService.ApplyStoreMapping(query, storeId);

        return await query.OrderBy(p => p.Id).ToPagedListAsync(pageIndex, pageSize);
    }

    #endregion
}
