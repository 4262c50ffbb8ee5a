// Stand-in for nopCommerce admin models the plugin's widgets and warning consumer receive (Nop.Web.Areas.Admin.Models.*).
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Models.Catalog
{
    /// <summary>
    /// Product model of the admin product page
    /// </summary>
    public partial record ProductModel : BaseNopEntityModel
    {
    }

    /// <summary>
    /// Category model of the admin category page
    /// </summary>
    public partial record CategoryModel : BaseNopEntityModel
    {
    }
}

namespace Nop.Web.Areas.Admin.Models.Orders
{
    /// <summary>
    /// Order model of the admin order page
    /// </summary>
    public partial record OrderModel : BaseNopEntityModel
    {
    }
}

namespace Nop.Web.Areas.Admin.Models.Common
{
    /// <summary>
    /// System warning level
    /// </summary>
    public enum SystemWarningLevel
    {
        Pass,
        Recommendation,
        CopyrightRemovalKey,
        Warning,
        Fail
    }

    /// <summary>
    /// System warning
    /// </summary>
    public partial record SystemWarningModel : BaseNopModel
    {
        public SystemWarningLevel Level { get; set; }

        public string Text { get; set; }

        public bool DontEncode { get; set; }
    }

    /// <summary>
    /// Published while the system warnings are built
    /// </summary>
    public partial class SystemWarningCreatedEvent
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = new List<SystemWarningModel>();
    }
}
