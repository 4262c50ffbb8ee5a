// Stand-in for nopCommerce Nop.Web.Framework.Components.NopViewComponent.
using Microsoft.AspNetCore.Mvc;

namespace Nop.Web.Framework.Components;

/// <summary>
/// Base view component
/// </summary>
public abstract partial class NopViewComponent : ViewComponent
{
}
