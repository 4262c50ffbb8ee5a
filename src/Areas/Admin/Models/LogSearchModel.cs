/*
 * Holds the filters for searching plugin log entries, together with the option lists that fill the
 * filter drop-downs. Each id filter pairs with an Available list that starts empty, so the list
 * must be filled before display or the drop-down offers no choices. The date bounds and the order
 * and product ids are nullable, so an empty field means no bound.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;

public record LogSearchModel : BaseSearchModel
{
    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Log.Search.CreatedFrom")]
    [UIHint("DateNullable")]
    public DateTime? CreatedFrom { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Log.Search.CreatedTo")]
    [UIHint("DateNullable")]
    public DateTime? CreatedTo { get; set; }

    /// <summary>
    /// Non-nullable, so an empty selection binds as 0 rather than null, unlike OrderId and
    /// ProductId below.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Log.Search.Account")]
    public int AccountId { get; set; }

    public IList<SelectListItem> AvailableAccounts { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Log.Search.LogType")]
    public int LogTypeId { get; set; }

    public IList<SelectListItem> AvailableLogTypes { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Log.Search.LogLevel")]
    public int LogLevelId { get; set; }

    public IList<SelectListItem> AvailableLogLevels { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Log.Search.OrderId")]
    [UIHint("Int32Nullable")]
    public int? OrderId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Log.Search.ProductId")]
    [UIHint("Int32Nullable")]
    public int? ProductId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Log.Search.SearchText")]
    public string SearchText { get; set; }

    #endregion
}
