using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models
{
    /// <summary>
    /// Represents an Amazon order list model
    /// </summary>
    public record AmazonOrderListModel : BasePagedListModel<AmazonOrderModel>
    {
    }
}
