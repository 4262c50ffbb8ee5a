using System.Globalization;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core.Caching;

namespace MelveVo.Plugin.Marketplace.Amazon;

/// <summary>
/// Holds the constants of the plugin
/// </summary>
public class AmazonDefaults
{
    /// <summary>
    /// System name of the plugin.
    /// </summary>
    public static string SystemName => "ZENDATRA.Amazon";

    /// <summary>
    /// The route name used for the configuration page.
    /// </summary>
    public static string ConfigurationRouteName => "Plugin.ZENDATRA.Amazon.Configure";

    /// <summary>
    /// Scheduled task for importing orders.
    /// </summary>
    public static (string, string, int) ImportOrdersTask =>
        ($"{ResourcePrefix}ImportOrdersName",
            "MelveVo.Plugin.Marketplace.Amazon.Services.ImportOrdersTask",
            600);

    /// <summary>
    /// Scheduled task for sending tracking info.
    /// </summary>
    public static (string, string, int) SendTrackingTask =>
        ($"{ResourcePrefix}SendTrackingName",
            "MelveVo.Plugin.Marketplace.Amazon.Services.SendTrackingTask",
            600);

    /// <summary>
    /// Scheduled task for uploading listings.
    /// </summary>
    public static (string, string, int) UploadListingsTask =>
        ($"{ResourcePrefix}UploadListingsName",
            "MelveVo.Plugin.Marketplace.Amazon.Services.UploadListingsTask",
            1800);

    /// <summary>
    /// Scheduled task for synchronizing price and quantity.
    /// </summary>
    public static (string, string, int) SyncPriceQuantityTask =>
        ($"{ResourcePrefix}SyncPriceQuantityName",
            "MelveVo.Plugin.Marketplace.Amazon.Services.SyncPriceQuantityTask",
            900);

    /// <summary>
    /// The system name used for the payment method.
    /// </summary>
    public static string PaymentMethodSystemName => SystemName;

    /// <summary>
    /// The system name used for the shipping method.
    /// </summary>
    /// <remarks>
    /// Amazon uses the same system name as the payment methods,
    /// however for the sake of code readability we separate them.
    /// </remarks>
    public static string ShippingRateComputationMethodSystemName => SystemName;

    /// <summary>
    /// Login with Amazon (LWA) access token endpoint.
    /// </summary>
    public static string LwaTokenUrl => "https://api.amazon.com/auth/o2/token";

    /// <summary>
    /// Value of the User-Agent header sent with every API request.
    /// </summary>
    public static string UserAgent =>
        string.Format(CultureInfo.InvariantCulture, "{0}/{1} ({2})", SystemName, 1.03m, RequestIdHeader);

    #region API and HTTP client

    /// <summary>
    /// Marketplace Web Service Access Token header.
    /// </summary>
    public static string AccessTokenHeader => "x-amz-access-token";

    /// <summary>
    /// Response header that identifies the request, used for support communication.
    /// </summary>
    public static string RequestIdHeader => "x-amzn-RequestId";

    /// <summary>
    /// Response header that reports the remaining quota of the endpoint.
    /// </summary>
    public static string RateLimitHeader => "x-amzn-RateLimit-Limit";

    /// <summary>
    /// HTTP request timeout in seconds.
    /// </summary>
    public static int RequestTimeoutSeconds => 60;

    /// <summary>
    /// Maximum number of attempts for a single request (first call + two retries).
    /// </summary>
    public static int MaxAttemptsPerRequest => 3;

    /// <summary>
    /// Maximum length of the delay following a throttle response.
    /// </summary>
    public static TimeSpan MaxRetryDelay => TimeSpan.FromSeconds(20);

    /// <summary>
    /// How long before its expiry the access token is renewed.
    /// </summary>
    public static TimeSpan AccessTokenRenewalMargin => TimeSpan.FromSeconds(300);

    /// <summary>
    /// How long a restricted data token may be used before it is renewed.
    /// </summary>
    public static TimeSpan RestrictedDataTokenLifetime => TimeSpan.FromMinutes(55);

    /// <summary>
    /// Maximum length of a body stored in the plugin log.
    /// </summary>
    public static int MaxLoggedBodyLength => 100_000;

