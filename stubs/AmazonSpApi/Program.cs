// Stands in for Login with Amazon's token endpoint and the Selling Partner API endpoints that the plugin's AmazonHttpClient calls, plus routes of its own to place and cancel buyers' orders.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using AmazonSpApi;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(options =>
{
    options.SerializerOptions.PropertyNamingPolicy = null;
    options.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
});
builder.Services.AddSingleton<SpApiStore>();

var app = builder.Build();
var store = app.Services.GetRequiredService<SpApiStore>();

app.Use(async (context, next) =>
{
    context.Response.Headers["x-amzn-RequestId"] = Guid.NewGuid().ToString();
    // Every response reports a rate limit of 5 requests per second, whereas Amazon sends the limit
    // of the operation called.
    context.Response.Headers["x-amzn-RateLimit-Limit"] = "5.0";
    await next();
});

#region Helpers

static IResult Error(int status, string code, string message, string details = "") =>
    Results.Json(new { errors = new[] { new { code, message, details } } }, statusCode: status);

static IResult Lwa(int status, string error, string description) =>
    Results.Json(new { error, error_description = description }, statusCode: status);

static string[] List(string value) => (value ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

static string Stamp(DateTime value) => value.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);

static string Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

static string Decode(string token)
{
    try { return Encoding.UTF8.GetString(Convert.FromBase64String(token)); }
    catch (FormatException) { return null; }
}

// Checks the access token of the request; returns the refusal or null
IResult Authorize(HttpContext context, out Caller caller)
{
    string problem;
    (caller, problem) = store.CheckToken(context.Request.Headers["x-amz-access-token"].ToString(), context.Request.Method, context.Request.Path);
    return problem is null ? null : Error(403, "Unauthorized", "Access to requested resource is denied.", problem);
}

// Checks the marketplace of the request against the seller's; returns the refusal or null
IResult CheckMarketplace(Caller caller, string marketplaceId, string name = "marketplaceIds")
{
    if (string.IsNullOrEmpty(marketplaceId))
        return Error(400, "InvalidInput", $"Missing required '{name}'.");
    return caller.App.Marketplaces.Contains(marketplaceId) ? null : Error(400, "InvalidInput", $"Invalid '{name}' provided: {marketplaceId}. The seller does not participate in it.");
}

// Checks the seller of a listings path against the token
IResult CheckSeller(Caller caller, string sellerId) =>
    sellerId == caller.App.SellerId ? null : Error(403, "Unauthorized", "Access to requested resource is denied.", $"The seller ID '{sellerId}' does not belong to the access token.");

#endregion

#region Login with Amazon and tokens

app.MapPost("/auth/o2/token", async (HttpRequest request) =>
{
    var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
    string Field(string name) => form?[name].ToString();

    if (string.IsNullOrEmpty(Field("grant_type")))
        return Lwa(400, "invalid_request", "The request is missing a required parameter : grant_type");
    if (Field("grant_type") != "refresh_token")
        return Lwa(400, "unsupported_grant_type", "The authorization grant type is not supported by the authorization server");
    if (string.IsNullOrEmpty(Field("client_id")) || string.IsNullOrEmpty(Field("client_secret")))
        return Lwa(400, "invalid_request", "The request is missing a required parameter : client_id or client_secret");

    var seller = store.Apps.FirstOrDefault(item => item.ClientId == Field("client_id"));
    if (seller is null || seller.ClientSecret != Field("client_secret"))
        return Lwa(401, "invalid_client", "Client authentication failed");
    if (seller.RefreshToken != Field("refresh_token"))
        return Lwa(400, "invalid_grant", "The request has an invalid grant parameter : refresh_token");

    return Results.Json(new { access_token = store.IssueToken(seller), refresh_token = seller.RefreshToken, token_type = "bearer", expires_in = store.TokenLifetime });
});

app.MapPost("/tokens/2021-03-01/restrictedDataToken", (HttpContext context, JsonObject body) =>
{
    if (Authorize(context, out var caller) is { } denied)
        return denied;
    if (caller.Restricted)
        return Error(403, "Unauthorized", "Access to requested resource is denied.", "A restricted data token cannot create restricted data tokens.");

    var resources = body?["restrictedResources"] as JsonArray;
    if (resources is null || resources.Count == 0)
        return Error(400, "InvalidInput", "Missing required 'restrictedResources'.");

    foreach (var resource in resources)
    {
        var path = resource?["path"]?.GetValue<string>() ?? string.Empty;
        var method = resource?["method"]?.GetValue<string>();
        var elements = (resource?["dataElements"] as JsonArray ?? []).Select(node => node?.GetValue<string>()).ToList();
        if (method is not ("GET" or "PUT" or "POST" or "DELETE"))
            return Error(400, "InvalidInput", $"Invalid method '{method}' for the restricted resource {path}.");
        // Only order and shipment paths are accepted here, whereas Amazon also issues restricted
        // data tokens for other restricted operations such as report documents.
        if (!path.StartsWith("/orders/v0/orders") && !path.StartsWith("/mfn/v0/shipments"))
            return Error(400, "InvalidInput", $"The resource {path} is not a restricted operation.");
        if (elements.FirstOrDefault(element => element is not ("buyerInfo" or "shippingAddress" or "buyerTaxInformation")) is string unknown)
            return Error(400, "InvalidInput", $"Invalid data element '{unknown}' for the restricted resource {path}.");
    }

    return Results.Json(new { restrictedDataToken = store.IssueToken(caller.App, (JsonArray)resources.DeepClone()), expiresIn = store.TokenLifetime });
});

