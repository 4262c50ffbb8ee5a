using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

/// <summary>
/// Represents the Amazon account list model
/// </summary>
public record AccountListModel : BasePagedListModel<AccountModel>
{
}