    /// <summary>
    /// Locale used when requesting listing issues.
    /// </summary>
    public static string IssueLocale => "en_US";

    /// <summary>
    /// Path of the Listings Items API.
    /// </summary>
    public static string ListingsItemsPath => "/listings/2021-08-01/items";

    /// <summary>
    /// Path of the Catalog Items API.
    /// </summary>
    public static string CatalogItemsPath => "/catalog/2022-04-01/items";

    /// <summary>
    /// Path of the Product Type Definitions API.
    /// </summary>
    public static string ProductTypesPath => "/definitions/2020-09-01/productTypes";

    /// <summary>
    /// Path of the Orders API.
    /// </summary>
    public static string OrdersPath => "/orders/v0/orders";

    /// <summary>
    /// Path of the marketplace participations endpoint.
    /// </summary>
    public static string MarketplaceParticipationsPath => "/sellers/v1/marketplaceParticipations";

    /// <summary>
    /// Path of the restricted data token endpoint.
    /// </summary>
    public static string RestrictedDataTokenPath => "/tokens/2021-03-01/restrictedDataToken";

    /// <summary>
    /// Marketplace id used in the sandbox.
    /// </summary>
    public static string SandboxMarketplaceId => "ATVPDKIKX0DER";

    /// <summary>
    /// Supported marketplaces.
    /// </summary>
    public static IReadOnlyList<AmazonMarketplaceInfo> Marketplaces { get; } =
    [
        new("ATVPDKIKX0DER", "US", "United States",
            "https://sellercentral.amazon.com",
            AmazonRegion.NorthAmerica, "USD", "en_US"),
        new("A2EUQ1WTGCTBG2", "CA", "Canada",
            "https://sellercentral.amazon.ca",
            AmazonRegion.NorthAmerica, "CAD", "en_CA"),
        new("A1AM78C64UM0Y8", "MX", "Mexico",
            "https://sellercentral.amazon.com.mx",
            AmazonRegion.NorthAmerica, "MXN", "es_MX"),
        new("A2Q3Y263D00KWC", "BR", "Brazil",
            "https://sellercentral.amazon.com.br",
            AmazonRegion.NorthAmerica, "BRL", "pt_BR"),
        new("A1F83G8C2ARO7P", "GB", "United Kingdom",
            "https://sellercentral.amazon.co.uk",
            AmazonRegion.Europe, "GBP", "en_GB"),
        new("A1PA6795UKMFR9", "DE", "Germany",
            "https://sellercentral.amazon.de",
            AmazonRegion.Europe, "EUR", "de_DE"),
        new("APJ6JRA9NG5V4", "IT", "Italy",
            "https://sellercentral.amazon.it",
            AmazonRegion.Europe, "EUR", "it_IT"),
        new("A13V1IB3VIYZZH", "FR", "France",
            "https://sellercentral.amazon.fr",
            AmazonRegion.Europe, "EUR", "fr_FR"),
        new("A1805IZSGTT6HS", "NL", "Netherlands",
            "https://sellercentral.amazon.nl",
            AmazonRegion.Europe, "EUR", "nl_NL"),
        new("A1C3SOZRARQ6R3", "PL", "Poland",
            "https://sellercentral.amazon.pl",
            AmazonRegion.Europe, "PLN", "pl_PL"),
        new("ARBP9OOSHTCHU", "EG", "Egypt",
            "https://sellercentral.amazon.eg",
            AmazonRegion.Europe, "EGP", "ar_AE"),
        new("A33AVAJ2PDY3EV", "TR", "Turkey",
            "https://sellercentral.amazon.com.tr",
            AmazonRegion.Europe, "TRY", "tr_TR"),
        new("A17E79C6D8DWNP", "SA", "Saudi Arabia",
            "https://sellercentral.amazon.sa",
            AmazonRegion.Europe, "SAR", "ar_AE"),
        new("A2VIGQ35RCS4UG", "AE", "United Arab Emirates",
            "https://sellercentral.amazon.ae",
            AmazonRegion.Europe, "AED", "en_AE"),
        new("A21TJRUUN4KGV", "IN", "India",
            "https://sellercentral.amazon.in",
            AmazonRegion.Europe, "INR", "en_IN"),
        new("A1RKKUPIHCS9HS", "ES", "Spain",
            "https://sellercentral.amazon.es",
            AmazonRegion.Europe, "EUR", "es_ES"),
        new("AMEN7PMS3EDWL", "BE", "Belgium",
            "https://sellercentral.amazon.com.be",
            AmazonRegion.Europe, "EUR", "fr_BE"),
        new("A2NODRKZP88ZB9", "SE", "Sweden",
            "https://sellercentral.amazon.se",
            AmazonRegion.Europe, "SEK", "sv_SE"),
        new("AE08WJ6YKNBMC", "ZA", "South Africa",
            "https://sellercentral.amazon.co.za",
            AmazonRegion.Europe, "ZAR", "en_ZA"),
        new("A28R8C7NBKEWEA", "IE", "Ireland",
            "https://sellercentral.amazon.ie",
            AmazonRegion.Europe, "EUR", "en_IE"),
        new("A19VAU5U5O7RUS", "SG", "Singapore",
            "https://sellercentral.amazon.sg",
            AmazonRegion.FarEast, "SGD", "en_SG"),
        new("A39IBJ37TRP1C6", "AU", "Australia",
            "https://sellercentral.amazon.com.au",
            AmazonRegion.FarEast, "AUD", "en_AU"),
        new("A1VC38T7YXB528", "JP", "Japan",
            "https://sellercentral.amazon.co.jp",
            AmazonRegion.FarEast, "JPY", "ja_JP")
    ];

