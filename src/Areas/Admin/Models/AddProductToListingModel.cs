using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

/// <summary>
/// Represents the products selected in the add product popup
/// </summary>
public record AddProductToListingModel : BaseNopModel
{
    #region Properties

    public int AccountId { get; set; }

    public IList<int> SelectedProductIds { get; set; } = new List<int>();

    #endregion
}
