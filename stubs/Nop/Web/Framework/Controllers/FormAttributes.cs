// Stand-in for nopCommerce Nop.Web.Framework.Controllers FormValueRequiredAttribute and ParameterBasedOnFormNameAttribute.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;

namespace Nop.Web.Framework.Controllers;

/// <summary>
/// Chooses the action when the posted form has one of the named keys
/// </summary>
public partial class FormValueRequiredAttribute : ActionMethodSelectorAttribute
{
    protected readonly string[] _submitButtonNames;

    public FormValueRequiredAttribute(params string[] submitButtonNames)
    {
        _submitButtonNames = submitButtonNames;
    }

    public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action)
    {
        return FormHasKey(routeContext.HttpContext.Request, _submitButtonNames);
    }

    internal static bool FormHasKey(HttpRequest request, params string[] names)
    {
        return request.HasFormContentType
            && request.Form.Keys.Any(key => names.Any(name => name.Equals(key, StringComparison.InvariantCultureIgnoreCase)));
    }
}

/// <summary>
/// Sets a bool action parameter when the posted form has the named key
/// </summary>
public partial class ParameterBasedOnFormNameAttribute : ActionFilterAttribute
{
    protected readonly string _formKeyName;
    protected readonly string _actionParameterName;

    public ParameterBasedOnFormNameAttribute(string formKeyName, string actionParameterName)
    {
        _formKeyName = formKeyName;
        _actionParameterName = actionParameterName;
    }

    public override void OnActionExecuting(ActionExecutingContext context)
    {
        context.ActionArguments[_actionParameterName] = FormValueRequiredAttribute.FormHasKey(context.HttpContext.Request, _formKeyName);
    }
}
