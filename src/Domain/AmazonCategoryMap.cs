using Nop.Core;

namespace MelveVo.Plugin.Marketplace.Amazon.Domain
{
    /// <summary>
    /// Represents a mapping between a store category and an Amazon category (product type + browse node id)
    /// </summary>
    public class AmazonCategoryMap : BaseEntity
    {
        /// <summary>
        /// Gets or sets the account
        /// </summary>
        public int AccountId { get; set; }

        /// <summary>
        /// Gets or sets the store category id
        /// </summary>
        public int CategoryId { get; set; }

        /// <summary>
        /// Gets or sets the Amazon product type
        /// </summary>
        public string ProductType { get; set; }

        /// <summary>
        /// Gets or sets the Amazon browse node id
        /// </summary>
        public string BrowseNodeId { get; set; }
    }
}
