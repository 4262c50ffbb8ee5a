using Nop.Core;
using System;

namespace MelveVo.Plugin.Marketplace.Amazon.Domain
{
    /// <summary>
    /// Represents a cached Amazon product type definition (the schema of its attributes).
    /// One row per account and product type.
    /// </summary>
    public class AmazonProductType : BaseEntity
    {
        /// <summary>
        /// Gets or sets the account
        /// </summary>
        public int AccountId { get; set; }

        /// <summary>
        /// Gets or sets the Amazon product type name (e.g. LUGGAGE, KITCHEN)
        /// </summary>
        public string ProductType { get; set; }

        /// <summary>
        /// Gets or sets the display name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the attribute schema (JSON)
        /// </summary>
        public string AttributesJson { get; set; }

        /// <summary>
        /// Gets or sets when the schema was fetched (UTC)
        /// </summary>
        public DateTime LoadedOnUtc { get; set; }

        /// <summary>
        /// Gets or sets the schema structure version
        /// </summary>
        public int SchemaVersion { get; set; }
    }
}
