// Stand-in for nopCommerce Nop.Web.Areas.Admin.Controllers.BaseAdminController.
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;

namespace Nop.Web.Areas.Admin.Controllers;

/// <summary>
/// Base controller of the admin area
/// </summary>
[Area(AreaNames.ADMIN)]
public abstract partial class BaseAdminController : BaseController
{
}
