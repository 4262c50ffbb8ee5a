// Stand-in for nopCommerce Nop.Web.Framework.Mvc.Filters.CheckPermissionAttribute: one admin, every permission granted.
using Microsoft.AspNetCore.Mvc.Filters;

namespace Nop.Web.Framework.Mvc.Filters;

/// <summary>
/// Permission check filter; the stand-in grants all
/// </summary>
public partial class CheckPermissionAttribute : ActionFilterAttribute
{
    public CheckPermissionAttribute(params string[] permissions)
    {
        Permissions = permissions;
    }

    public string[] Permissions { get; }
}
