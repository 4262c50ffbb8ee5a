/*
 * Drives category and attribute mapping for one Amazon account through the admin endpoints of an
 * in-memory shop host whose SP-API calls go to host.SpApi. Each host test first calls StartAsync,
 * which inserts the account and hands back the host, its client and the account; the caller owns
 * the host and disposes it. PostAsync sends form fields and fails the test on any non-success
 * status before returning the body, which the tests parse as JSON or search as HTML. The last test
 * feeds a hand-written product type schema straight to ProductTypeSchemaParser, without a host.
 */
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using MelveVo.Plugin.Marketplace.Amazon.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelveVo.Plugin.Marketplace.Amazon.Tests;

public class MappingTests
{
    #region Utilities

    /// <summary>
    /// Starts the host with one account of the stand-in's seller
    /// </summary>
    static async Task<(ShopHost Host, HttpClient Client, AmazonAccount Account)> StartAsync()
    {
        // The host is not disposed here; each test takes it over with await using, which also
        // disposes host.SpApi through ShopHost.DisposeAsync.
        var host = new ShopHost();
        // CreateClient starts the in-memory server before the account service is resolved from it.
        var client = host.CreateClient();
        // DefaultProductType "PRODUCT" comes back later as the inherited product type of a
        // category that has no mapping of its own.
        var account = new AmazonAccount
        {
            Name = "Shop", Active = true, StoreId = 1, MarketplaceId = "ATVPDKIKX0DER", SellerId = "A1LOCALSELLER",
            ClientId = "amzn1.application-oa2-client.local", ClientSecret = "local-secret", RefreshToken = "Atzr|local-refresh",
            ProductKey = ProductKey.Sku, DefaultProductType = "PRODUCT", ConditionType = "new_new", IncludeDescription = true, HandlingDays = 2
        };
        // After the insert, account.Id is the value every endpoint call below passes as accountId.
        await host.Get<AmazonAccountService>().InsertAccountAsync(account);

        return (host, client, account);
    }

    static async Task<string> PostAsync(HttpClient client, string url, params (string Name, object Value)[] fields)
    {
        // Each value goes through ToString, so numbers and bools arrive as text: ("MappedOnly",
        // true) is sent as MappedOnly=True, and a null value becomes an empty field.
        var response = await client.PostAsync(url, new FormUrlEncodedContent(fields.Select(field => new KeyValuePair<string, string>(field.Name, field.Value?.ToString()))));
        // A non-2xx reply throws here, so the tests only parse successful bodies, even when that
        // JSON itself reports success false.
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadAsStringAsync();
    }

    #endregion

    [Fact]
    public async Task ProductTypesAreFoundAndListed()
    {
        var (host, client, account) = await StartAsync();
        // Disposes the host and its SP-API server when the test ends, even if an assertion throws.
        await using var _ = host;

        // A search by keywords and a search by product title both go through SearchProductTypes;
        // Single fails the test unless each returns exactly one type.
        var found = JObject.Parse(await PostAsync(client, "/Admin/AmazonCategoryMap/SearchProductTypes", ("accountId", account.Id), ("keywords", "tee")));
        Assert.Equal("SHIRT", (string)found["productTypes"].Single()["name"]);
        found = JObject.Parse(await PostAsync(client, "/Admin/AmazonCategoryMap/SearchProductTypes", ("accountId", account.Id), ("itemName", "Hard shell suitcase")));
        Assert.Equal("Luggage", (string)found["productTypes"].Single()["displayName"]);

        // ProductTypes lists every type known for the account, and the expected order is
        // alphabetical by name.
        var all = JObject.Parse(await PostAsync(client, "/Admin/AmazonAttributeMap/ProductTypes", ("accountId", account.Id)));
        Assert.Equal(["LUGGAGE", "PRODUCT", "SHIRT"], all["productTypes"].Select(type => (string)type["name"]));
    }

