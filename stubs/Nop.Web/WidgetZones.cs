// Stand-in for the nopCommerce widget zone lookup: the view components of the active widget plugins for a zone.
using Nop.Core.Domain.Cms;
using Nop.Services.Cms;
using Nop.Services.Plugins;

namespace Nop.Web;

public class WidgetZones(IServiceProvider services, PluginDescriptor descriptor, WidgetSettings widgetSettings)
{
    public async Task<IList<Type>> GetViewComponentsAsync(string zone)
    {
        if (!descriptor.Installed || !widgetSettings.ActiveWidgetSystemNames.Contains(descriptor.SystemName)
            || services.GetRequiredService(descriptor.PluginType) is not IWidgetPlugin plugin || !(await plugin.GetWidgetZonesAsync()).Contains(zone))
            return [];
        return [plugin.GetWidgetViewComponent(zone)];
    }
}
