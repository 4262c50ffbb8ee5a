// Stand-in for nopCommerce Nop.Web.Framework.Menu.AdminMenuItem and Nop.Web.Framework.Events.AdminMenuCreatedEvent.
using Nop.Web.Framework.Menu;

namespace Nop.Web.Framework.Menu
{
    /// <summary>
    /// Admin menu item
    /// </summary>
    public partial class AdminMenuItem
    {
        public string SystemName { get; set; }

        public string Title { get; set; }

        public string Url { get; set; }

        public string IconClass { get; set; }

        public bool Visible { get; set; }

        public List<string> PermissionNames { get; set; } = new();

        public List<AdminMenuItem> ChildNodes { get; set; } = new();

        /// <summary>
        /// Insert an item after the child with the system name; false when there is none
        /// </summary>
        public bool InsertAfter(string systemName, AdminMenuItem menuItem)
        {
            var index = ChildNodes.FindIndex(node => node.SystemName == systemName);
            if (index < 0)
                return false;

            ChildNodes.Insert(index + 1, menuItem);
            return true;
        }
    }
}

namespace Nop.Web.Framework.Events
{
    /// <summary>
    /// Published once the admin menu is built
    /// </summary>
    public partial class AdminMenuCreatedEvent
    {
        public AdminMenuCreatedEvent(AdminMenuItem rootMenuItem)
        {
            RootMenuItem = rootMenuItem;
        }

        public AdminMenuItem RootMenuItem { get; }
    }
}
