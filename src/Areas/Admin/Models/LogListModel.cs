/*
 * Paged list of log rows for a grid, adding nothing to its base.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

public record LogListModel : BasePagedListModel<LogModel>
{
    public LogListModel()
    {
    }
}