    /// <summary>
    /// Attributes completed by the plugin.
    /// </summary>
    public static string[] FilledByPluginAttributes { get; } =
    [
        "sku", "manufacturer", "brand_name",
        "main_image_url", "product_description", "generic_keywords",
        "external_product_id", "external_product_id_type", "condition_type",
        "merchant_shipping_group_name", "item_package_quantity", "number_of_items",
        "item_weight", "item_weight_unit_of_measure", "unit_count",
        "unit_count_type"
    ];

    /// <summary>
    /// Subset of the filled attributes which can be managed manually for the product.
    /// </summary>
    public static string[] OverridableAttributes { get; } =
    [
        "external_product_id", "external_product_id_type", "condition_type", "merchant_shipping_group_name"
    ];

    /// <summary>
    /// Maps dimension unit names to the length unit.
    /// </summary>
    public static IReadOnlyDictionary<string, string> DimensionUnits { get; } =
        new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
        {
            ["Millimeter"] = "millimeters", ["Millimeters"] = "millimeters", ["mm"] = "millimeters",
            ["Centimeter"] = "centimeters", ["Centimeters"] = "centimeters", ["cm"] = "centimeters",
            ["Inch"] = "inches", ["Inches"] = "inches", ["in"] = "inches", ["in."] = "inches", ["Polegada"] = "inches",
            ["Foot"] = "feet", ["Feet"] = "feet", ["ft"] = "feet", ["ft."] = "feet", ["pés"] = "feet",
            ["Meter"] = "meters", ["Meters"] = "meters", ["m"] = "meters", ["m."] = "meters", ["Metro"] = "meters",
            ["Yard"] = "yards", ["Yards"] = "yards"
        };

    /// <summary>
    /// Maps weight unit names to the weight unit.
    /// </summary>
    public static IReadOnlyDictionary<string, string> WeightUnits { get; } =
        new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
        {
            ["Milligram"] = "milligrams", ["mg"] = "milligrams", ["Milligrams"] = "milligrams",
            ["Ounce"] = "ounces", ["oz"] = "ounces", ["Ounces"] = "ounces",
            ["Pound"] = "pounds", ["lb"] = "pounds", ["Libra"] = "pounds", ["Pounds"] = "pounds",
            ["Kilogram"] = "kilograms", ["kg"] = "kilograms", ["Kilograms"] = "kilograms",
            ["Gram"] = "grams", ["g"] = "grams", ["Grams"] = "grams"
        };

    /// <summary>
    /// Statuses which mean that the order is unfit for import.
    /// </summary>
    public static string[] NotImportedOrderStatuses { get; } =
    [
        "Pending", "Canceled", "Unfulfillable"
    ];