#endregion

#region Sellers

// Each of the seller's marketplaces that the store knows is reported as participating with no
// suspended listings, whereas Amazon reports the seller's actual state.
app.MapGet("/sellers/v1/marketplaceParticipations", (HttpContext context) =>
    Authorize(context, out var caller) ?? Results.Json(new
    {
        payload = caller.App.Marketplaces.Select(store.Marketplace).Where(item => item is not null).Select(item => new
        {
            marketplace = new { id = item.Id, countryCode = item.CountryCode, name = item.Name, defaultCurrencyCode = item.DefaultCurrencyCode, defaultLanguageCode = item.DefaultLanguageCode, domainName = item.DomainName },
            participation = new { isParticipating = true, hasSuspendedListings = false },
            storeName = caller.App.StoreName
        })
    }));

#endregion

#region Product types

app.MapGet("/definitions/2020-09-01/productTypes", (HttpContext context, string marketplaceIds, string keywords, string itemName) =>
{
    if ((Authorize(context, out var caller) ?? CheckMarketplace(caller, List(marketplaceIds).FirstOrDefault())) is { } denied)
        return denied;
    if (!string.IsNullOrEmpty(keywords) && !string.IsNullOrEmpty(itemName))
        return Error(400, "InvalidInput", "Only one of 'keywords' and 'itemName' may be given.");

    var words = (itemName ?? keywords ?? string.Empty).ToLowerInvariant()
        .Split([' ', ',', '-', '/', '.', '(', ')', '&'], StringSplitOptions.RemoveEmptyEntries)
        .Where(word => word != "*").ToList();
    bool Found(ProductTypeInfo type) => words.Count == 0 || words.Any(word =>
        type.Keywords.Append(type.Name).Append(type.DisplayName).Any(key => string.Equals(key, word, StringComparison.OrdinalIgnoreCase) || string.Equals(key + "s", word, StringComparison.OrdinalIgnoreCase)));

    return Results.Json(new
    {
        productTypes = store.ProductTypes.Where(Found).Select(type => new { name = type.Name, displayName = type.DisplayName, marketplaceIds = List(marketplaceIds) }),
        productTypeVersion = "LOCAL.1"
    });
});

app.MapGet("/definitions/2020-09-01/productTypes/{productType}", (HttpContext context, string productType, string marketplaceIds, string requirements, string locale) =>
{
    if ((Authorize(context, out var caller) ?? CheckMarketplace(caller, List(marketplaceIds).FirstOrDefault())) is { } denied)
        return denied;

    requirements ??= "LISTING";
    var schema = store.GetSchema(productType, requirements);
    if (schema is null)
        return Error(404, "NotFound", $"Product type definition for '{productType}' and requirements '{requirements}' was not found.");

    var link = $"{context.Request.Scheme}://{context.Request.Host}/schemas/{productType.ToUpperInvariant()}.json" + (requirements == "LISTING" ? string.Empty : $"?requirements={requirements}");
    return Results.Json(new
    {
        schema = new { link = new { resource = link, verb = "GET" }, checksum = Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(schema.ToJsonString()))) },
        requirements,
        requirementsEnforced = "ENFORCED",
        propertyGroups = schema["propertyGroups"],
        locale = locale ?? "DEFAULT",
        marketplaceIds = List(marketplaceIds),
        productType = productType.ToUpperInvariant(),
        displayName = store.ProductTypes.First(type => string.Equals(type.Name, productType, StringComparison.OrdinalIgnoreCase)).DisplayName,
        productTypeVersion = new { version = "LOCAL.1", latest = true, releaseCandidate = false }
    });
});

// The schema documents themselves (Amazon serves them from presigned links without a token)
app.MapGet("/schemas/{name}.json", (string name, string requirements) =>
    store.GetSchema(name, requirements ?? "LISTING") is { } schema
        ? Results.Text(schema.ToJsonString(), "application/json")
        : Results.NotFound());

#endregion

#region Catalog items

