using Nop.Core;

namespace MelveVo.Plugin.Marketplace.Amazon.Domain
{
    /// <summary>
    /// Represents a value mapping: maps a store value to an Amazon value
    /// </summary>
    public class AmazonAttributeValueMap : BaseEntity
    {
        /// <summary>
        /// Gets or sets the attribute map
        /// </summary>
        public int AttributeMapId { get; set; }

        /// <summary>
        /// Gets or sets the specification attribute option id
        /// </summary>
        public int SpecificationAttributeOptionId { get; set; }

        /// <summary>
        /// Gets or sets the value Amazon expects
        /// </summary>
        public string AmazonValue { get; set; }
    }
}
