using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

/// <summary>
/// Summary of the Amazon category mappings for a nopCommerce category.
/// </summary>
public record CategoryPanelModel : BaseNopModel
{
    public int CategoryId { get; set; }
    public string CategoryName { get; set; }

    /// <summary>Per-account mapping rows.</summary>
    public IList<CategoryMapModel> Accounts { get; set; } = new List<CategoryMapModel>();

    /// <summary>AccountId → AccountName.</summary>
    public IDictionary<int, string> AccountNames { get; set; } = new Dictionary<int, string>();    
}