app.MapGet("/catalog/2022-04-01/items", (HttpContext context, string marketplaceIds, string identifiers, string identifiersType, string keywords, string includedData, int? pageSize, string pageToken, string sellerId) =>
{
    var marketplaces = List(marketplaceIds);
    if ((Authorize(context, out var caller) ?? CheckMarketplace(caller, marketplaces.FirstOrDefault())) is { } denied)
        return denied;

    var codes = List(identifiers);
    if (codes.Length > 0 == !string.IsNullOrEmpty(keywords))
        return Error(400, "InvalidInput", "Exactly one of 'identifiers' and 'keywords' must be given.");
    if (codes.Length > 20)
        return Error(400, "InvalidInput", "No more than 20 identifiers may be given.");
    if (codes.Length > 0 && string.IsNullOrEmpty(identifiersType))
        return Error(400, "InvalidInput", "Missing required 'identifiersType' for 'identifiers'.");
    if (identifiersType?.ToUpperInvariant() is not (null or "ASIN" or "EAN" or "GTIN" or "ISBN" or "JAN" or "MINSAN" or "SKU" or "UPC"))
        return Error(400, "InvalidInput", $"Invalid 'identifiersType': {identifiersType}.");
    if (identifiersType?.ToUpperInvariant() == "SKU" && sellerId != caller.App.SellerId)
        return Error(400, "InvalidInput", "A valid 'sellerId' is required when 'identifiersType' is SKU.");
    if (pageSize is < 1 or > 20)
        return Error(400, "InvalidInput", "'pageSize' must be between 1 and 20.");

    lock (store.Gate)
    {
        var found = codes.Length == 0
            ? store.Catalog.Values.Where(item => List(keywords).Any(word => item.Attributes["item_name"]?.ToJsonString().Contains(word, StringComparison.OrdinalIgnoreCase) == true))
            : identifiersType.ToUpperInvariant() == "SKU"
                ? codes.Select(sku => store.Listings.GetValueOrDefault((sellerId, sku))?.Asin).Where(asin => asin is not null).Select(asin => store.Catalog.GetValueOrDefault(asin)).Where(item => item is not null)
                : store.FindCatalogItems(identifiersType, codes);
        var items = found.Where(item => marketplaces.Any(item.Marketplaces.Contains)).OrderBy(item => item.Asin).ToList();

        var data = List(includedData ?? "summaries");
        var size = pageSize ?? 10;
        var offset = int.TryParse(Decode(pageToken ?? string.Empty), out var start) ? start : 0;
        var page = items.Skip(offset).Take(size).ToList();
        var inMarketplaces = (CatalogItem item) => marketplaces.Where(item.Marketplaces.Contains).ToList();

        // Refinements and sales ranks are always empty and each image is a 500 by 500 MAIN image,
        // whereas Amazon fills these from its catalog.
        return Results.Json(new
        {
            numberOfResults = items.Count,
            pagination = new { nextToken = offset + size < items.Count ? Encode((offset + size).ToString(CultureInfo.InvariantCulture)) : null, previousToken = offset > 0 ? Encode(Math.Max(0, offset - size).ToString(CultureInfo.InvariantCulture)) : null },
            refinements = new { brands = Array.Empty<object>(), classifications = Array.Empty<object>() },
            items = page.Select(item => new
            {
                asin = item.Asin,
                attributes = data.Contains("attributes") ? item.Attributes : null,
                identifiers = data.Contains("identifiers") ? inMarketplaces(item).Select(id => new { marketplaceId = id, identifiers = item.Identifiers.Select(pair => new { identifierType = pair.Type, identifier = pair.Value }) }) : null,
                images = data.Contains("images") ? inMarketplaces(item).Select(id => new
                {
                    marketplaceId = id,
                    images = (item.Attributes["main_product_image_locator"] as JsonArray ?? []).Select(image => new { variant = "MAIN", link = image?["media_location"]?.GetValue<string>(), height = 500, width = 500 })
                }) : null,
                productTypes = data.Contains("productTypes") ? inMarketplaces(item).Select(id => new { marketplaceId = id, productType = item.ProductType }) : null,
                salesRanks = data.Contains("salesRanks") ? inMarketplaces(item).Select(id => new { marketplaceId = id, classificationRanks = Array.Empty<object>(), displayGroupRanks = Array.Empty<object>() }) : null,
                summaries = data.Contains("summaries") ? inMarketplaces(item).Select(id => new
                {
                    marketplaceId = id,
                    brand = SpApiStore.Value(item.Attributes, "brand"),
                    itemClassification = item.Classification,
                    itemName = SpApiStore.Value(item.Attributes, "item_name"),
                    manufacturer = SpApiStore.Value(item.Attributes, "manufacturer")
                }) : null
            })
        });
    }
});

#endregion

#region Listings items

const string listingPath = "/listings/2021-08-01/items/{sellerId}/{sku}";

