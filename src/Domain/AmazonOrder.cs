using Nop.Core;
using System;

namespace MelveVo.Plugin.Marketplace.Amazon.Domain
{
    /// <summary>
    /// Represents an imported Amazon order with its import and tracking status
    /// </summary>
    public class AmazonOrder : BaseEntity
    {
        /// <summary>
        /// Gets or sets the account
        /// </summary>
        public int AccountId { get; set; }

        /// <summary>
        /// Gets or sets the store
        /// </summary>
        public int StoreId { get; set; }

        /// <summary>
        /// Gets or sets the Amazon order id (e.g. 123-1234567-1234567)
        /// </summary>
        public string AmazonOrderId { get; set; }

        /// <summary>
        /// Gets or sets the nop order id (0 until imported)
        /// </summary>
        public int OrderId { get; set; }

        /// <summary>
        /// Gets or sets the raw Amazon order status
        /// </summary>
        public string AmazonStatus { get; set; }

        /// <summary>
        /// Gets or sets the fulfillment channel (AFN = fulfilled by Amazon, MFN = by the seller)
        /// </summary>
        public string FulfillmentChannel { get; set; }

        /// <summary>
        /// Gets or sets the purchase date
        /// </summary>
        public DateTime? PurchaseDateUtc { get; set; }

        /// <summary>
        /// Gets or sets the last update date
        /// </summary>
        public DateTime? LastUpdateDateUtc { get; set; }

        /// <summary>
        /// Gets or sets the import status id (<see cref="AmazonOrderImportStatus"/>)
        /// </summary>
        public int ImportStatusId { get; set; }

        /// <summary>
        /// Gets or sets the tracking status id (<see cref="AmazonTrackingStatus"/>)
        /// </summary>
        public int TrackingStatusId { get; set; }

        /// <summary>
        /// Gets or sets the number of tracking push attempts
        /// </summary>
        public int TrackingAttempts { get; set; }

        /// <summary>
        /// Gets or sets the time of the next tracking retry (UTC)
        /// </summary>
        public DateTime? NextTrackingAttemptOnUtc { get; set; }

        /// <summary>
        /// Gets or sets the last error
        /// </summary>
        public string LastError { get; set; }

        /// <summary>
        /// Gets or sets the time Amazon PII was deleted (UTC)
        /// </summary>
        public DateTime? PiiDeletedOnUtc { get; set; }

        /// <summary>
        /// Gets or sets the created on (UTC)
        /// </summary>
        public DateTime CreatedOnUtc { get; set; }

        /// <summary>
        /// Gets or sets the updated on (UTC)
        /// </summary>
        public DateTime UpdatedOnUtc { get; set; }

        /// <summary>
        /// Gets or sets the import status
        /// </summary>
        public AmazonOrderImportStatus ImportStatus
        {
            get => (AmazonOrderImportStatus)ImportStatusId;
            set => ImportStatusId = (int)value;
        }

        /// <summary>
        /// Gets or sets the tracking status
        /// </summary>
        public AmazonTrackingStatus TrackingStatus
        {
            get => (AmazonTrackingStatus)TrackingStatusId;
            set => TrackingStatusId = (int)value;
        }
    }
}
