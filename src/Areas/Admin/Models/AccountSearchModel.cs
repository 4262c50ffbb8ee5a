using System.ComponentModel.DataAnnotations;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

/// <summary>
/// Represents the Amazon account search model
/// </summary>
public record AccountSearchModel : BaseSearchModel
{
}