app.MapPut(listingPath, (HttpContext context, string sellerId, string sku, string marketplaceIds, string mode, string includedData, JsonObject body) =>
{
    var marketplaceId = List(marketplaceIds).FirstOrDefault();
    if ((Authorize(context, out var caller) ?? CheckSeller(caller, sellerId) ?? CheckMarketplace(caller, marketplaceId)) is { } denied)
        return denied;
    if (mode is not (null or "VALIDATION_PREVIEW"))
        return Error(400, "InvalidInput", $"Invalid 'mode': {mode}.");

    var productType = body?["productType"]?.GetValue<string>()?.ToUpperInvariant();
    var requirements = body?["requirements"]?.GetValue<string>() ?? "LISTING";
    var attributes = body?["attributes"] as JsonObject;

    lock (store.Gate)
    {
        var issues = store.CheckListing(sku, productType, requirements, attributes, marketplaceId);
        var valid = !issues.Any(issue => issue["severity"].GetValue<string>() == "ERROR");
        Listing listing = null;

        // A valid listing is stored at once, so a following GET sees it, whereas Amazon processes
        // an ACCEPTED submission afterwards.
        if (valid && mode is null)
        {
            var existing = store.Listings.GetValueOrDefault((sellerId, sku));
            listing = new Listing
            {
                SellerId = sellerId, Sku = sku, ProductType = productType, Requirements = requirements, Asin = existing?.Asin,
                Attributes = (JsonObject)attributes.DeepClone(), CreatedUtc = existing?.CreatedUtc ?? DateTime.UtcNow, Issues = issues
            };
            store.SaveListing(listing, marketplaceId);
        }

        return Results.Json(new
        {
            sku,
            status = mode is null ? (valid ? "ACCEPTED" : "INVALID") : (valid ? "VALID" : "INVALID"),
            submissionId = Guid.NewGuid().ToString("N"),
            issues,
            identifiers = listing is not null && List(includedData).Contains("identifiers") ? new[] { new { marketplaceId, asin = listing.Asin } } : null
        });
    }
});

app.MapMethods(listingPath, ["PATCH"], (HttpContext context, string sellerId, string sku, string marketplaceIds, string mode, JsonObject body) =>
{
    var marketplaceId = List(marketplaceIds).FirstOrDefault();
    if ((Authorize(context, out var caller) ?? CheckSeller(caller, sellerId) ?? CheckMarketplace(caller, marketplaceId)) is { } denied)
        return denied;

    lock (store.Gate)
    {
        if (!store.Listings.TryGetValue((sellerId, sku), out var listing))
            return Error(404, "NotFound", $"The listing with SKU '{sku}' was not found for the seller {sellerId}.");
        if (body?["patches"] is not JsonArray { Count: > 0 } patches)
            return Error(400, "InvalidInput", "Missing required 'patches'.");

        var attributes = (JsonObject)listing.Attributes.DeepClone();
        var issues = new List<JsonObject>();
        foreach (var patch in patches)
        {
            var op = patch?["op"]?.GetValue<string>();
            var path = patch?["path"]?.GetValue<string>() ?? string.Empty;
            var name = path.StartsWith("/attributes/") ? path["/attributes/".Length..] : null;
            if (string.IsNullOrEmpty(name) || name.Contains('/') || op is not ("add" or "replace" or "merge" or "delete"))
                issues.Add(SpApiStore.Issue("4000002", $"The patch '{op} {path}' is not valid.", "ERROR"));
            else if (op == "delete")
                attributes.Remove(name);
            else if (patch["value"] is not JsonArray value)
                issues.Add(SpApiStore.Issue("4000002", $"The patch '{op} {path}' has no value array.", "ERROR", name));
            else
                attributes[name] = value.DeepClone();
        }

        var productType = body["productType"]?.GetValue<string>()?.ToUpperInvariant() ?? listing.ProductType;
        if (issues.Count == 0)
            issues = store.CheckListing(sku, productType, listing.Requirements, attributes, marketplaceId);
        var valid = !issues.Any(issue => issue["severity"].GetValue<string>() == "ERROR");

        if (valid && mode is null)
        {
            listing.ProductType = productType;
            listing.Attributes = attributes;
            listing.Issues = issues;
            store.SaveListing(listing, marketplaceId);
        }

        return Results.Json(new
        {
            sku,
            status = mode is null ? (valid ? "ACCEPTED" : "INVALID") : (valid ? "VALID" : "INVALID"),
            submissionId = Guid.NewGuid().ToString("N"),
            issues
        });
    }
});

app.MapGet(listingPath, (HttpContext context, string sellerId, string sku, string marketplaceIds, string includedData) =>
{
    var marketplaces = List(marketplaceIds);
    if ((Authorize(context, out var caller) ?? CheckSeller(caller, sellerId) ?? CheckMarketplace(caller, marketplaces.FirstOrDefault())) is { } denied)
        return denied;

    lock (store.Gate)
    {
        if (!store.Listings.TryGetValue((sellerId, sku), out var listing) || !marketplaces.Any(listing.Marketplaces.Contains))
            return Error(404, "NotFound", $"The listing with SKU '{sku}' was not found for the seller {sellerId}.");

        var data = List(includedData ?? "summaries");
        var here = marketplaces.Where(listing.Marketplaces.Contains).ToList();
        var quantity = SpApiStore.GetQuantity(listing);
        var offers = here.Select(id => (Id: id, Offer: SpApiStore.GetOfferPrice(listing, id))).Where(pair => pair.Offer.Price is not null).ToList();
        var buyable = offers.Count > 0 && quantity is null or > 0 && listing.Requirements != "LISTING_PRODUCT_ONLY";

        return Results.Json(new
        {
            sku,
            summaries = data.Contains("summaries") ? here.Select(id => new
            {
                marketplaceId = id,
                asin = listing.Asin,
                productType = store.Catalog.GetValueOrDefault(listing.Asin)?.ProductType ?? listing.ProductType,
                conditionType = SpApiStore.Value(listing.Attributes, "condition_type"),
                status = buyable ? new[] { "BUYABLE", "DISCOVERABLE" } : ["DISCOVERABLE"],
                itemName = SpApiStore.Value(listing.Attributes, "item_name") ?? SpApiStore.Value(store.Catalog.GetValueOrDefault(listing.Asin)?.Attributes, "item_name"),
                createdDate = Stamp(listing.CreatedUtc),
                lastUpdatedDate = Stamp(listing.UpdatedUtc)
            }) : null,
            attributes = data.Contains("attributes") ? listing.Attributes : null,
            issues = data.Contains("issues") ? listing.Issues : null,
            offers = data.Contains("offers") ? offers.Select(pair => new
            {
                marketplaceId = pair.Id,
                offerType = "B2C",
                price = new { currencyCode = pair.Offer.Currency, amount = pair.Offer.Price.Value.ToString("0.00", CultureInfo.InvariantCulture) },
                audience = new { value = "ALL", displayName = "Sell on Amazon" }
            }) : null,
            fulfillmentAvailability = data.Contains("fulfillmentAvailability") && listing.Attributes["fulfillment_availability"] is not null
                ? new[] { new { fulfillmentChannelCode = "DEFAULT", quantity = quantity ?? 0 } }
                : null
        });
    }
});

