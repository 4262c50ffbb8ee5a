// Stand-in for nopCommerce's Nop.Core.Domain.Catalog entities and enums (the members the plugin uses).
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Stores;

namespace Nop.Core.Domain.Catalog;

#region Entities

/// <summary>
/// Product
/// </summary>
public partial class Product : BaseEntity, IStoreMappingSupported, ISoftDeletedEntity
{
    public string Name { get; set; }
    public string ShortDescription { get; set; }
    public string FullDescription { get; set; }
    public string Sku { get; set; }
    public string ManufacturerPartNumber { get; set; }
    public string Gtin { get; set; }
    public int ProductTypeId { get; set; }
    public bool VisibleIndividually { get; set; }
    public bool LimitedToStores { get; set; }
    public bool IsShipEnabled { get; set; }
    public int ManageInventoryMethodId { get; set; }
    public int StockQuantity { get; set; }
    public int LowStockActivityId { get; set; }
    public int OrderMinimumQuantity { get; set; }
    public int OrderMaximumQuantity { get; set; }
    public DateTime? AvailableStartDateTimeUtc { get; set; }
    public DateTime? AvailableEndDateTimeUtc { get; set; }
    public decimal Price { get; set; }
    public decimal OldPrice { get; set; }
    public decimal ProductCost { get; set; }
    public decimal Weight { get; set; }
    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
    public bool DisableBuyButton { get; set; }
    public bool Published { get; set; }
    public bool Deleted { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }

    public ProductType ProductType
    {
        get => (ProductType)ProductTypeId;
        set => ProductTypeId = (int)value;
    }

    public ManageInventoryMethod ManageInventoryMethod
    {
        get => (ManageInventoryMethod)ManageInventoryMethodId;
        set => ManageInventoryMethodId = (int)value;
    }

    public LowStockActivity LowStockActivity
    {
        get => (LowStockActivity)LowStockActivityId;
        set => LowStockActivityId = (int)value;
    }
}

/// <summary>
/// Product attribute combination
/// </summary>
public partial class ProductAttributeCombination : BaseEntity
{
    public int ProductId { get; set; }
    public string AttributesXml { get; set; }
    public int StockQuantity { get; set; }
    public string Sku { get; set; }
    public string ManufacturerPartNumber { get; set; }
    public string Gtin { get; set; }
    public decimal? OverriddenPrice { get; set; }
}

/// <summary>
/// Picture of a product attribute combination
/// </summary>
public partial class ProductAttributeCombinationPicture : BaseEntity
{
    public int ProductAttributeCombinationId { get; set; }
    public int PictureId { get; set; }
}

/// <summary>
/// Product attribute
/// </summary>
public partial class ProductAttribute : BaseEntity
{
    public string Name { get; set; }
}

/// <summary>
/// Product attribute of a product
/// </summary>
public partial class ProductAttributeMapping : BaseEntity
{
    public int ProductId { get; set; }
    public int ProductAttributeId { get; set; }
    public int DisplayOrder { get; set; }
}

/// <summary>
/// Value of a product attribute mapping
/// </summary>
public partial class ProductAttributeValue : BaseEntity
{
    public int ProductAttributeMappingId { get; set; }
    public string Name { get; set; }
    public decimal PriceAdjustment { get; set; }
    public bool PriceAdjustmentUsePercentage { get; set; }
    public int DisplayOrder { get; set; }
}

/// <summary>
/// Category
/// </summary>
public partial class Category : BaseEntity, IStoreMappingSupported, ISoftDeletedEntity
{
    public string Name { get; set; }
    public int ParentCategoryId { get; set; }
    public bool LimitedToStores { get; set; }
    public bool Published { get; set; }
    public bool Deleted { get; set; }
    public int DisplayOrder { get; set; }
}

/// <summary>
/// Product category mapping
/// </summary>
public partial class ProductCategory : BaseEntity
{
    public int ProductId { get; set; }
    public int CategoryId { get; set; }
    public int DisplayOrder { get; set; }
}

/// <summary>
/// Manufacturer
/// </summary>
public partial class Manufacturer : BaseEntity, ISoftDeletedEntity
{
    public string Name { get; set; }
    public bool Published { get; set; }
    public bool Deleted { get; set; }
    public int DisplayOrder { get; set; }
}

/// <summary>
/// Product manufacturer mapping
/// </summary>
public partial class ProductManufacturer : BaseEntity
{
    public int ProductId { get; set; }
    public int ManufacturerId { get; set; }
    public int DisplayOrder { get; set; }
}

/// <summary>
/// Specification attribute
/// </summary>
public partial class SpecificationAttribute : BaseEntity
{
    public string Name { get; set; }
    public int DisplayOrder { get; set; }
}

/// <summary>
/// Specification attribute option
/// </summary>
public partial class SpecificationAttributeOption : BaseEntity
{
    public int SpecificationAttributeId { get; set; }
    public string Name { get; set; }
    public int DisplayOrder { get; set; }
}

/// <summary>
/// Product specification attribute mapping
/// </summary>
public partial class ProductSpecificationAttribute : BaseEntity
{
    public int ProductId { get; set; }
    public int AttributeTypeId { get; set; }
    public int SpecificationAttributeOptionId { get; set; }
    public string CustomValue { get; set; }
    public int DisplayOrder { get; set; }

    public SpecificationAttributeType AttributeType
    {
        get => (SpecificationAttributeType)AttributeTypeId;
        set => AttributeTypeId = (int)value;
    }
}

/// <summary>
/// Product picture mapping
/// </summary>
public partial class ProductPicture : BaseEntity
{
    public int ProductId { get; set; }
    public int PictureId { get; set; }
    public int DisplayOrder { get; set; }
}

#endregion

#region Enums

/// <summary>
/// Product type
/// </summary>
public enum ProductType
{
    /// <summary>
    /// Only SimpleProduct is declared here, whereas nopCommerce also has GroupedProduct = 10; an id
    /// of 10 still reads back through ProductType as an unnamed value, since the cast from
    /// ProductTypeId does no check.
    /// </summary>
    SimpleProduct = 5
}

/// <summary>
/// Inventory management method
/// </summary>
public enum ManageInventoryMethod
{
    DontManageStock = 0,
    ManageStock = 1,
    ManageStockByAttributes = 2
}

/// <summary>
/// Action on low stock
/// </summary>
public enum LowStockActivity
{
    /// <summary>
    /// Only Nothing is declared here, whereas nopCommerce also has DisableBuyButton = 1 and
    /// Unpublish = 2, which pass through LowStockActivity as unnamed values.
    /// </summary>
    Nothing = 0
}

/// <summary>
/// Specification attribute type
/// </summary>
public enum SpecificationAttributeType
{
    /// <summary>
    /// Only Option is declared here, whereas nopCommerce also has CustomText = 10, CustomHtmlText =
    /// 20 and Hyperlink = 30, so such an AttributeTypeId gives an unnamed value through
    /// AttributeType.
    /// </summary>
    Option = 0
}

#endregion