    /// <summary>
    /// Common carrier codes.
    /// </summary>
    public static string[] CommonCarrierCodes { get; } =
    [
        "USPS", "UPS", "FedEx", "DHL", "DHLGlobal", "AmazonLogistics",
        "SpeeDee", "FosterLogistics", "SEkolis", "Hermes", "ParcelForce", "CanadaPost"
    ];

    /// <summary>
    /// Retry delays applied after consecutive failures of a repeating task.
    /// </summary>
    public static TimeSpan[] RetryDelays { get; } =
    [
        TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(30),
        TimeSpan.FromHours(1), TimeSpan.FromHours(2), TimeSpan.FromHours(4),
        TimeSpan.FromHours(8), TimeSpan.FromHours(12), TimeSpan.FromHours(24)
    ];

    /// <summary>
    /// Line separators of free text attributes.
    /// </summary>
    public static char[] LineSeparators { get; } = ['\r', '\n'];

    /// <summary>
    /// Gets the marketplace with the specified id.
    /// </summary>
    public static AmazonMarketplaceInfo GetMarketplace(string marketplaceId) =>
        Marketplaces.FirstOrDefault(marketplace =>
            marketplace.Id.Equals(marketplaceId?.Trim(), StringComparison.InvariantCultureIgnoreCase));

    /// <summary>
    /// Gets the base URL of the API of the specified region.
    /// </summary>
    public static string GetApiHost(AmazonRegion region, bool sandbox)
    {
        var regionCode = region switch
        {
            AmazonRegion.Europe => "eu",
            AmazonRegion.FarEast => "fe",
            _ => "na"
        };

        return sandbox
            ? $"https://sandbox.sellingpartnerapi-{regionCode}.amazon.com"
            : $"https://sellingpartnerapi-{regionCode}.amazon.com";
    }

    #endregion

    #region Listings

    /// <summary>
    /// Product type used if the administrator did not determine one for the listing.
    /// </summary>
    public static string DefaultProductType => "PRODUCT";

    /// <summary>
    /// Item condition used if the administrator did not determine one for the listing.
    /// </summary>
    public static string DefaultConditionType => "new_new";

    /// <summary>
    /// Handling time used if the administrator did not determine one for the listing.
    /// </summary>
    public static int DefaultHandlingDays => 2;

    /// <summary>
    /// Requirements of a full listing submission.
    /// </summary>
    public static string ListingRequirements => "LISTING";

    /// <summary>
    /// Requirements of a submission of an offer on its own.
    /// </summary>
    public static string OfferOnlyRequirements => "LISTING_OFFER_ONLY";

    /// <summary>
    /// Limit on the number of items attempted for listing creation in one run.
    /// </summary>
    public static int AutoEnqueuePerRun => 1000;

    /// <summary>
    /// Limit on the number of submissions re-examined for status in one run.
    /// </summary>
    public static int StatusRefreshPerRun => 200;

    /// <summary>
    /// A submission last examined for status sooner than this is skipped.
    /// </summary>
    public static TimeSpan StatusRefreshInterval => TimeSpan.FromHours(24);

    /// <summary>
    /// Estimated processing time of a submission.
    /// </summary>
    public static TimeSpan SubmissionProcessingTime => TimeSpan.FromHours(24);

    #endregion

    #region Schema fill

    /// <summary>
    /// Maximum number of bullet points.
    /// </summary>
    public static int MaxBulletPoints => 5;

    /// <summary>
    /// Maximum number of characters per bullet point.
    /// </summary>
    public static int MaxBulletPointLength => 500;

    /// <summary>
    /// Maximum number of characters in the description.
    /// </summary>
    public static int MaxDescriptionLength => 2000;

    /// <summary>
    /// Maximum number of images besides the main image.
    /// </summary>
    public static int MaxOtherImages => 8;

    /// <summary>
    /// Gets whether the attribute is completed by the plugin.
    /// </summary>
    public static bool IsFilledByPlugin(string name) =>
        !string.IsNullOrEmpty(name) &&
        (FilledByPluginAttributes.Contains(name, StringComparer.InvariantCultureIgnoreCase) ||
            name.StartsWith("other_image_url", StringComparison.InvariantCultureIgnoreCase));