    [Fact]
    public async Task ReloadStoresTheParsedSchema()
    {
        var (host, client, account) = await StartAsync();
        await using var _ = host;

        // The lowercase "shirt" is stored under "SHIRT", as the lookup below shows; the message
        // carries the count of parsed attributes, 31 for this schema.
        var result = JObject.Parse(await PostAsync(client, "/Admin/AmazonAttributeMap/Reload", ("accountId", account.Id), ("productType", "shirt")));
        Assert.Equal("31 attribute(s) loaded.", (string)result["message"]);
        var attributeMapService = host.Get<AmazonAttributeMapService>();
        var productType = await attributeMapService.GetProductTypeAsync(account.Id, "SHIRT");
        Assert.Equal("Shirt", productType.DisplayName);
        // department has to come back flagged as required from the stored product type.
        Assert.Contains(attributeMapService.GetAttributes(productType), attribute => attribute.Name == "department" && attribute.IsRequired);

        // An unknown type is not an HTTP failure: the reply is 200 with success false and a
        // message containing NotFound.
        result = JObject.Parse(await PostAsync(client, "/Admin/AmazonAttributeMap/Reload", ("accountId", account.Id), ("productType", "NOPE")));
        Assert.False((bool)result["success"]);
        Assert.Contains("NotFound", (string)result["message"]);
    }

    [Fact]
    public async Task CategoriesAreMappedListedAndShownOnTheCategory()
    {
        var (host, client, account) = await StartAsync();
        await using var _ = host;

        // Local helper posting one category-to-product-type mapping for the test's account.
        Task<string> SaveAsync(int categoryId, string productType, string browseNodeId) => PostAsync(client, "/Admin/AmazonCategoryMap/Save",
            ("accountId", account.Id), ("categoryId", categoryId), ("productType", productType), ("browseNodeId", browseNodeId));
        // An empty browse node id is allowed, as the LUGGAGE save of category 2 shows.
        Assert.Contains("\"success\":true", await SaveAsync(1, "SHIRT", "1045624"));
        Assert.Contains("\"success\":true", await SaveAsync(2, "LUGGAGE", ""));
        // Refusals also come back as 200 with the reason in the body: a type with a space and
        // lowercase letters breaks the format rule, and a browse node id with a letter breaks the
        // digits-only rule, so category 3 stays unmapped.
        Assert.Contains("capital letters, digits and underscores only", await SaveAsync(3, "Kitchen stuff", ""));
        Assert.Contains("digits only", await SaveAsync(3, "PRODUCT", "12a"));

        // The List page only has to render the grid container; its rows come from MapList.
        Assert.Contains("categorymap-grid", await client.GetStringAsync("/Admin/AmazonCategoryMap/List"));
        // MappedOnly keeps the two saved categories and leaves out category 3; LUGGAGE has no
        // browse node, hence the trailing space in its expected row.
        var rows = JObject.Parse(await PostAsync(client, "/Admin/AmazonCategoryMap/MapList", ("AccountId", account.Id), ("MappedOnly", true), ("Start", 0), ("Length", 15)))["data"];
        Assert.Equal(["Apparel SHIRT 1045624", "Luggage LUGGAGE "], rows.Select(row => $"{row["name"]} {row["productType"]} {row["browseNodeId"]}"));
        // Searching by part of a name finds the unmapped category matching "kitch", whose
        // inherited type equals the account's DefaultProductType.
        rows = JObject.Parse(await PostAsync(client, "/Admin/AmazonCategoryMap/MapList", ("AccountId", account.Id), ("SearchCategoryName", "kitch"), ("Start", 0), ("Length", 15)))["data"];
        Assert.Equal("PRODUCT", (string)rows.Single()["inheritedProductType"]);

        // The category edit page shows the plugin panel, whose inputs are keyed by category id
        // (amazon-pt-1) and filled with the saved type and browse node.
        var panel = await client.GetStringAsync("/Admin/Host/Category/1");
        Assert.Contains("id=\"amazon-pt-1\" list=\"amazon-types-1\" value=\"SHIRT\"", panel);
        Assert.Contains("value=\"1045624\"", panel);
    }

