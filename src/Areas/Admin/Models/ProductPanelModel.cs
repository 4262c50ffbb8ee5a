using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

/// <summary>
/// Represents the Amazon panel displayed on the nopCommerce product edit page.
/// </summary>
public record ProductPanelModel : BaseNopModel
{
    public int ProductId { get; set; }
    public string ProductName { get; set; }

    public string PreviewSku { get; set; }

    public int LogCount { get; set; }

    public IList<ProductPanelAccountModel> Accounts { get; set; } = new List<ProductPanelAccountModel>();
}

/// <summary>
/// One Amazon account's mapping status for a product.
/// </summary>
public record ProductPanelAccountModel : BaseNopModel
{
    public int AccountId { get; set; }

    public string AccountName { get; set; }

    public string MarketplaceName { get; set; }

    public string ProductTypeOverride { get; set; }

    public string MappedProductType { get; set; }

    public string IneligibilityReason { get; set; }

    public IList<ListingModel> Listings { get; set; } = new List<ListingModel>();
}