    /// <summary>
    /// Gets whether the attribute can be managed manually for the product.
    /// </summary>
    public static bool IsOverridable(string name) =>
        !string.IsNullOrEmpty(name) &&
        OverridableAttributes.Contains(name, StringComparer.InvariantCultureIgnoreCase);

    /// <summary>
    /// Parser version stored with the product type.
    /// </summary>
    public static int SchemaParserVersion => 2;

    #endregion


    #region Price and quantity

    /// <summary>
    /// Maximum number of rows inserted into the feed table per page.
    /// </summary>
    public static int PriceQuantityPageSize => 500;

    /// <summary>
    /// Maximum number of rows uploaded manually in one user request.
    /// </summary>
    public static int MaxRowsPerAdminRequest => 50;

    #endregion


    #region Catalog search

    /// <summary>
    /// Number of ASINs requested per search request.
    /// </summary>
    public static int CatalogSearchBatchSize => 20;

    /// <summary>
    /// Maximum number of pages followed per ASIN, guard against endless cursors.
    /// </summary>
    public static int CatalogSearchMaxPages => 10;

    /// <summary>
    /// Attributes which tell the number of units in the package.
    /// </summary>
    public static string[] PackQuantityAttributes { get; } =
    [
        "unitCount", "numberOfItems"
    ];

    #endregion

    #region Orders

    /// <summary>
    /// Overlap between two imports, covers late reporting and clock skew.
    /// </summary>
    public static TimeSpan OrdersOverlap => TimeSpan.FromDays(2);

    /// <summary>
    /// Maximum age of imported orders.
    /// </summary>
    public static TimeSpan MaxOrdersAge => TimeSpan.FromDays(80);

    /// <summary>
    /// Page size for orders.
    /// </summary>
    public static int OrdersPageSize => 100;

    /// <summary>
    /// Maximum number of pages fetched in one run.
    /// </summary>
    public static int MaxOrderPagesPerRun => 15;

    /// <summary>
    /// Restricted data elements requested during the import.
    /// </summary>
    public static string[] RestrictedDataElements { get; } =
    [
        "buyerInfo", "shippingAddress"
    ];

    /// <summary>
    /// Email address used when the buyer does not reveal one.
    /// </summary>
    public static string DefaultVirtualCustomerEmail => "amazon-buyer@shop.example";

    /// <summary>
    /// System name of the customer role used for customers created from orders.
    /// </summary>
    public static string CustomerRoleSystemName => "Amazon";

    /// <summary>
    /// Display name of the customer role used for customers created from orders.
    /// </summary>
    public static string CustomerRoleName => "Amazon";

    /// <summary>
    /// SKU of the service product used to reproduce the order in nopCommerce.
    /// </summary>
    public static string VirtualProductSku => "ZENDATRA-AMZ";

    /// <summary>
    /// Name of the service product used to reproduce the order in nopCommerce.
    /// </summary>
    public static string VirtualProductName => "Amazon Order";

    /// <summary>
    /// Shipping method name used when the order is fulfilled by Amazon.
    /// </summary>
    public static string FbaShippingMethod => "FBA";

    /// <summary>
    /// Placeholder replacing the deleted personal data.
    /// </summary>
    public static string PiiRemovedText => "Amazon Buyer";

    /// <summary>
    /// Maximum number of restricted data requests sent in one run.
    /// </summary>
    public static int PiiCleanupBatchSize => 500;

    #endregion

    #region Tracking

    /// <summary>
    /// Carrier code used if the recorded carrier is not a known transporter.
    /// </summary>
    public static string DefaultCarrierCode => "Other";

    /// <summary>
    /// Maximum number of feed rows inserted into one Amazon document.
    /// </summary>
    public static int TrackingBatchSize => 100;

    /// <summary>
    /// Minimum wait between two consecutive manual task executions.
    /// </summary>
    public static TimeSpan ManualRunWait => TimeSpan.FromMinutes(1);

    #endregion

    #region Generic attributes

