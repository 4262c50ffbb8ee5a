/*
 * Carries the filter values an admin enters to search Amazon orders, alongside the option lists
 * that populate the account, import-status and tracking-status dropdowns. Each integer id holds
 * the value selected from its paired list. Paging comes from BaseSearchModel. The constructor
 * starts every option list empty, so the lists are non-null until they are filled.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using System.ComponentModel.DataAnnotations;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models
{
    /// <summary>
    /// Represents a search model
    /// </summary>
    public record AmazonOrderSearchModel : BaseSearchModel
    {
        #region Properties

        /// <summary>
        /// The selected dropdown value binds back into this id, matched against the Value strings
        /// of AvailableAccounts.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Order.Search.Account")]
        public int AccountId { get; set; }
        public IList<SelectListItem> AvailableAccounts { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Order.Search.ImportStatus")]
        public int ImportStatusId { get; set; }
        public IList<SelectListItem> AvailableImportStatuses { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Order.Search.TrackingStatus")]
        public int TrackingStatusId { get; set; }
        public IList<SelectListItem> AvailableTrackingStatuses { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Order.Search.AmazonOrderId")]
        public string AmazonOrderId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Order.Search.OrderId")]
        [UIHint("Int32Nullable")]
        public int? OrderId { get; set; }

        /// <summary>
        /// UIHint picks the DateNullable editor template, so the date can be left blank and stay
        /// null.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Order.Search.PurchasedFrom")]
        [UIHint("DateNullable")]
        public DateTime? PurchasedFrom { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Amazon.Order.Search.PurchasedTo")]
        [UIHint("DateNullable")]
        public DateTime? PurchasedTo { get; set; }

        #endregion

        #region Ctor

        /// <summary>
        /// Without these assignments the lists would be null and adding dropdown options would
        /// throw.
        /// </summary>
        public AmazonOrderSearchModel()
        {
            AvailableAccounts = new List<SelectListItem>();
            AvailableImportStatuses = new List<SelectListItem>();
            AvailableTrackingStatuses = new List<SelectListItem>();
        }

        #endregion
    }
}
