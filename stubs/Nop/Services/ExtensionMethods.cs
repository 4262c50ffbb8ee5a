// Stand-in for nopCommerce's extension methods in the Nop.Services namespace (ToSelectListAsync).
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace Nop.Services;

/// <summary>
/// Extensions
/// </summary>
public static partial class Extensions
{
    /// <summary>
    /// Gets the enum's values as a select list (value: the number; text: the localized name)
    /// </summary>
    public static async Task<SelectList> ToSelectListAsync<TEnum>(this TEnum enumObj, bool markCurrentAsSelected = true,
        int[] valuesToExclude = null, bool useLocalization = true) where TEnum : struct, Enum
    {
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
        var items = new List<SelectListItem>();
        foreach (var value in Enum.GetValues<TEnum>())
        {
            var id = Convert.ToInt32(value);
            if (valuesToExclude?.Contains(id) == true)
                continue;
            var text = useLocalization ? await localizationService.GetLocalizedEnumAsync(value) : value.ToString();
            items.Add(new SelectListItem(text, id.ToString()));
        }

        return new SelectList(items, "Value", "Text", markCurrentAsSelected ? Convert.ToInt32(enumObj).ToString() : null);
    }
}
