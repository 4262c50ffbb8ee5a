namespace MelveVo.Plugin.Marketplace.Amazon.Domain
{
    /// <summary>
    /// Represents an SP-API region
    /// </summary>
    public enum AmazonRegion
    {
        NorthAmerica = 10,
        Europe = 20,
        FarEast = 30
    }

    /// <summary>
    /// Represents a listing status
    /// </summary>
    public enum AmazonListingStatus
    {
        Pending = 10,
        Submitted = 20,
        Active = 30,
        Inactive = 40,
        Listed = 50,
        Live = 60,
        Error = 70,
        Rejected = 80,
        Abandoned = 90,
        Skipped = 100,
        Removed = 110
    }

    /// <summary>
    /// Represents an order import status
    /// </summary>
    public enum AmazonOrderImportStatus
    {
        Imported = 10,
        Skipped = 20,
        Failed = 30,
        ProductNotFound = 40
    }

    /// <summary>
    /// Represents a tracking status (the values 10 and 30 are also queried as numbers)
    /// </summary>
    public enum AmazonTrackingStatus
    {
        NotApplicable = 0,
        Pending = 10,
        Sent = 20,
        Failed = 30,
        Abandoned = 40,
        Skipped = 50,
        NotRequired = 60,
        WaitingForShipment = 70
    }

    /// <summary>
    /// Represents a log level (ordered: Warning above the others, Error above Warning)
    /// </summary>
    public enum AmazonLogLevel
    {
        Info = 10,
        Information = 20,
        Success = 25,
        Warning = 30,
        Error = 40
    }

    /// <summary>
    /// Represents a log type
    /// </summary>
    public enum AmazonLogType
    {
        General = 10,
        Api = 20,
        Connection = 30,
        Catalog = 40,
        Listing = 50,
        ValidationListingsItemsSchema = 60,
        AttributeMap = 70,
        PriceQuantity = 80,
        OrderImport = 90,
        Order = 100,
        AmazonOrder = 110,
        Tracking = 120,
        Maintenance = 130,
        Update = 140
    }

    /// <summary>
    /// Represents which log entries are stored
    /// </summary>
    public enum IntegrationLogMode
    {
        All = 10,
        WarningsAndErrors = 20,
        ErrorsOnly = 30
    }

    /// <summary>
    /// Represents how products are listed
    /// </summary>
    public enum ListingMode
    {
        Manual = 10,
        Automatic = 20
    }

    /// <summary>
    /// Represents what to do with an order of an unknown product
    /// </summary>
    public enum UnknownProductBehaviour
    {
        SkipOrder = 10,
        CreateUnpublishedProduct = 20,
        UseOneVirtualProduct = 30
    }

    /// <summary>
    /// Represents the product value used as Amazon SKU
    /// </summary>
    public enum ProductKey
    {
        Id = 10,
        Sku = 20,
        Gtin = 30,
        ManufacturerPartNumber = 40
    }

    /// <summary>
    /// Represents a product field mapped to an Amazon attribute
    /// </summary>
    public enum AmazonProductField
    {
        None = 0,
        Price = 10,
        OldPrice = 20,
        Weight = 30,
        Dimensions = 40
    }
}
