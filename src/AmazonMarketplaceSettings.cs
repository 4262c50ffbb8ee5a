/*
 * Holds the plugin's stored configuration: logging and retention, retry limit, per-run batch
 * sizes, ASIN matching attributes, a debug flag, serial number and schema version.
 */
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Marketplace.Amazon
{
    public class AmazonMarketplaceSettings : ISettings
    {
        public IntegrationLogMode LogMode { get; set; }
        public int LogRetentionDays { get; set; }
        public int PiiRetentionDays { get; set; }
        public int MaxAttempts { get; set; }
        public int ListingsPerRun { get; set; }
        public int PriceQuantityPerRun { get; set; }
        public string AsinMatchAttributes { get; set; }
        public bool showDebugInfo { get; set; }
        public string SerialNumber { get; set; }
        /// <summary>
        /// Compared against 103 by UpdateAsync to decide whether to upgrade.
        /// </summary>
        public int Version { get; set; }
    }
}
