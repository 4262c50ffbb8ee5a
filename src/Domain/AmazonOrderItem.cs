using Nop.Core;

namespace MelveVo.Plugin.Marketplace.Amazon.Domain
{
    /// <summary>
    /// Represents an imported Amazon order line with its ordered and shipped quantities
    /// </summary>
    public class AmazonOrderItem : BaseEntity
    {
        /// <summary>
        /// Gets or sets the Amazon order mapping id
        /// </summary>
        public int AmazonOrderId { get; set; }

        /// <summary>
        /// Gets or sets the Amazon order item id
        /// </summary>
        public string AmazonOrderItemId { get; set; }

        /// <summary>
        /// Gets or sets the nop order item id
        /// </summary>
        public int OrderItemId { get; set; }

        /// <summary>
        /// Gets or sets the ASIN
        /// </summary>
        public string Asin { get; set; }

        /// <summary>
        /// Gets or sets the seller SKU
        /// </summary>
        public string SellerSku { get; set; }

        /// <summary>
        /// Gets or sets the ordered quantity
        /// </summary>
        public int QuantityOrdered { get; set; }

        /// <summary>
        /// Gets or sets the quantity already shipped
        /// </summary>
        public int QuantityShipped { get; set; }
    }
}