    /// <summary>
    /// Prefix of the generic attributes of a product or of its category.
    /// </summary>
    public static string GenericAttributePrefix => "Amazon.Hide.";

    /// <summary>
    /// Attribute carrying the tracking sent information.
    /// </summary>
    public static string ShipmentTrackingSentAttribute => "ShipmentTrackingSent";

    /// <summary>
    /// Generic attribute of a product carrying the ASIN chosen by the manager.
    /// </summary>
    public static string AsinChoiceAttribute => "AsinChoice";

    /// <summary>
    /// Value of the <see cref="AsinChoiceAttribute"/> which marks a new product.
    /// </summary>
    public static string AsinChoiceNewProduct => "new";

    /// <summary>
    /// Marker for hideable configuration blocks, referenced in the templates.
    /// </summary>
    public static string HideGeneralBlock => "Amazon.Hide.General";
    public static string HideTasksBlock => "Amazon.Hide.Tasks";
    public static string HideLicenseBlock => "Amazon.Hide.License";
    public static string HideListingSearchBlock => "Amazon.Hide.ListingSearch";
    public static string HideOrderSearchBlock => "Amazon.Hide.OrderSearch";
    public static string HideLogSearchBlock => "Amazon.Hide.LogSearch";
    public static string HideProductBlock => "Amazon.Hide.Product";
    public static string HideCategoryBlock => "Amazon.Hide.Category";
    public static string HideOrderBlock => "Amazon.Hide.Order";

    #endregion

    #region Admin routes and views

    /// <summary>
    /// Admin menu URL of the account list.
    /// </summary>
    public static string AccountsListRoute => "/Admin/AmazonAccount/List";

    /// <summary>
    /// Admin menu URL of the listing list.
    /// </summary>
    public static string ListingsListRoute => "/Admin/AmazonListing/List";

    /// <summary>
    /// Admin menu URL of the attribute mappings.
    /// </summary>
    public static string AttributeMapsListRoute => "/Admin/AmazonAttributeMap/List";

    /// <summary>
    /// Admin menu URL of the category mappings.
    /// </summary>
    public static string CategoryMapsListRoute => "/Admin/AmazonCategoryMap/List";

    /// <summary>
    /// Admin menu URL of the imported orders.
    /// </summary>
    public static string OrdersListRoute => "/Admin/AmazonOrder/List";

    /// <summary>
    /// Admin menu URL of the action log.
    /// </summary>
    public static string LogsListRoute => "/Admin/AmazonLog/List";

    /// <summary>
    /// Admin menu URL of the configuration page.
    /// </summary>
    public static string ConfigurationRoute => "/Admin/AmazonMarketplace/Configure";

    /// <summary>
    /// Folder of the admin views.
    /// </summary>
    public static string AdminViewPath => "~/Plugins/MelveVo.Plugin.Marketplace.Amazon/Areas/Admin/Views/";

    /// <summary>
    /// Folder of the product panel view.
    /// </summary>
    public static string ProductViewPath => $"{AdminViewPath}Product/";

    /// <summary>
    /// Folder of the category panel view.
    /// </summary>
    public static string CategoryViewPath => $"{AdminViewPath}Category/";

    /// <summary>
    /// View of the attribute mappings.
    /// </summary>
    public static string AttributeMapViewPath => $"{AdminViewPath}AmazonAttributeMap/List.cshtml";

    /// <summary>
    /// Partial view of the listing preview.
    /// </summary>
    public static string AttributeMapPreviewViewPath => $"{AdminViewPath}AmazonAttributeMap/_Preview.cshtml";

    /// <summary>
    /// View of the listing list.
    /// </summary>
    public static string AdminListingView => $"{AdminViewPath}AmazonListing/List.cshtml";

    /// <summary>
    /// View of the popup which adds products to the listings.
    /// </summary>
    public static string AdminProductPopupView => $"{AdminViewPath}AmazonListing/ProductAddPopup.cshtml";

    /// <summary>
    /// Permission needed to see the product panel.
    /// </summary>
    public static string ManageProductPanelPermissionRecord => Services.AmazonPermissionProvider.Manage;

