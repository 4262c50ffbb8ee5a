// Stand-in for nopCommerce namespaces the plugin imports without using any of their types (a namespace exists in a library only through a type).
namespace Nop.Services.Authentication { internal static class NamespaceMarker { } }
namespace Nop.Services.Discounts { internal static class NamespaceMarker { } }
namespace Nop.Services.Seo { internal static class NamespaceMarker { } }
namespace Nop.Services.Shipping.Tracking { internal static class NamespaceMarker { } }
namespace Nop.Services.Tax { internal static class NamespaceMarker { } }
namespace Nop.Services.Topics { internal static class NamespaceMarker { } }
