// Stand-in for nopCommerce Nop.Web.Framework.Mvc.Routing (IRouteProvider, INopUrlHelper).
using Microsoft.AspNetCore.Routing;

namespace Nop.Web.Framework.Mvc.Routing;

/// <summary>
/// Registers routes
/// </summary>
public partial interface IRouteProvider
{
    void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);

    int Priority { get; }
}

/// <summary>
/// Builds URLs
/// </summary>
public partial interface INopUrlHelper
{
    string RouteUrl(string routeName, object routeValues = null);
}

/// <summary>
/// Builds URLs over the app's link generator
/// </summary>
public partial class NopUrlHelper : INopUrlHelper
{
    protected readonly LinkGenerator _linkGenerator;

    public NopUrlHelper(LinkGenerator linkGenerator)
    {
        _linkGenerator = linkGenerator;
    }

    public string RouteUrl(string routeName, object routeValues = null)
    {
        return _linkGenerator.GetPathByRouteValues(routeName, routeValues);
    }
}
