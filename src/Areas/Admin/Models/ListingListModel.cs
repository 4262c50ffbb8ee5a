using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

/// <summary>
/// Paginated list of listings for the admin grid.
/// </summary>
public record ListingListModel : BasePagedListModel<ListingModel>
{
}
