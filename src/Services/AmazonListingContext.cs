/*
 * Bundles the inputs for building one listing: the account, its marketplace and store, the stored
 * listing, the catalog product and attribute combination, plus the chosen product type, browse
 * node, parent SKU, schema themes, mapped-attribute flag and language.
 */
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Stores;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// What a listing is built from
/// </summary>
public class AmazonListingContext
{
    public AmazonAccount Account { get; set; }

    public AmazonMarketplaceInfo Marketplace { get; set; }

    public Store Store { get; set; }

    public AmazonListing Listing { get; set; }

    public Product Product { get; set; }

    public ProductAttributeCombination Combination { get; set; }

    public string ParentSku { get; set; }

    public string ProductType { get; set; }

    public string BrowseNodeId { get; set; }

    public IList<string> SchemaThemes { get; set; }

    public bool SendMappedAttributes { get; set; }

    public int LanguageId { get; set; }
}