    [Fact]
    public async Task AttributesAreMappedKeptOnReloadAndPreviewed()
    {
        var (host, client, account) = await StartAsync();
        await using var _ = host;
        await PostAsync(client, "/Admin/AmazonCategoryMap/Save", ("accountId", account.Id), ("categoryId", 1), ("productType", "SHIRT"), ("browseNodeId", ""));

        // The page offers the three kinds of choices used below: shop fields such as
        // product:weight, the schema's allowed values with their display names, and its units.
        var page = await client.GetStringAsync($"/Admin/AmazonAttributeMap/List?accountId={account.Id}&productType=SHIRT");
        Assert.Contains("<option value=\"product:weight\">Product weight</option>", page);
        Assert.Contains("<option value=\"unisex-adult\">Unisex Adult</option>", page);
        Assert.Contains("<option value=\"pounds\">Pounds</option>", page);

        // Three mapping sources: fixed text, a shop product field, and source "1" with a values
        // table keyed by option id, where option "2" maps to an empty string.
        const string maps = """
            [{ "name": "material", "source": "fixed", "fixedValue": "Cotton" },
             { "name": "item_package_weight", "source": "product:weight" },
             { "name": "department", "source": "1", "values": { "1": "unisex-adult", "2": "" } }]
            """;
        // All three entries are accepted and counted in the reply.
        var saved = JObject.Parse(await PostAsync(client, "/Admin/AmazonAttributeMap/Save", ("accountId", account.Id), ("productType", "SHIRT"), ("mapsJson", maps)));
        Assert.Equal("3 mapping(s) saved.", (string)saved["message"]);
        // A fixed value outside department's closed list is refused, and the message quotes the
        // offending value.
        var refused = JObject.Parse(await PostAsync(client, "/Admin/AmazonAttributeMap/Save", ("accountId", account.Id), ("productType", "SHIRT"),
            ("mapsJson", """[{ "name": "department", "source": "fixed", "fixedValue": "kids" }]""")));
        Assert.Contains("'kids' matches none of the allowed values", (string)refused["message"]);

        // Reloading the schema must keep the saved mappings, which the page shows by filling in
        // the fixed text, selecting each source and keeping the translated option value.
        await PostAsync(client, "/Admin/AmazonAttributeMap/Reload", ("accountId", account.Id), ("productType", "SHIRT"));
        page = await client.GetStringAsync($"/Admin/AmazonAttributeMap/List?accountId={account.Id}&productType=SHIRT");
        Assert.Contains("value=\"Cotton\"", page);
        Assert.Contains("<option value=\"product:weight\" selected=\"selected\">", page);
        Assert.Contains("<option value=\"1\" selected=\"selected\">Material</option>", page);
        Assert.Contains("<input data-option=\"1\" list=\"allowed-department\" value=\"unisex-adult\" />", page);

        var preview = await PostAsync(client, "/Admin/AmazonAttributeMap/Preview", ("accountId", account.Id), ("productType", "SHIRT"), ("sku", "TSHIRT-1-RED-M"));
        // The preview embeds the request JSON HTML-encoded inside the preview-request pre element;
        // the test cuts out that element's text and decodes it before parsing.
        var payload = JObject.Parse(System.Net.WebUtility.HtmlDecode(preview.Split("<pre id=\"preview-request\">")[1].Split("</pre>")[0]));
        // Each mapping surfaces in the payload: the fixed text, the product weight with pounds as
        // its unit, and department translated through the values table.
        Assert.Equal("Cotton", (string)payload["attributes"]["material"][0]["value"]);
        Assert.Equal("pounds", (string)payload["attributes"]["item_package_weight"][0]["unit"]);
        Assert.Equal("unisex-adult", (string)payload["attributes"]["department"][0]["value"]);
        // Two price objects in one element, list 12.5 and sale 10, both in USD, are expected to
        // render as "12.5 list, 10 sale USD".
        Assert.Equal("12.5 list, 10 sale USD", AmazonManager.FormatPreviewValue(JArray.Parse(
            """[{ "a": { "dimension": "list", "amount": 12.5, "currency": "USD" }, "b": { "dimension": "sale", "amount": 10, "currency": "USD" } }]""")));

        // With validate set, the reply contains the licence-expired text.
        preview = await PostAsync(client, "/Admin/AmazonAttributeMap/Preview", ("accountId", account.Id), ("productType", "SHIRT"), ("sku", "TSHIRT-1-RED-M"), ("validate", true));
        Assert.Contains("licence", preview);
    }

