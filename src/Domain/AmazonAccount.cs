using Nop.Core;
using System;

namespace MelveVo.Plugin.Marketplace.Amazon.Domain
{
    /// <summary>
    /// Represents an Amazon account (one seller central / region connection)
    /// </summary>
    public class AmazonAccount : BaseEntity
    {
        /// <summary>
        /// Gets or sets the account name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether account is active
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Gets or sets the store ID
        /// </summary>
        public int StoreId { get; set; }

        /// <summary>
        /// Gets or sets the display order
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Gets or sets the region id
        /// </summary>
        public int RegionId { get; set; }

        /// <summary>
        /// Gets or sets the marketplace id
        /// </summary>
        public string MarketplaceId { get; set; }

        /// <summary>
        /// Gets or sets the seller id
        /// </summary>
        public string SellerId { get; set; }

        /// <summary>
        /// Gets or sets the client id
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Gets or sets the client secret
        /// </summary>
        public string ClientSecret { get; set; }

        /// <summary>
        /// Gets or sets the refresh token
        /// </summary>
        public string RefreshToken { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use the SP-API sandbox
        /// </summary>
        public bool UseSandbox { get; set; }

        /// <summary>
        /// Gets or sets the listing mode id
        /// </summary>
        public int ListingModeId { get; set; }

        /// <summary>
        /// Gets or sets the product key id
        /// </summary>
        public int ProductKeyId { get; set; }

        /// <summary>
        /// Gets or sets the SKU prefix
        /// </summary>
        public string SkuPrefix { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to link a product to an existing Amazon listing by its GTIN
        /// </summary>
        public bool LinkByGtin { get; set; }

        /// <summary>
        /// Gets or sets the default product type
        /// </summary>
        public string DefaultProductType { get; set; }

        /// <summary>
        /// Gets or sets the condition type
        /// </summary>
        public string ConditionType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to include images
        /// </summary>
        public bool IncludeImages { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to include description and bullets
        /// </summary>
        public bool IncludeDescription { get; set; }

        /// <summary>
        /// Gets or sets the handling days
        /// </summary>
        public int HandlingDays { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to list a product even when it has no GTIN
        /// </summary>
        public bool ListProductsWithoutGtin { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to keep already listed products in sync (update the offer),
        /// instead of only listing them once
        /// </summary>
        public bool UpdateListedProducts { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether products that are not published are listed on Amazon anyway
        /// </summary>
        public bool ListUnpublishedProducts { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to push prices
        /// </summary>
        public bool UploadPrices { get; set; }

        /// <summary>
        /// Gets or sets the percentage added to the exported price sent to Amazon
        /// </summary>
        public decimal PriceMarkupPercent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to sync the stock quantity to Amazon
        /// </summary>
        public bool UploadQuantities { get; set; }

        /// <summary>
        /// Gets or sets the quantity reserved so Amazon is not oversold
        /// </summary>
        public int QuantityReserve { get; set; }

        /// <summary>
        /// Gets or sets the maximum quantity sent to Amazon
        /// </summary>
        public int MaxQuantity { get; set; }

        /// <summary>
        /// Gets or sets the quantity sent when stock is not managed
        /// </summary>
        public int DefaultQuantity { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to import orders from Amazon
        /// </summary>
        public bool ImportOrders { get; set; }

        /// <summary>
        /// Gets or sets the date from which orders are imported (UTC)
        /// </summary>
        public DateTime? ImportOrdersFromUtc { get; set; }

        /// <summary>
        /// Gets or sets the UTC time of the last successful orders sync
        /// </summary>
        public DateTime? LastOrdersSyncUtc { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to import Fulfilled by Amazon (AFN) orders
        /// </summary>
        public bool ImportFbaOrders { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to request a Restricted Data Token so that buyer PII is returned
        /// </summary>
        public bool UseRestrictedDataToken { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether all imported orders are created against one nop customer
        /// instead of one customer per buyer
        /// </summary>
        public bool UseOneCustomerForAllOrders { get; set; }

        /// <summary>
        /// Gets or sets the email of the customer every imported order is booked to when the single virtual customer
        /// option is enabled
        /// </summary>
        public string VirtualCustomerEmail { get; set; }

        /// <summary>
        /// Gets or sets the unknown product behaviour id
        /// </summary>
        public int UnknownProductBehaviourId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to upload shipment tracking
        /// </summary>
        public bool UploadTracking { get; set; }

        /// <summary>
        /// Gets or sets the default carrier code sent with tracking if the shipment has none
        /// </summary>
        public string DefaultCarrierCode { get; set; }

        /// <summary>
        /// Gets or sets the carrier mapping (store shipping method to Amazon carrier code)
        /// </summary>
        public string CarrierMapping { get; set; }

        /// <summary>
        /// Gets or sets the created on (UTC)
        /// </summary>
        public DateTime CreatedOnUtc { get; set; }

        /// <summary>
        /// Gets or sets the updated on (UTC)
        /// </summary>
        public DateTime UpdatedOnUtc { get; set; }

        /// <summary>
        /// Gets or sets the SP-API region of this account
        /// </summary>
        public AmazonRegion Region
        {
            get => (AmazonRegion)RegionId;
            set => RegionId = (int)value;
        }

        /// <summary>
        /// Gets or sets the listing mode of this account
        /// </summary>
        public ListingMode ListingMode
        {
            get => (ListingMode)ListingModeId;
            set => ListingModeId = (int)value;
        }

        /// <summary>
        /// Gets or sets the product key of this account
        /// </summary>
        public ProductKey ProductKey
        {
            get => (ProductKey)ProductKeyId;
            set => ProductKeyId = (int)value;
        }

        /// <summary>
        /// Gets or sets the unknown product behaviour of this account
        /// </summary>
        public UnknownProductBehaviour UnknownProductBehaviour
        {
            get => (UnknownProductBehaviour)UnknownProductBehaviourId;
            set => UnknownProductBehaviourId = (int)value;
        }
    }
}
