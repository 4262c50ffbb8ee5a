// Stand-in for nopCommerce Nop.Web.Framework.Controllers.BaseController.
using Microsoft.AspNetCore.Mvc;

namespace Nop.Web.Framework.Controllers;

/// <summary>
/// Base controller
/// </summary>
public abstract partial class BaseController : Controller
{
}