    [Fact]
    public void ParserReadsRequirementsValuesAndUnits()
    {
        // One case per property: a required and grouped item_name, color required only by the else
        // branch, a closed department enum with display names, style mixing open text with one
        // enum value, a boolean, a number with units, a price with value_with_tax, and an object
        // made of two measures.
        const string schema = """
            {
              "$defs": { "marketplace_id": { "type": "string" }, "language_tag": { "type": "string" } },
              "required": ["item_name"],
              "allOf": [{ "if": { "required": ["parentage_level"] }, "then": { "required": ["variation_theme"] }, "else": { "required": ["color"] } }],
              "propertyGroups": { "identity": { "title": "Product Identity", "propertyNames": ["item_name"] } },
              "properties": {
                "color": { "type": "array", "items": { "type": "object", "required": ["value"], "properties": { "value": { "type": "string" }, "language_tag": { "$ref": "#/$defs/language_tag" } } } },
                "item_name": { "title": "Item Name", "type": "array", "maxItems": 1, "items": { "type": "object", "required": ["value"], "properties": { "value": { "type": "string" }, "language_tag": { "$ref": "#/$defs/language_tag" }, "marketplace_id": { "$ref": "#/$defs/marketplace_id" } } } },
                "department": { "type": "array", "items": { "type": "object", "required": ["value"], "properties": { "value": { "type": "string", "enum": ["mens", "womens"], "enumNames": ["Men's", "Women's"] } } } },
                "style": { "type": "array", "items": { "type": "object", "properties": { "value": { "anyOf": [{ "type": "string" }, { "type": "string", "enum": ["classic"] }] } } } },
                "exempt": { "type": "array", "items": { "type": "object", "properties": { "value": { "type": "boolean" } } } },
                "weight": { "type": "array", "items": { "type": "object", "required": ["value", "unit"], "properties": { "value": { "type": "number" }, "unit": { "type": "string", "enum": ["grams", "pounds"] } } } },
                "list_price": { "type": "array", "items": { "type": "object", "required": ["currency"], "properties": { "value": { "type": "number" }, "value_with_tax": { "type": "number" }, "currency": { "type": "string" } } } },
                "dimensions": { "type": "array", "items": { "type": "object", "required": ["width", "length"], "properties": {
                  "length": { "type": "object", "properties": { "value": { "type": "number" }, "unit": { "type": "string", "enum": ["centimeters", "inches"] } } },
                  "width": { "type": "object", "properties": { "value": { "type": "number" }, "unit": { "type": "string", "enum": ["centimeters", "inches"] } } } } } }
              }
            }
            """;
        // ToDictionary throws on a repeated name, so this also checks that each property yields
        // one attribute.
        var attributes = ProductTypeSchemaParser.Parse(schema).ToDictionary(attribute => attribute.Name);

        //grouped first; required, conditionally required (then and else) and optional
        Assert.Equal("item_name", ProductTypeSchemaParser.Parse(schema)[0].Name);
        var itemName = attributes["item_name"];
        // item_name's language_tag and marketplace_id references show up as flags on the
        // attribute.
        Assert.True(itemName.IsRequired && itemName.HasLanguageTag && itemName.HasMarketplaceId && itemName.IsSupported);
        Assert.Equal(("Product Identity", 1), (itemName.Group, itemName.MaxItems));
        // color is named only in the else branch of the allOf, so it counts as conditionally
        // required but not required.
        Assert.True(attributes["color"].IsConditionallyRequired && !attributes["color"].IsRequired);
        Assert.False(attributes["department"].IsRequired || attributes["department"].IsConditionallyRequired);

        //free text stays free text; closed, open and Yes/No values
        Assert.Equal(("string", 0, true), (itemName.ValueType, itemName.AllowedValues.Count, itemName.AllowsOtherValues));
        Assert.True(attributes["department"].HasClosedValues);
        // enumNames pair with enum by position, so index 1 gives "Women's" for "womens".
        Assert.Equal("Women's", attributes["department"].AllowedValues[1].Name);
        // In anyOf, the enum branch supplies the single allowed value and the plain string branch
        // keeps other values open.
        Assert.Equal(("classic", true), (attributes["style"].AllowedValues.Single().Value, attributes["style"].AllowsOtherValues));
        // A boolean value yields the two allowed values "true" and "false", in that order.
        Assert.Equal(["true", "false"], attributes["exempt"].AllowedValues.Select(value => value.Value));

        //units, currency with value_with_tax, measures
        Assert.Equal(("number", true), (attributes["weight"].ValueType, attributes["weight"].HasUnit));
        // The units are taken from the unit property's enum.
        Assert.Equal(["grams", "pounds"], attributes["weight"].Units.Select(unit => unit.Value));
        // list_price has both value and value_with_tax, and value_with_tax is the part expected;
        // its currency property sets HasCurrency.
        Assert.Equal(("value_with_tax", true, true), (attributes["list_price"].ValuePart, attributes["list_price"].HasCurrency, attributes["list_price"].IsSupported));
        // dimensions has no value of its own, so its object-typed properties become measure parts,
        // expected as length then width although required lists width first.
        Assert.Equal(["length", "width"], attributes["dimensions"].MeasureParts);
        // The units come from the enum the two measure parts share.
        Assert.Equal(["centimeters", "inches"], attributes["dimensions"].Units.Select(unit => unit.Value));
        Assert.True(attributes["dimensions"].IsSupported);
    }
}