    /// <summary>
    /// Pattern of a valid product type.
    /// </summary>
    public static string ProductTypeRegexPattern => "^[A-Z0-9_]+$";

    #endregion

    #region Locale resources

    /// <summary>
    /// Prefix of the admin resources (with a trailing dot).
    /// </summary>
    public static string ResourceName => "Admin.MelveVo.Plugin.Marketplace.Amazon.";

    /// <summary>
    /// Resource keys of the listing pages.
    /// </summary>
    public static class ResourceStrings
    {
        public static string All => "MelveVo.Plugin.Marketplace.Amazon.Common.All";
        public static string AdminNoneSelected => $"{ResourceName}Listing.NoneSelected";
        public static string AdminUploadStarted => $"{ResourceName}Listing.UploadStarted";
        public static string AdminRefreshStarted => $"{ResourceName}Listing.RefreshStarted";
        public static string AdminSyncStarted => $"{ResourceName}Listing.SyncStarted";
        public static string AdminRemoveStarted => $"{ResourceName}Listing.RemoveStarted";
        public static string AdminRetryDone => $"{ResourceName}Listing.RetryDone";
        public static string AdminAddDone => $"{ResourceName}Listing.AddDone";
        public static string AdminAddOneQueued => $"{ResourceName}Listing.AddOneQueued";
        public static string AdminProductTypeInvalid => $"{ResourceName}Listing.ProductType.Invalid";
        public static string AdminProductTypeNotListed => $"{ResourceName}Listing.ProductType.NotListed";
        public static string AdminProductTypeSaved => $"{ResourceName}Listing.ProductType.Saved";
        public static string AdminAsinChoiceInvalid => $"{ResourceName}Listing.AsinChoice.Invalid";
        public static string AdminAsinChoiceNotListed => $"{ResourceName}Listing.AsinChoice.NotListed";
        public static string AdminAsinChoiceSaved => $"{ResourceName}Listing.AsinChoice.Saved";
    }

    /// <summary>
    /// Shared resource keys.
    /// </summary>
    public static class Locales
    {
        public static class Global
        {
            public static string Default => "MelveVo.Plugin.Marketplace.Amazon.Common.Default";
        }
    }

    #endregion

    #region Listing attributes

    /// <summary>
    /// Names of the listing attributes and of their parts, as Amazon's product type schemas use them.
    /// </summary>
    public static string ValueProperty => "value";
    public static string UnitProperty => "unit";
    public static string CurrencyProperty => "currency";
    public static string LanguageTagProperty => "language_tag";
    public static string MarketplaceIdKey => "marketplace_id";
    public static string TypeProperty => "type";
    public static string NameProperty => "name";
    public static string MediaLocationProperty => "media_location";
    public static string ConditionTypeProperty => "condition_type";
    public static string MerchantSuggestedAsinProperty => "merchant_suggested_asin";
    public static string ItemNameProperty => "item_name";
    public static string BrandProperty => "brand";
    public static string ManufacturerProperty => "manufacturer";
    public const string ProductDescriptionProperty = "product_description";
    public const string BulletPointProperty = "bullet_point";
    public static string ExternalProductIdProperty => "externally_assigned_product_identifier";
    public static string ProductIdentifierExemptionProperty => "supplier_declared_has_product_identifier_exemption";
    public static string MainProductImageProperty => "main_product_image_locator";
    public static string OtherProductImageProperty => "other_product_image_locator_";
    public static string RecommendedBrowseNodesProperty => "recommended_browse_nodes";
    public static string PurchasableOfferProperty => "purchasable_offer";
    public static string FulfillmentAvailabilityProperty => "fulfillment_availability";
    public static string VariationThemeProperty => "variation_theme";
    public static string ParentageLevelProperty => "parentage_level";
    public static string ChildParentSkuRelationshipProperty => "child_parent_sku_relationship";
    public static string RelationshipTypeProperty => "child_relationship_type";
    public static string ParentSkuProperty => "parent_sku";

    /// <summary>
    /// Parentage levels of a listing.
    /// </summary>
    public static string ParentageParent => "parent";
    public static string ParentageChild => "child";

    /// <summary>
    /// Path of the variation theme names in the schema of the variation_theme property.
    /// </summary>
    public static string VariationThemeNamesPath => "items.properties.name.enum";