app.MapDelete(listingPath, (HttpContext context, string sellerId, string sku, string marketplaceIds) =>
{
    if ((Authorize(context, out var caller) ?? CheckSeller(caller, sellerId) ?? CheckMarketplace(caller, List(marketplaceIds).FirstOrDefault())) is { } denied)
        return denied;

    lock (store.Gate)
    {
        if (!store.Listings.TryGetValue((sellerId, sku), out var listing))
            return Error(404, "NotFound", $"The listing with SKU '{sku}' was not found for the seller {sellerId}.");

        foreach (var id in List(marketplaceIds))
            listing.Marketplaces.Remove(id);
        if (listing.Marketplaces.Count == 0)
            store.Listings.Remove((sellerId, sku));

        return Results.Json(new { sku, status = "ACCEPTED", submissionId = Guid.NewGuid().ToString("N"), issues = Array.Empty<object>() });
    }
});

#endregion

#region Orders

object OrderJson(Order order, Caller caller)
{
    var address = order.Address ?? new Address();
    // Payment method, order type, ship service category and the business, Prime, premium and
    // replacement flags are fixed. The latest ship date is always two days after purchase, whereas
    // Amazon reports each order's own values.
    return new
    {
        order.AmazonOrderId,
        PurchaseDate = SpApiStore.Date(order.PurchaseUtc),
        LastUpdateDate = SpApiStore.Date(order.LastUpdateUtc),
        OrderStatus = order.Status,
        order.FulfillmentChannel,
        SalesChannel = store.Marketplace(order.MarketplaceId)?.Name,
        order.ShipServiceLevel,
        OrderTotal = order.Status == "Pending" ? null : SpApiStore.Money(order.Currency, order.Total),
        NumberOfItemsShipped = order.Lines.Sum(line => line.QuantityShipped),
        NumberOfItemsUnshipped = order.Status == "Canceled" ? 0 : order.Lines.Sum(line => line.Quantity - line.QuantityShipped),
        PaymentMethod = "Other",
        PaymentMethodDetails = new[] { "Standard" },
        order.MarketplaceId,
        ShipmentServiceLevelCategory = "Standard",
        OrderType = "StandardOrder",
        EarliestShipDate = SpApiStore.Date(order.PurchaseUtc),
        LatestShipDate = SpApiStore.Date(order.PurchaseUtc.AddDays(2)),
        IsBusinessOrder = false,
        IsPrime = false,
        IsPremiumOrder = false,
        IsReplacementOrder = false,
        ShippingAddress = caller.DataElements.Contains("shippingAddress")
            ? address
            : new Address { City = address.City, StateOrRegion = address.StateOrRegion, PostalCode = address.PostalCode, CountryCode = address.CountryCode },
        BuyerInfo = caller.DataElements.Contains("buyerInfo") ? new { BuyerEmail = order.BuyerEmail, BuyerName = order.BuyerName } : new { BuyerEmail = (string)null, BuyerName = (string)null }
    };
}

