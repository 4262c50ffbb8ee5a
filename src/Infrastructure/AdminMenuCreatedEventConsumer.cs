/*
 * Adds the plugin's pages to the admin menu as it is built. It finds or creates a shared vendor
 * node under the root and adds a plugin node beneath it with seven child links. It also puts a
 * deliveries link in the Sales node, after Orders. Nothing is added when the root menu is missing
 * or the current user may not manage plugins.
 */
using Nop.Core.Domain.Security;
using Nop.Core.Infrastructure;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace MelveVo.Plugin.Marketplace.Amazon.Infrastructure;

public class AdminMenuCreatedEventConsumer : IConsumer<AdminMenuCreatedEvent>
{
    #region Fields

    private readonly ILocalizationService _localizationService;
    private readonly IPermissionService _permissionService;

    #endregion

    #region Ctor

    public AdminMenuCreatedEventConsumer(ILocalizationService localizationService, IPermissionService permissionService)
    {
        _localizationService = localizationService;
        _permissionService = permissionService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Builds a leaf item whose title is a localized resource under the plugin prefix and whose
    /// system name is the plugin system name plus the given suffix, so each child gets a distinct
    /// system name.
    /// </summary>
    private async Task<AdminMenuItem> CreateMenuItemAsync(string resourceName, string url, string systemName)
    {
        return new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync(AmazonDefaults.ResourcePrefix + resourceName),
            Url = url,
            Visible = true,
            SystemName = AmazonDefaults.SystemName + "." + systemName,
            IconClass = "far fa-circle"
        };
    }

    #endregion

    #region Methods

    public async Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
    {
        if (eventMessage.RootMenuItem is null)
            return;
        if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
            return;

        var rootMenuItem = eventMessage.RootMenuItem;

        // The vendor node is looked up by system name first, so plugins that share it reuse one
        // parent node instead of adding duplicates.
        var companyNode = rootMenuItem.ChildNodes.FirstOrDefault(x => x.SystemName == "MelveVo");
        if (companyNode is null)
        {
            companyNode = new AdminMenuItem
            {
                Visible = true,
                SystemName = "MelveVo",
                Title = "MelveVo",
                IconClass = "far fa-dot-circle"
            };
            rootMenuItem.ChildNodes.Add(companyNode);
        }

        var pluginMenuItem = new AdminMenuItem()
        {
            Title = await _localizationService.GetResourceAsync(AmazonDefaults.ResourcePrefix + "WelviNor.Plugin.Marketplace.Amazon"),
            Visible = true,
            SystemName = AmazonDefaults.SystemName,
            IconClass = "far fa-circle"
        };
        companyNode.ChildNodes.Add(pluginMenuItem);
        // Siblings are re-sorted by title after each addition, so plugin nodes under the shared
        // parent appear alphabetically whatever order the consumers ran in.
        companyNode.ChildNodes = companyNode.ChildNodes.OrderBy(p => p.Title).ToList();

        pluginMenuItem.ChildNodes.Add(await CreateMenuItemAsync("Accounts", AmazonDefaults.AccountsListRoute, "Accounts"));

        pluginMenuItem.ChildNodes.Add(await CreateMenuItemAsync("Listings", AmazonDefaults.ListingsListRoute, "Listings"));

        pluginMenuItem.ChildNodes.Add(await CreateMenuItemAsync("Attribute mappings", AmazonDefaults.AttributeMapsListRoute, "AttributeMaps"));

        pluginMenuItem.ChildNodes.Add(await CreateMenuItemAsync("Category mappings", AmazonDefaults.CategoryMapsListRoute, "CategoryMaps"));

        pluginMenuItem.ChildNodes.Add(await CreateMenuItemAsync("Imported orders", AmazonDefaults.OrdersListRoute, "Orders"));

        pluginMenuItem.ChildNodes.Add(await CreateMenuItemAsync("Action log", AmazonDefaults.LogsListRoute, "Logs"));

        pluginMenuItem.ChildNodes.Add(await CreateMenuItemAsync("Configuration", AmazonDefaults.ConfigurationRoute, "Configuration"));

        var salesNode = rootMenuItem.ChildNodes.FirstOrDefault(x => x.SystemName == "Sales");
        if (salesNode is not null)
        {
            // Opens the same route as the imported orders entry; PermissionNames limits this entry
            // to users who hold the plugin management permission.
            var deliveriesMenuItem = await CreateMenuItemAsync("Amazon Deliveries", AmazonDefaults.OrdersListRoute, "Deliveries");
            deliveriesMenuItem.PermissionNames = new List<string> { StandardPermission.Configuration.MANAGE_PLUGINS };

            // When InsertAfter returns false, the item is appended at the end of the Sales node so
            // it still appears.
            if (!salesNode.InsertAfter("Orders", deliveriesMenuItem))
                salesNode.ChildNodes.Add(deliveriesMenuItem);
        }
    }

    #endregion
}