    /// <summary>
    /// Invariant format of numeric attribute values.
    /// </summary>
    public static string DecimalFormat => "0.######";

    /// <summary>
    /// Values of a yes/no attribute.
    /// </summary>
    public static class Booleans
    {
        public static string True => "true";
        public static string False => "false";
    }

    /// <summary>
    /// JSON schema value types.
    /// </summary>
    public static class ValueTypes
    {
        public static string Array => "array";
    }

    /// <summary>
    /// JSON schema keywords.
    /// </summary>
    public static class Meta
    {
        public static string Title => "title";
    }

    #endregion

    #region Order values

    /// <summary>
    /// Order statuses of the Orders API.
    /// </summary>
    public const string OrderStatusUnshipped = "Unshipped";
    public const string OrderStatusPartiallyShipped = "PartiallyShipped";
    public const string OrderStatusShipped = "Shipped";
    public const string OrderStatusInvoiceUnconfirmed = "InvoiceUnconfirmed";
    public const string OrderStatusCanceled = "Canceled";

    /// <summary>
    /// Fulfillment channel of the orders fulfilled by Amazon.
    /// </summary>
    public static string FulfillmentChannelAfn => "AFN";

    /// <summary>
    /// Tax collection model whose item amounts exclude the tax.
    /// </summary>
    public static string TaxCollectionModel => "MarketplaceFacilitator";

    /// <summary>
    /// Name of the marketplace in order texts.
    /// </summary>
    public static string MarketplaceName => "Amazon";

    /// <summary>
    /// Shipping method of an order without shipping service level, and the prefix of the level.
    /// </summary>
    public static string ShippingMethod => "Amazon";
    public static string ShippingServiceLevelPrefix => "Amazon ";

    /// <summary>
    /// Customer IP address of the imported orders.
    /// </summary>
    public static string RemoteIpAddress => "127.0.0.1";

    /// <summary>
    /// SKU and name prefix of the products created for unknown order items.
    /// </summary>
    public static string OrderProductPrefix => "AMZ-";

    /// <summary>
    /// Texts of the order note of an imported order.
    /// </summary>
    public static string OrderNoteTitle => "Imported from Amazon, order";
    public static string MarketplacePrefix => "marketplace";
    public static string FulfillmentChannelPrefix => "Fulfillment channel:";
    public static string CurrencyNotFoundPrefix => "(currency";
    public static string NotFoundSuffix => " not found in the store)";

    /// <summary>
    /// Texts of the log entry of an imported order.
    /// </summary>
    public static string LogOrderImportedPrefix => "Amazon order";
    public static string LogAsNopOrderNumberPrefix => "imported as order";
    public static string LogStatus => "status";
    public static string LogFulfillmentChannel => "fulfillment channel";
    public static string LogItems => "items";

    #endregion

    /// <summary>
    /// Resource prefix for the locale name of the scheduled tasks.
    /// </summary>
    public static string ResourcePrefix => "Plugin.ZENDATRA.Amazon.";

    #region Caching

    /// <summary>
    /// Prefix to separate cache entries of this plugin.
    /// </summary>
    public static string CacheKeyPrefix => "auth.zendatra.amaz.";

    /// <summary>
    /// The product type schema cache key.
    /// Model: null
    /// </summary>
    public static CacheKey ProductTypeSchemaCacheKey => new($"{CacheKeyPrefix}producttype.schema");

    /// <summary>
    /// The product type search cache key.
    /// Model: null
    /// </summary>
    public static CacheKey ProductTypeSearchCacheKey => new($"{CacheKeyPrefix}producttype.search");

    /// <summary>
    /// The all product types cache key.
    /// Model: null
    /// </summary>
    public static CacheKey AllProductTypesCacheKey => new($"{CacheKeyPrefix}producttype.all");

    /// <summary>
    /// Product type schema cache time in minutes.
    /// </summary>
    public static int ProductTypeSchemaCacheTime => 1440;

    /// <summary>
    /// Product type search cache time in minutes.
    /// </summary>
    public static int ProductTypeSearchCacheTime => 60;

    #endregion
}
