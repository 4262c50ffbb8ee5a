using Nop.Core;
using System;

namespace MelveVo.Plugin.Marketplace.Amazon.Domain
{
    /// <summary>
    /// Represents an Amazon listing: the mapping of a nop product/combination to an Amazon SKU and ASIN.
    /// Carries the export status, the last sent snapshot and retry bookkeeping.
    /// </summary>
    public class AmazonListing : BaseEntity
    {
        /// <summary>
        /// Gets or sets the account
        /// </summary>
        public int AccountId { get; set; }

        /// <summary>
        /// Gets or sets the product ID
        /// </summary>
        public int ProductId { get; set; }

        /// <summary>
        /// Gets or sets the combination ID (0 = simple product)
        /// </summary>
        public int CombinationId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the listing is a parent listing
        /// </summary>
        public bool IsParent { get; set; }

        /// <summary>
        /// Gets or sets the SKU
        /// </summary>
        public string Sku { get; set; }

        /// <summary>
        /// Gets or sets the ASIN
        /// </summary>
        public string Asin { get; set; }

        /// <summary>
        /// Gets or sets the product type actually exported
        /// </summary>
        public string ProductType { get; set; }

        /// <summary>
        /// Gets or sets the listing status
        /// </summary>
        public int StatusId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the product type was set by hand
        /// </summary>
        public bool ProductTypeOverride { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the product was linked to an existing Amazon listing via its GTIN
        /// </summary>
        public bool LinkedByGtin { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether mapped attributes were sent to Amazon
        /// </summary>
        public bool MappedAttributesSent { get; set; }

        /// <summary>
        /// Gets or sets a snapshot hash of what was sent to Amazon (to detect changes)
        /// </summary>
        public string DataHash { get; set; }

        /// <summary>
        /// Gets or sets the last price sent to Amazon
        /// </summary>
        public decimal? LastPrice { get; set; }

        /// <summary>
        /// Gets or sets the last quantity sent to Amazon
        /// </summary>
        public int? LastQuantity { get; set; }

        /// <summary>
        /// Gets or sets the last error
        /// </summary>
        public string LastError { get; set; }

        /// <summary>
        /// Gets or sets the last Amazon issues (JSON)
        /// </summary>
        public string LastIssues { get; set; }

        /// <summary>
        /// Gets or sets the number of attempts
        /// </summary>
        public int Attempts { get; set; }

        /// <summary>
        /// Gets or sets the time of the next attempt (UTC)
        /// </summary>
        public DateTime? NextAttemptOnUtc { get; set; }

        /// <summary>
        /// Gets or sets the time of the submit (UTC)
        /// </summary>
        public DateTime? SubmittedOnUtc { get; set; }

        /// <summary>
        /// Gets or sets the time of the last status check (UTC)
        /// </summary>
        public DateTime? LastStatusCheckUtc { get; set; }

        /// <summary>
        /// Gets or sets the created on (UTC)
        /// </summary>
        public DateTime CreatedOnUtc { get; set; }

        /// <summary>
        /// Gets or sets the updated on (UTC)
        /// </summary>
        public DateTime UpdatedOnUtc { get; set; }

        /// <summary>
        /// Gets or sets the listing status
        /// </summary>
        public AmazonListingStatus Status
        {
            get => (AmazonListingStatus)StatusId;
            set => StatusId = (int)value;
        }
    }
}
