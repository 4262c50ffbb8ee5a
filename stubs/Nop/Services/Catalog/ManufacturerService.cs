// Stand-in for nopCommerce's Nop.Services.Catalog.IManufacturerService / ManufacturerService (in memory, over IRepository).
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Nop.Services.Catalog;

/// <summary>
/// Manufacturer service
/// </summary>
public partial interface IManufacturerService
{
    Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId);
    /// <summary>
    /// ManufacturerService's implementation keeps only the Deleted and Published checks, while
    /// nopCommerce's also filters the manufacturers by store mapping and ACL when showHidden is
    /// false.
    /// </summary>
    Task<IList<ProductManufacturer>> GetProductManufacturersByProductIdAsync(int productId, bool showHidden = false);
}

/// <summary>
/// Manufacturer service over the repositories
/// </summary>
public partial class ManufacturerService : IManufacturerService
{
    protected readonly IRepository<Manufacturer> _manufacturerRepository;
    protected readonly IRepository<ProductManufacturer> _productManufacturerRepository;

    public ManufacturerService(IRepository<Manufacturer> manufacturerRepository,
        IRepository<ProductManufacturer> productManufacturerRepository)
    {
        _manufacturerRepository = manufacturerRepository;
        _productManufacturerRepository = productManufacturerRepository;
    }

    public virtual Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId) => _manufacturerRepository.GetByIdAsync(manufacturerId);

    /// <summary>
    /// Gets the product's manufacturer mappings (only of published manufacturers unless showHidden)
    /// </summary>
    public virtual Task<IList<ProductManufacturer>> GetProductManufacturersByProductIdAsync(int productId, bool showHidden = false) =>
        Task.FromResult<IList<ProductManufacturer>>(_productManufacturerRepository.Table
            .Where(pm => pm.ProductId == productId
                && _manufacturerRepository.Table.Any(m => m.Id == pm.ManufacturerId && !m.Deleted && (showHidden || m.Published)))
            .OrderBy(pm => pm.DisplayOrder).ThenBy(pm => pm.Id).ToList());
}
