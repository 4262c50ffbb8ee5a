// Stand-in for nopCommerce's Nop.Services.Plugins.IPlugin, BasePlugin, IMiscPlugin and PluginDescriptor.
namespace Nop.Services.Plugins;

/// <summary>
/// A plugin
/// </summary>
public partial interface IPlugin
{
    PluginDescriptor PluginDescriptor { get; set; }
    string GetConfigurationPageUrl();
    Task InstallAsync();
    Task UninstallAsync();
    Task UpdateAsync(string currentVersion, string targetVersion);
}

/// <summary>
/// A plugin of the miscellaneous kind
/// </summary>
public partial interface IMiscPlugin : IPlugin
{
}

/// <summary>
/// Base plugin: installing, updating and uninstalling do nothing more by themselves
/// </summary>
public abstract partial class BasePlugin : IPlugin
{
    public virtual PluginDescriptor PluginDescriptor { get; set; }

    public virtual string GetConfigurationPageUrl() => null;

    public virtual Task InstallAsync() => Task.CompletedTask;

    public virtual Task UninstallAsync() => Task.CompletedTask;

    public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
}

/// <summary>
/// Describes a plugin (read from its plugin.json); Installed is set by the host
/// </summary>
public partial class PluginDescriptor
{
    public string Group { get; set; }
    public string FriendlyName { get; set; }
    public string SystemName { get; set; }
    public string Version { get; set; }
    public string Author { get; set; }
    public int DisplayOrder { get; set; }
    public string Description { get; set; }
    public Type PluginType { get; set; }
    public bool Installed { get; set; }
}
