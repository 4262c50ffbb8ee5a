// Stand-in for nopCommerce's Nop.Services.Plugins.IPluginService / PluginService.
namespace Nop.Services.Plugins;

/// <summary>
/// Plugin service
/// </summary>
public partial interface IPluginService
{
    Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName) where TPlugin : class, IPlugin;
}

/// <summary>
/// Knows the plugins from the descriptors the host registers
/// </summary>
public partial class PluginService : IPluginService
{
    protected readonly IEnumerable<PluginDescriptor> _pluginDescriptors;

    public PluginService(IEnumerable<PluginDescriptor> pluginDescriptors)
    {
        _pluginDescriptors = pluginDescriptors;
    }

    /// <summary>
    /// Gets the descriptor of the plugin with that system name whose type is a TPlugin
    /// </summary>
    public virtual Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName) where TPlugin : class, IPlugin =>
        Task.FromResult(_pluginDescriptors.FirstOrDefault(descriptor =>
            string.Equals(descriptor.SystemName, systemName, StringComparison.InvariantCultureIgnoreCase)
            && typeof(TPlugin).IsAssignableFrom(descriptor.PluginType)));
}
