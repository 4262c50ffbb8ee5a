/*
 * Carries what one product type picker input needs: the account id, the input's name and id, its
 * current value, placeholder and search text.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

public record ProductTypePickerModel : BaseNopModel
{
    //all properties are not localizable
    public int AccountId { get; set; }

    public string InputName { get; set; }

    public string InputId { get; set; }

    public string Value { get; set; }

    public string Placeholder { get; set; }

    public string SearchText { get; set; }
}
