/*
 * Holds the state of an admin page that maps attributes for one selected account and product type:
 * the two selector lists, the schema load outcome, currency and unit settings, a preview SKU, and
 * the mapping rows with their specification-attribute options; it carries data only.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

/// <summary>
/// Represents the per‑(account, product type) attribute‑map page model
/// </summary>
public record AttributeMapPageModel : BaseNopModel
{
    #region Ctor

    /// <summary>
    /// Starts every list empty rather than null, so a freshly built model can be enumerated or
    /// appended to without null checks.
    /// </summary>
    public AttributeMapPageModel()
    {
        AvailableAccounts = new List<SelectListItem>();
        UsedProductTypes = new List<SelectListItem>();
        Attributes = new List<AttributeMapRowModel>();
        SpecificationAttributes = new List<AttributeMapOptionModel>();
    }

    #endregion

    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.AttributeMap.Account")]
    public int AccountId { get; set; }
    public IList<SelectListItem> AvailableAccounts { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.AttributeMap.ProductType")]
    public string ProductType { get; set; }
    public IList<SelectListItem> UsedProductTypes { get; set; }
    public string ProductTypeDisplayName { get; set; }

    /// <summary>
    /// Nullable, so it stays null until a load time is assigned.
    /// </summary>
    public DateTime? LoadedOn { get; set; }
    public string LoadError { get; set; }
    public bool SchemaReloaded { get; set; }
    public bool UpdateListedProducts { get; set; }

    public string CurrencyCode { get; set; }
    public string DimensionUnit { get; set; }
    public string WeightUnit { get; set; }
    public string PreviewSku { get; set; }

    public IList<AttributeMapRowModel> Attributes { get; set; }
    public IList<AttributeMapOptionModel> SpecificationAttributes { get; set; }

    #endregion
}