// Unlike Amazon's getOrders, this takes no CreatedBefore, FulfillmentChannels or BuyerEmail filter
// and does not require LastUpdatedBefore to lie at least two minutes in the past.
app.MapGet("/orders/v0/orders", (HttpContext context, string MarketplaceIds, string LastUpdatedAfter, string LastUpdatedBefore, string CreatedAfter, string OrderStatuses, int? MaxResultsPerPage, string NextToken) =>
{
    if (Authorize(context, out var caller) is { } denied)
        return denied;

    // A next token holds the query it continues: offset|marketplaces|updated after|updated before|created after|statuses|page size
    var query = NextToken is null ? null : Decode(NextToken)?.Split('|');
    if (NextToken is not null && query?.Length != 7)
        return Error(400, "InvalidInput", "Invalid 'NextToken'.");
    if (query is null)
    {
        if (List(MarketplaceIds).Length == 0 || List(MarketplaceIds).Any(id => !caller.App.Marketplaces.Contains(id)))
            return CheckMarketplace(caller, List(MarketplaceIds).FirstOrDefault(id => !caller.App.Marketplaces.Contains(id)), "MarketplaceIds");
        if (string.IsNullOrEmpty(LastUpdatedAfter) == string.IsNullOrEmpty(CreatedAfter))
            return Error(400, "InvalidInput", "Exactly one of 'CreatedAfter' and 'LastUpdatedAfter' must be given.");
        if (MaxResultsPerPage is < 1 or > 100)
            return Error(400, "InvalidInput", "'MaxResultsPerPage' must be between 1 and 100.");
        query = ["0", MarketplaceIds, LastUpdatedAfter, LastUpdatedBefore, CreatedAfter, OrderStatuses, (MaxResultsPerPage ?? 100).ToString(CultureInfo.InvariantCulture)];
    }

    DateTime? Parse(string text) => string.IsNullOrEmpty(text) ? null : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
    DateTime? updatedAfter, updatedBefore, createdAfter;
    try { (updatedAfter, updatedBefore, createdAfter) = (Parse(query[2]), Parse(query[3]), Parse(query[4])); }
    catch (FormatException) { return Error(400, "InvalidInput", "Dates must be given in ISO 8601 format."); }

    var now = DateTime.UtcNow;
    lock (store.Gate)
    {
        var orders = store.Orders
            .Where(order => order.SellerId == caller.App.SellerId && List(query[1]).Contains(order.MarketplaceId))
            .Where(order => (updatedAfter is null || order.LastUpdateUtc >= updatedAfter) && (updatedBefore is null || order.LastUpdateUtc <= updatedBefore) && (createdAfter is null || order.PurchaseUtc >= createdAfter))
            .Where(order => string.IsNullOrEmpty(query[5]) || List(query[5]).Contains(order.Status))
            .OrderBy(order => updatedAfter is null ? order.PurchaseUtc : order.LastUpdateUtc).ThenBy(order => order.AmazonOrderId)
            .ToList();
        var offset = int.Parse(query[0], CultureInfo.InvariantCulture);
        var size = int.Parse(query[6], CultureInfo.InvariantCulture);
        query[0] = (offset + size).ToString(CultureInfo.InvariantCulture);

        return Results.Json(new
        {
            payload = new
            {
                Orders = orders.Skip(offset).Take(size).Select(order => OrderJson(order, caller)),
                NextToken = offset + size < orders.Count ? Encode(string.Join('|', query)) : null,
                LastUpdatedBefore = updatedAfter is null ? null : SpApiStore.Date(updatedBefore ?? now),
                CreatedBefore = createdAfter is null ? null : SpApiStore.Date(now)
            }
        });
    }
});

app.MapGet("/orders/v0/orders/{orderId}/orderItems", (HttpContext context, string orderId) =>
{
    if (Authorize(context, out var caller) is { } denied)
        return denied;

    lock (store.Gate)
    {
        var order = store.Orders.FirstOrDefault(item => item.AmazonOrderId == orderId && item.SellerId == caller.App.SellerId);
        if (order is null)
            return Error(404, "NotFound", $"The order {orderId} was not found.");

        var zero = SpApiStore.Money(order.Currency, 0);
        var priced = order.Status != "Pending";
        // Shipping discounts are always zero and promotion ids empty, and every item is a new item
        // that is not a gift, whereas Amazon reports each item's own values.
        return Results.Json(new
        {
            payload = new
            {
                order.AmazonOrderId,
                OrderItems = order.Lines.Select(line => new
                {
                    ASIN = line.Asin,
                    SellerSKU = line.Sku,
                    line.OrderItemId,
                    line.Title,
                    QuantityOrdered = line.Quantity,
                    line.QuantityShipped,
                    ProductInfo = new { NumberOfItems = "1" },
                    ItemPrice = priced ? SpApiStore.Money(order.Currency, line.ItemPrice) : null,
                    ItemTax = priced ? SpApiStore.Money(order.Currency, line.ItemTax) : null,
                    ShippingPrice = priced ? SpApiStore.Money(order.Currency, line.ShippingPrice) : null,
                    ShippingTax = priced ? SpApiStore.Money(order.Currency, line.ShippingTax) : null,
                    ShippingDiscount = priced ? zero : null,
                    ShippingDiscountTax = priced ? zero : null,
                    PromotionDiscount = priced ? SpApiStore.Money(order.Currency, line.PromotionDiscount) : null,
                    PromotionDiscountTax = priced ? SpApiStore.Money(order.Currency, line.PromotionDiscountTax) : null,
                    PromotionIds = Array.Empty<string>(),
                    IsGift = "false",
                    ConditionId = "New",
                    ConditionSubtypeId = "New",
                    IsTransparency = false,
                    TaxCollection = new { Model = line.TaxCollectionModel, ResponsibleParty = line.TaxExcluded ? "Amazon Services, Inc." : null }
                })
            }
        });
    }
});

