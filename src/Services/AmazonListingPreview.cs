/*
 * Plain data object collecting everything about one listing preview: source product, built data
 * and request, and validation outcome; it has no behaviour of its own.
 */
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

public class AmazonListingPreview
{
    /// <summary>
    /// Non-nullable but initialised to null!, so creators must set it, as with ProductType.
    /// </summary>
    public string Sku { get; set; } = null!;

    public string ProductType { get; set; } = null!;

    public string? Error { get; set; }

    public Product? Product { get; set; }

    public ProductAttributeCombination? Combination { get; set; }

    public AmazonListing? Listing { get; set; }

    public bool ListingExists { get; set; }

    public string? EffectiveProductType { get; set; }

    public string? LanguageName { get; set; }

    public AmazonListingData? Data { get; set; }

    public ListingsItemPutRequest? Request { get; set; }

    public bool Validated { get; set; }

    public string? ValidationStatus { get; set; }

    public string? ValidationError { get; set; }

    /// <summary>
    /// Get-only, like both missing lists, so callers append rather than replace; ValidationIssues
    /// below is settable.
    /// </summary>
    public IList<string> Notes { get; } = new List<string>();

    public IList<string> MissingRequired { get; } = new List<string>();

    public IList<string> MissingConditional { get; } = new List<string>();

    public IList<ListingsIssue> ValidationIssues { get; set; } = new List<ListingsIssue>();
}
