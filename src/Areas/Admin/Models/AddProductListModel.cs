using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

/// <summary>
/// Represents the product list of the add product popup
/// </summary>
public record AddProductListModel : BasePagedListModel<AddProductModel>
{
}