app.MapPost("/orders/v0/orders/{orderId}/shipmentConfirmation", (HttpContext context, string orderId, JsonObject body) =>
{
    if (Authorize(context, out var caller) is { } denied)
        return denied;

    lock (store.Gate)
    {
        var order = store.Orders.FirstOrDefault(item => item.AmazonOrderId == orderId && item.SellerId == caller.App.SellerId);
        if (order is null)
            return Error(404, "NotFound", $"The order {orderId} was not found.");
        if (body?["marketplaceId"]?.GetValue<string>() != order.MarketplaceId)
            return Error(400, "InvalidInput", $"The 'marketplaceId' must be the order's marketplace {order.MarketplaceId}.");
        if (order.Status is "Canceled" or "Pending")
            return Error(400, "InvalidInput", $"The order {orderId} is {order.Status} and cannot be shipped.");

        var package = body["packageDetail"];
        foreach (var field in new[] { "packageReferenceId", "carrierCode", "trackingNumber", "shipDate" })
            if (string.IsNullOrWhiteSpace(package?[field]?.ToString()))
                return Error(400, "InvalidInput", $"Missing required 'packageDetail.{field}'.");
        if (!DateTime.TryParse(package["shipDate"].ToString().Replace(" UTC", "Z"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out _))
            return Error(400, "InvalidInput", $"Invalid 'packageDetail.shipDate': {package["shipDate"]}.");
        if (package["carrierCode"].ToString() == "Other" && string.IsNullOrWhiteSpace(package["carrierName"]?.ToString()))
            return Error(400, "InvalidInput", "The 'carrierName' is required when the 'carrierCode' is Other.");
        if (package["orderItems"] is not JsonArray { Count: > 0 } items)
            return Error(400, "InvalidInput", "Missing required 'packageDetail.orderItems'.");

        var shipped = new List<(OrderLine Line, int Quantity)>();
        foreach (var item in items)
        {
            var line = order.Lines.FirstOrDefault(entry => entry.OrderItemId == item?["orderItemId"]?.ToString());
            var quantity = (int)(SchemaValidator.Number(item?["quantity"]) ?? 0);
            if (line is null)
                return Error(400, "InvalidInput", $"The order item '{item?["orderItemId"]}' is not in the order {orderId}.");
            if (quantity < 1 || quantity > line.Quantity - line.QuantityShipped - shipped.Where(pair => pair.Line == line).Sum(pair => pair.Quantity))
                return Error(400, "InvalidInput", $"The quantity {quantity} of the order item {line.OrderItemId} is more than its unshipped quantity {line.Quantity - line.QuantityShipped}.");
            shipped.Add((line, quantity));
        }

        foreach (var (line, quantity) in shipped)
            line.QuantityShipped += quantity;
        order.Packages.Add(package.DeepClone());
        order.Status = order.Lines.All(line => line.QuantityShipped == line.Quantity) ? "Shipped" : "PartiallyShipped";
        order.LastUpdateUtc = DateTime.UtcNow;

        return Results.NoContent();
    }
});

#endregion

#region Routes of the stand-in (a buyer's orders)

object OrderSummary(Order order) => new
{
    order.AmazonOrderId,
    order.SellerId,
    order.MarketplaceId,
    OrderStatus = order.Status,
    PurchaseDate = SpApiStore.Date(order.PurchaseUtc),
    LastUpdateDate = SpApiStore.Date(order.LastUpdateUtc),
    OrderTotal = SpApiStore.Money(order.Currency, order.Total),
    Items = order.Lines.Select(line => new { line.OrderItemId, SellerSKU = line.Sku, ASIN = line.Asin, line.Title, QuantityOrdered = line.Quantity, line.QuantityShipped, ItemPrice = SpApiStore.Money(order.Currency, line.ItemPrice) }),
    order.Packages
};

app.MapPost("/_stub/orders", (JsonObject body) =>
{
    var sellerId = body?["sellerId"]?.GetValue<string>() ?? store.Apps.FirstOrDefault()?.SellerId;
    var seller = store.Apps.FirstOrDefault(item => item.SellerId == sellerId);
    if (seller is null)
        return Error(400, "InvalidInput", $"Unknown seller '{sellerId}'.");
    var marketplaceId = body["marketplaceId"]?.GetValue<string>() ?? seller.Marketplaces.FirstOrDefault();
    if (!seller.Marketplaces.Contains(marketplaceId))
        return Error(400, "InvalidInput", $"The seller {sellerId} does not sell in the marketplace {marketplaceId}.");
    if (body["items"] is not JsonArray { Count: > 0 } items)
        return Error(400, "InvalidInput", "The order needs 'items' [{sku, quantity}].");
    var status = body["status"]?.GetValue<string>() ?? "Unshipped";
    if (status is not ("Unshipped" or "Pending"))
        return Error(400, "InvalidInput", "An order is placed as Unshipped or Pending.");
    var fulfillmentChannel = body["fulfillmentChannel"]?.GetValue<string>() ?? "MFN";
    if (fulfillmentChannel is not ("MFN" or "AFN"))
        return Error(400, "InvalidInput", "An order is fulfilled by the merchant (MFN) or by Amazon (AFN).");

    var marketplace = store.Marketplace(marketplaceId);
    var address = System.Text.Json.JsonSerializer.Deserialize<Address>(body["address"] ?? new JsonObject(), new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new Address();
    address.CountryCode ??= marketplace?.CountryCode;
    var taxRate = SchemaValidator.Number(body["taxRate"]) ?? 0;
    var now = DateTime.UtcNow;

    lock (store.Gate)
    {
        var order = new Order
        {
            SellerId = sellerId, MarketplaceId = marketplaceId, PurchaseUtc = now, LastUpdateUtc = now, Status = status, FulfillmentChannel = fulfillmentChannel,
            ShipServiceLevel = body["shipServiceLevel"]?.GetValue<string>() ?? $"Std {marketplace?.CountryCode} Dom", Currency = marketplace?.DefaultCurrencyCode,
            BuyerEmail = body["buyer"]?["email"]?.GetValue<string>() ?? $"buyer{Random.Shared.Next(1000, 9999)}@marketplace.amazon.com",
            BuyerName = body["buyer"]?["name"]?.GetValue<string>() ?? address.Name, Address = address
        };
        var taken = new List<(Listing Listing, int Quantity)>();

        foreach (var item in items)
        {
            var sku = item?["sku"]?.GetValue<string>();
            var quantity = (int)(SchemaValidator.Number(item?["quantity"]) ?? 1);
            if (string.IsNullOrEmpty(sku) || quantity < 1)
                return Error(400, "InvalidInput", "Each item needs a 'sku' and a 'quantity' of at least 1.");

            var listing = store.Listings.GetValueOrDefault((sellerId, sku));
            decimal? price;
            if (listing is not null && listing.Marketplaces.Contains(marketplaceId))
            {
                (price, var currency) = SpApiStore.GetOfferPrice(listing, marketplaceId);
                order.Currency = currency ?? order.Currency;
                var available = SpApiStore.GetQuantity(listing);
                if (price is null)
                    return Error(400, "InvalidInput", $"The listing {sku} has no price and cannot be bought.");
                if (available < quantity + taken.Where(pair => pair.Listing == listing).Sum(pair => pair.Quantity))
                    return Error(400, "InvalidInput", $"The listing {sku} offers only {available} item(s).");
                taken.Add((listing, quantity));
            }
            else if ((price = SchemaValidator.Number(item["price"])) is null)
                return Error(400, "InvalidInput", $"The seller has no listing {sku} in {marketplaceId}; give a 'price' to order it anyway.");

            var line = new OrderLine
            {
                OrderItemId = Random.Shared.NextInt64(10_000_000_000_000, 99_999_999_999_999).ToString(CultureInfo.InvariantCulture),
                Asin = listing?.Asin ?? "B0" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{sellerId}|{sku}")))[..8],
                Sku = sku,
                Title = SpApiStore.Value(listing?.Attributes, "item_name") ?? SpApiStore.Value(store.Catalog.GetValueOrDefault(listing?.Asin ?? string.Empty)?.Attributes, "item_name") ?? item["title"]?.GetValue<string>() ?? sku,
                Quantity = quantity,
                ItemPrice = Math.Round(price.Value * quantity, 2),
                ShippingPrice = order.Lines.Count == 0 ? SchemaValidator.Number(body["shippingPrice"]) ?? 0 : 0,
                PromotionDiscount = SchemaValidator.Number(item["promotionDiscount"]) ?? 0,
                TaxCollectionModel = item["taxCollectionModel"]?.GetValue<string>() ?? "MarketplaceFacilitator"
            };
            (line.ItemTax, line.ShippingTax, line.PromotionDiscountTax) =
                (line.TaxOf(line.ItemPrice, taxRate), line.TaxOf(line.ShippingPrice, taxRate), line.TaxOf(line.PromotionDiscount, taxRate));
            order.Lines.Add(line);
        }

        // The bought items leave the listings' stock
        foreach (var (listing, quantity) in taken)
            if (listing.Attributes["fulfillment_availability"]?[0] is JsonObject availability && SpApiStore.GetQuantity(listing) is int available)
                availability["quantity"] = available - quantity;

        order.AmazonOrderId = store.NextOrderId(marketplace);
        store.Orders.Add(order);
        return Results.Json(OrderSummary(order), statusCode: 201);
    }
});

app.MapPost("/_stub/orders/{orderId}/cancel", (string orderId) =>
{
    lock (store.Gate)
    {
        var order = store.Orders.FirstOrDefault(item => item.AmazonOrderId == orderId);
        if (order is null)
            return Error(404, "NotFound", $"The order {orderId} was not found.");
        if (order.Status is "Shipped" or "PartiallyShipped" or "Canceled")
            return Error(400, "InvalidInput", $"The order {orderId} is {order.Status} and cannot be canceled.");

        order.Status = "Canceled";
        order.LastUpdateUtc = DateTime.UtcNow;
        return Results.Json(OrderSummary(order));
    }
});

app.MapGet("/_stub/orders", () =>
{
    lock (store.Gate)
        return Results.Json(store.Orders.Select(OrderSummary).ToList());
});

#endregion

app.Run();
