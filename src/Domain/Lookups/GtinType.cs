namespace MelveVo.Plugin.Marketplace.Amazon.Domain.Lookups
{
    /// <summary>
    /// Represents a GTIN type
    /// </summary>
    public enum GtinType
    {
        Upc = 10,
        Ean = 20,
        Gtin = 30,
        Isbn = 40,
        Jan = 50
    }

    /// <summary>
    /// GTIN type extensions
    /// </summary>
    public static class GtinTypeExtensions
    {
        /// <summary>
        /// Gets the catalog identifiersType value
        /// </summary>
        public static string ToIdentifierType(this GtinType type) => type.ToString().ToUpperInvariant();
    }
}
