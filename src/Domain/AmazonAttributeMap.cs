using Nop.Core;

namespace MelveVo.Plugin.Marketplace.Amazon.Domain
{
    /// <summary>
    /// Represents an attribute mapping: maps a store attribute (or a fixed value) to an Amazon attribute
    /// </summary>
    public class AmazonAttributeMap : BaseEntity
    {
        /// <summary>
        /// Gets or sets the account
        /// </summary>
        public int AccountId { get; set; }

        /// <summary>
        /// Gets or sets the Amazon product type the mapping is for
        /// </summary>
        public string ProductType { get; set; }

        /// <summary>
        /// Gets or sets the Amazon attribute
        /// </summary>
        public string AmazonAttribute { get; set; }

        /// <summary>
        /// Gets or sets the specification attribute id
        /// </summary>
        public int SpecificationAttributeId { get; set; }

        /// <summary>
        /// Gets or sets the product field id
        /// </summary>
        public int ProductFieldId { get; set; }

        /// <summary>
        /// Gets or sets the fixed value
        /// </summary>
        public string FixedValue { get; set; }

        /// <summary>
        /// Gets or sets an optional unit name
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Gets or sets the product field (source of the value)
        /// </summary>
        public AmazonProductField ProductField
        {
            get => (AmazonProductField)ProductFieldId;
            set => ProductFieldId = (int)value;
        }
    }
}
