/*
 * Newtonsoft.Json data classes that mirror Amazon marketplace API request and reply bodies. They
 * cover catalog search, listings put, patch and get, token replies, orders and order items,
 * shipment confirmation, restricted data tokens, marketplace participations and product type
 * definitions. Each property's JSON key comes from its JsonProperty attribute, not the C# name, so
 * renaming a property keeps the mapping but editing an attribute string breaks it. Keys are
 * camelCase for catalog and listings types, snake_case for the token reply and PascalCase for the
 * order types. Free-form parts stay as JObject or JArray, and the classes hold no logic.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelveVo.Plugin.Marketplace.Amazon.Api;

public class CatalogItemSearchResults
{
    /// <summary>
    /// An int, so it reads 0 when the key is missing, while Items and Pagination stay null in that
    /// case.
    /// </summary>
    [JsonProperty("numberOfResults")]
    public int NumberOfResults { get; set; }

    [JsonProperty("items")]
    public List<CatalogItem> Items { get; set; }

    /// <summary>
    /// Pagination, or its NextToken, is null when the reply carries no token, so code that reads
    /// the token has to check both levels.
    /// </summary>
    [JsonProperty("pagination")]
    public CatalogItemPagination Pagination { get; set; }
}

public class CatalogItemPagination
{
    [JsonProperty("nextToken")]
    public string NextToken { get; set; }
}

public class CatalogItem
{
    [JsonProperty("asin")]
    public string Asin { get; set; }

    /// <summary>
    /// Kept as raw JSON instead of typed properties, so any attribute keys pass through untouched
    /// and reading one means walking the JObject by key.
    /// </summary>
    [JsonProperty("attributes")]
    public JObject Attributes { get; set; }

    /// <summary>
    /// Two-level nesting: one entry per marketplace, each with its own list of type/value pairs, so
    /// finding one identifier means matching MarketplaceId first and then IdentifierType.
    /// </summary>
    [JsonProperty("identifiers")]
    public List<CatalogItemIdentifiersByMarketplace> Identifiers { get; set; }

    [JsonProperty("productTypes")]
    public List<CatalogItemProductType> ProductTypes { get; set; }

    /// <summary>
    /// Like ProductTypes, this is one entry per marketplace, and it is null when the key is absent.
    /// </summary>
    [JsonProperty("summaries")]
    public List<CatalogItemSummary> Summaries { get; set; }
}

public class CatalogItemIdentifiersByMarketplace
{
    [JsonProperty("marketplaceId")]
    public string MarketplaceId { get; set; }

    [JsonProperty("identifiers")]
    public List<CatalogItemIdentifier> Identifiers { get; set; }
}

public class CatalogItemIdentifier
{
    [JsonProperty("identifierType")]
    public string IdentifierType { get; set; }

    [JsonProperty("identifier")]
    public string Identifier { get; set; }
}

public class CatalogItemProductType
{
    [JsonProperty("marketplaceId")]
    public string MarketplaceId { get; set; }

    [JsonProperty("productType")]
    public string ProductType { get; set; }
}

public class CatalogItemSummary
{
    [JsonProperty("marketplaceId")]
    public string MarketplaceId { get; set; }

    [JsonProperty("itemName")]
    public string ItemName { get; set; }

    [JsonProperty("brand")]
    public string Brand { get; set; }

    [JsonProperty("itemClassification")]
    public string ItemClassification { get; set; }
}

public class ListingsItemPutRequest
{
    [JsonProperty("productType")]
    public string ProductType { get; set; }

    [JsonProperty("requirements")]
    public string Requirements { get; set; }

    /// <summary>
    /// Serialized as-is, so whatever keys the JObject holds are sent without checks.
    /// </summary>
    [JsonProperty("attributes")]
    public JObject Attributes { get; set; }
}

public class ListingsItemPatchRequest
{
    [JsonProperty("productType")]
    public string ProductType { get; set; }

    /// <summary>
    /// Starts as an empty list, so operations can be added without a null check, and an empty list
    /// still serializes as an empty patches array.
    /// </summary>
    [JsonProperty("patches")]
    public List<PatchOperation> Patches { get; set; } = [];
}

public class PatchOperation
{
    /// <summary>
    /// Op and Path are free text, and nothing here checks them before they are sent.
    /// </summary>
    [JsonProperty("op")]
    public string Op { get; set; }

    [JsonProperty("path")]
    public string Path { get; set; }

    /// <summary>
    /// Typed as JArray even for a single value, so one value has to be wrapped in a one-element
    /// array.
    /// </summary>
    [JsonProperty("value")]
    public JArray Value { get; set; }
}

public class ListingsItemSubmissionResponse
{
    [JsonProperty("sku")]
    public string Sku { get; set; }

    /// <summary>
    /// A single string here, unlike ListingsItemSummary.Status, which is a list.
    /// </summary>
    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("submissionId")]
    public string SubmissionId { get; set; }

    /// <summary>
    /// Null when the reply has no issues key. Each issue carries its own severity and the attribute
    /// names it concerns.
    /// </summary>
    [JsonProperty("issues")]
    public List<ListingsIssue> Issues { get; set; }

    [JsonProperty("identifiers")]
    public List<ListingsItemIdentifier> Identifiers { get; set; }
}

public class ListingsIssue
{
    [JsonProperty("code")]
    public string Code { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("severity")]
    public string Severity { get; set; }

    [JsonProperty("attributeNames")]
    public List<string> AttributeNames { get; set; }

    [JsonProperty("categories")]
    public List<string> Categories { get; set; }
}

public class ListingsItemIdentifier
{
    [JsonProperty("marketplaceId")]
    public string MarketplaceId { get; set; }

    [JsonProperty("asin")]
    public string Asin { get; set; }
}

public class ListingsItem
{
    [JsonProperty("sku")]
    public string Sku { get; set; }

    [JsonProperty("summaries")]
    public List<ListingsItemSummary> Summaries { get; set; }

    [JsonProperty("issues")]
    public List<ListingsIssue> Issues { get; set; }

    /// <summary>
    /// Offers and fulfillment availability stay raw JSON arrays with no typed shape.
    /// </summary>
    [JsonProperty("offers")]
    public JArray Offers { get; set; }

    [JsonProperty("fulfillmentAvailability")]
    public JArray FulfillmentAvailability { get; set; }
}

public class ListingsItemSummary
{
    [JsonProperty("marketplaceId")]
    public string MarketplaceId { get; set; }

    [JsonProperty("asin")]
    public string Asin { get; set; }

    [JsonProperty("productType")]
    public string ProductType { get; set; }

    [JsonProperty("conditionType")]
    public string ConditionType { get; set; }

    /// <summary>
    /// A list, so one summary can report several statuses at once.
    /// </summary>
    [JsonProperty("status")]
    public List<string> Status { get; set; }

    [JsonProperty("itemName")]
    public string ItemName { get; set; }
}

public class LwaTokenResponse
{
    /// <summary>
    /// Success fields and error fields share one type, so the same deserialization handles either
    /// reply, and keys absent from the body keep their defaults.
    /// </summary>
    [JsonProperty("access_token")]
    public string AccessToken { get; set; }

    [JsonProperty("token_type")]
    public string TokenType { get; set; }

    /// <summary>
    /// Reads 0 when the key is absent, since int is not nullable.
    /// </summary>
    [JsonProperty("expires_in")]
    public int ExpiresIn { get; set; }

    [JsonProperty("error")]
    public string Error { get; set; }

    [JsonProperty("error_description")]
    public string ErrorDescription { get; set; }
}

public class GetOrderItemsResponse
{
    [JsonProperty("payload")]
    public OrderItemsList Payload { get; set; }
}

public class OrderItemsList
{
    /// <summary>
    /// OrderItems is null when the key is missing. A non-null NextToken is what code pages on.
    /// </summary>
    [JsonProperty("OrderItems")]
    public List<SpOrderItem> OrderItems { get; set; }

    [JsonProperty("NextToken")]
    public string NextToken { get; set; }

    [JsonProperty("AmazonOrderId")]
    public string AmazonOrderId { get; set; }
}

public class SpOrderItem
{
    [JsonProperty("ASIN")]
    public string Asin { get; set; }

    [JsonProperty("SellerSKU")]
    public string SellerSku { get; set; }

    [JsonProperty("OrderItemId")]
    public string OrderItemId { get; set; }

    [JsonProperty("Title")]
    public string Title { get; set; }

    /// <summary>
    /// Nullable, so a missing count reads null instead of 0; for example, a body without
    /// QuantityShipped leaves it null, not zero.
    /// </summary>
    [JsonProperty("QuantityOrdered")]
    public int? QuantityOrdered { get; set; }

    [JsonProperty("QuantityShipped")]
    public int? QuantityShipped { get; set; }

    /// <summary>
    /// Each Money field is null when its key is absent, so reading Amount needs a null check first.
    /// </summary>
    [JsonProperty("ItemPrice")]
    public Money ItemPrice { get; set; }

    [JsonProperty("ShippingPrice")]
    public Money ShippingPrice { get; set; }

    [JsonProperty("ItemTax")]
    public Money ItemTax { get; set; }

    [JsonProperty("ShippingTax")]
    public Money ShippingTax { get; set; }

    [JsonProperty("ShippingDiscount")]
    public Money ShippingDiscount { get; set; }

    [JsonProperty("ShippingDiscountTax")]
    public Money ShippingDiscountTax { get; set; }

    [JsonProperty("PromotionDiscount")]
    public Money PromotionDiscount { get; set; }

    [JsonProperty("PromotionDiscountTax")]
    public Money PromotionDiscountTax { get; set; }

    [JsonProperty("TaxCollection")]
    public TaxCollection TaxCollection { get; set; }
}

public class TaxCollection
{
    [JsonProperty("Model")]
    public string Model { get; set; }

    [JsonProperty("ResponsibleParty")]
    public string ResponsibleParty { get; set; }
}

public class ConfirmShipmentRequest
{
    [JsonProperty("marketplaceId")]
    public string MarketplaceId { get; set; }

    [JsonProperty("packageDetail")]
    public PackageDetail PackageDetail { get; set; }
}

public class PackageDetail
{
    [JsonProperty("packageReferenceId")]
    public string PackageReferenceId { get; set; }

    [JsonProperty("carrierCode")]
    public string CarrierCode { get; set; }

    [JsonProperty("carrierName")]
    public string CarrierName { get; set; }

    [JsonProperty("shippingMethod")]
    public string ShippingMethod { get; set; }

    [JsonProperty("trackingNumber")]
    public string TrackingNumber { get; set; }

    /// <summary>
    /// A plain string, so the date format is whatever the caller writes.
    /// </summary>
    [JsonProperty("shipDate")]
    public string ShipDate { get; set; }

    /// <summary>
    /// Starts empty, so items can be added directly, one entry per order item and quantity.
    /// </summary>
    [JsonProperty("orderItems")]
    public List<ConfirmShipmentOrderItem> OrderItems { get; set; } = [];
}

public class ConfirmShipmentOrderItem
{
    [JsonProperty("orderItemId")]
    public string OrderItemId { get; set; }

    /// <summary>
    /// Sent as 0 when never set, since int has no null.
    /// </summary>
    [JsonProperty("quantity")]
    public int Quantity { get; set; }
}

public class GetOrdersResponse
{
    [JsonProperty("payload")]
    public OrdersList Payload { get; set; }
}

public class OrdersList
{
    [JsonProperty("Orders")]
    public List<SpOrder> Orders { get; set; }

    [JsonProperty("NextToken")]
    public string NextToken { get; set; }

    /// <summary>
    /// Kept as text rather than a DateTime, like the date fields of SpOrder.
    /// </summary>
    [JsonProperty("LastUpdatedBefore")]
    public string LastUpdatedBefore { get; set; }
}

public class SpOrder
{
    [JsonProperty("AmazonOrderId")]
    public string AmazonOrderId { get; set; }

    [JsonProperty("SellerOrderId")]
    public string SellerOrderId { get; set; }

    [JsonProperty("PurchaseDate")]
    public string PurchaseDate { get; set; }

    [JsonProperty("LastUpdateDate")]
    public string LastUpdateDate { get; set; }

    [JsonProperty("OrderStatus")]
    public string OrderStatus { get; set; }

    [JsonProperty("FulfillmentChannel")]
    public string FulfillmentChannel { get; set; }

    [JsonProperty("SalesChannel")]
    public string SalesChannel { get; set; }

    [JsonProperty("ShipServiceLevel")]
    public string ShipServiceLevel { get; set; }

    [JsonProperty("OrderTotal")]
    public Money OrderTotal { get; set; }

    /// <summary>
    /// Nullable counts and flags tell "not sent" (null) apart from 0 or false.
    /// </summary>
    [JsonProperty("NumberOfItemsShipped")]
    public int? NumberOfItemsShipped { get; set; }

    [JsonProperty("NumberOfItemsUnshipped")]
    public int? NumberOfItemsUnshipped { get; set; }

    [JsonProperty("PaymentMethod")]
    public string PaymentMethod { get; set; }

    [JsonProperty("MarketplaceId")]
    public string MarketplaceId { get; set; }

    [JsonProperty("ShipmentServiceLevelCategory")]
    public string ShipmentServiceLevelCategory { get; set; }

    [JsonProperty("IsBusinessOrder")]
    public bool? IsBusinessOrder { get; set; }

    [JsonProperty("IsPrime")]
    public bool? IsPrime { get; set; }

    [JsonProperty("ShippingAddress")]
    public SpAddress ShippingAddress { get; set; }

    [JsonProperty("BuyerInfo")]
    public BuyerInfo BuyerInfo { get; set; }
}

public class Money
{
    [JsonProperty("CurrencyCode")]
    public string CurrencyCode { get; set; }

    /// <summary>
    /// Amount is text, so any arithmetic on it needs a parse first.
    /// </summary>
    [JsonProperty("Amount")]
    public string Amount { get; set; }
}

public class BuyerInfo
{
    [JsonProperty("BuyerEmail")]
    public string BuyerEmail { get; set; }
}

/// <summary>
/// Every part is an optional string, and any line can be null.
/// </summary>
public class SpAddress
{
    [JsonProperty("Name")]
    public string Name { get; set; }

    [JsonProperty("CompanyName")]
    public string CompanyName { get; set; }

    [JsonProperty("AddressLine1")]
    public string AddressLine1 { get; set; }

    [JsonProperty("AddressLine2")]
    public string AddressLine2 { get; set; }

    [JsonProperty("AddressLine3")]
    public string AddressLine3 { get; set; }

    [JsonProperty("City")]
    public string City { get; set; }

    [JsonProperty("County")]
    public string County { get; set; }

    [JsonProperty("StateOrRegion")]
    public string StateOrRegion { get; set; }

    [JsonProperty("PostalCode")]
    public string PostalCode { get; set; }

    [JsonProperty("CountryCode")]
    public string CountryCode { get; set; }

    [JsonProperty("Phone")]
    public string Phone { get; set; }
}

public static class AmazonSubmissionStatus
{
    /// <summary>
    /// Only the accepted status has a named value here.
    /// </summary>
    public const string Accepted = "ACCEPTED";
}

public class SpApiError
{
    [JsonProperty("code")]
    public string Code { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("details")]
    public string Details { get; set; }
}

public class CreateRestrictedDataTokenRequest
{
    /// <summary>
    /// Starts empty, so resources can be added without a null check.
    /// </summary>
    [JsonProperty("restrictedResources")]
    public List<RestrictedResource> RestrictedResources { get; set; } = [];
}

public class RestrictedResource
{
    [JsonProperty("method")]
    public string Method { get; set; }

    [JsonProperty("path")]
    public string Path { get; set; }

    /// <summary>
    /// Left null unless assigned.
    /// </summary>
    [JsonProperty("dataElements")]
    public List<string> DataElements { get; set; }
}

public class CreateRestrictedDataTokenResponse
{
    [JsonProperty("restrictedDataToken")]
    public string RestrictedDataToken { get; set; }

    [JsonProperty("expiresIn")]
    public int ExpiresIn { get; set; }
}

public class GetMarketplaceParticipationsResponse
{
    /// <summary>
    /// The payload is a list, one entry per marketplace.
    /// </summary>
    [JsonProperty("payload")]
    public List<MarketplaceParticipation> Payload { get; set; }
}

public class MarketplaceParticipation
{
    [JsonProperty("marketplace")]
    public SpMarketplace Marketplace { get; set; }

    [JsonProperty("participation")]
    public Participation Participation { get; set; }

    [JsonProperty("storeName")]
    public string StoreName { get; set; }
}

public class SpMarketplace
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("countryCode")]
    public string CountryCode { get; set; }
}

public class Participation
{
    /// <summary>
    /// Plain bools, so both read false when their keys are absent.
    /// </summary>
    [JsonProperty("isParticipating")]
    public bool IsParticipating { get; set; }

    [JsonProperty("hasSuspendedListings")]
    public bool HasSuspendedListings { get; set; }
}

public class ProductTypeList
{
    [JsonProperty("productTypes")]
    public List<ProductTypeInfo> ProductTypes { get; set; }
}

public class ProductTypeInfo
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("displayName")]
    public string DisplayName { get; set; }
}

public class ProductTypeDefinition
{
    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    /// <summary>
    /// The resource string sits three levels down (Schema.Link.Resource), and any level can be
    /// null.
    /// </summary>
    [JsonProperty("schema")]
    public ProductTypeSchemaLink Schema { get; set; }
}

public class ProductTypeSchemaLink
{
    [JsonProperty("link")]
    public SchemaLinkResource Link { get; set; }
}

public class SchemaLinkResource
{
    [JsonProperty("resource")]
    public string Resource { get; set; }
}
