// Stand-in for nopCommerce's Nop.Services.Cms.IWidgetPlugin.
using Nop.Services.Plugins;

namespace Nop.Services.Cms;

/// <summary>
/// A plugin that shows view components in widget zones
/// </summary>
public partial interface IWidgetPlugin : IPlugin
{
    bool HideInWidgetList { get; }
    Task<IList<string>> GetWidgetZonesAsync();
    Type GetWidgetViewComponent(string widgetZone);
}
