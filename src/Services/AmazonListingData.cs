/*
 * Holds the prepared values for one listing submission to Amazon, with bookkeeping about them.
 * Identity, offer, content, image and variation values sit in plain properties. Sources, Warnings
 * and MappingNotes collect where values came from and the remarks gathered while building them.
 * Every collection property starts as an empty instance, so callers can add to it without creating
 * it first.
 */
using Newtonsoft.Json.Linq;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// The listing values sent to Amazon, with their sources and notes
/// </summary>
public class AmazonListingData
{
    public string Sku { get; set; }

    public string ProductType { get; set; }

    public string Requirements { get; set; }

    public string MarketplaceId { get; set; }

    public string CurrencyCode { get; set; }

    public string LanguageTag { get; set; }

    public string ConditionType { get; set; }

    /// <summary>
    /// Not nullable, so it reads 0 until something sets it.
    /// </summary>
    public int HandlingDays { get; set; }

    public string MerchantSuggestedAsin { get; set; }

    public string ItemName { get; set; }

    public string Brand { get; set; }

    public string Manufacturer { get; set; }

    public string Description { get; set; }

    public IList<string> BulletPoints { get; set; } = new List<string>();

    public string MainImageUrl { get; set; }

    public IList<string> OtherImageUrls { get; set; } = new List<string>();

    public string BrowseNodeId { get; set; }

    public string ParentageLevel { get; set; }

    public string ParentSku { get; set; }

    public string VariationTheme { get; set; }

    /// <summary>
    /// Starts empty and holds one string value per variation attribute name.
    /// </summary>
    public IDictionary<string, string> VariationAttributes { get; set; } = new Dictionary<string, string>();

    public string Gtin { get; set; }

    public string GtinType { get; set; }

    public bool IdentifierExemption { get; set; }

    /// <summary>
    /// Nullable, so an absent price can be told apart from a price of zero.
    /// </summary>
    public decimal? Price { get; set; }

    /// <summary>
    /// Nullable for the same reason as Price: no quantity is different from a quantity of zero.
    /// </summary>
    public int? Quantity { get; set; }

    /// <summary>
    /// Gets or sets the mapped attribute values by attribute name
    /// </summary>
    public IDictionary<string, JArray> MappedAttributes { get; set; } = new Dictionary<string, JArray>();

    /// <summary>
    /// Gets or sets where each value comes from
    /// </summary>
    public IDictionary<string, string> Sources { get; set; } = new Dictionary<string, string>();

    public IList<string> Warnings { get; set; } = new List<string>();

    public IList<string> MappingNotes { get; set; } = new List<string>();
}
