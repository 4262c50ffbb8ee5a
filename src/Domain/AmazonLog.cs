using Nop.Core;
using System;

namespace MelveVo.Plugin.Marketplace.Amazon.Domain
{
    /// <summary>
    /// Represents an Amazon account log entry with a type and a level
    /// </summary>
    public class AmazonLog : BaseEntity
    {
        /// <summary>
        /// Gets or sets the account
        /// </summary>
        public int AccountId { get; set; }

        /// <summary>
        /// Gets or sets the store id
        /// </summary>
        public int StoreId { get; set; }

        /// <summary>
        /// Gets or sets the log type id (<see cref="AmazonLogType"/>)
        /// </summary>
        public int LogTypeId { get; set; }

        /// <summary>
        /// Gets or sets the log level id (<see cref="AmazonLogLevel"/>)
        /// </summary>
        public int LogLevelId { get; set; }

        /// <summary>
        /// Gets or sets the related order id
        /// </summary>
        public int OrderId { get; set; }

        /// <summary>
        /// Gets or sets the related product id
        /// </summary>
        public int ProductId { get; set; }

        /// <summary>
        /// Gets or sets the related SKU
        /// </summary>
        public string Sku { get; set; }

        /// <summary>
        /// Gets or sets the message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the details
        /// </summary>
        public string Details { get; set; }

        /// <summary>
        /// Gets or sets the created on (UTC)
        /// </summary>
        public DateTime CreatedOnUtc { get; set; }

        /// <summary>
        /// Gets or sets the log type
        /// </summary>
        public AmazonLogType LogType
        {
            get => (AmazonLogType)LogTypeId;
            set => LogTypeId = (int)value;
        }

        /// <summary>
        /// Gets or sets the log level
        /// </summary>
        public AmazonLogLevel LogLevel
        {
            get => (AmazonLogLevel)LogLevelId;
            set => LogLevelId = (int)value;
        }
    }
}
