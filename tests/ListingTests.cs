/*
 * Tests listing upload, refresh, price and quantity sync, removal and queuing against the
 * in-memory host and its SP-API service. The admin listing endpoints stop at the licence check, so
 * these tests run the steps directly through JobsBehindLicence. AtAmazon then reads what the
 * SP-API side stored under the seller and SKU. Each test checks both the plugin's listing rows and
 * the payload Amazon received.
 */
using System.Text.Json;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using MelveVo.Plugin.Marketplace.Amazon.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Data;
using Xunit;

namespace MelveVo.Plugin.Marketplace.Amazon.Tests;

public class ListingTests
{
    #region Utilities

    /// <summary>
    /// Starts the host with one account of the stand-in's seller, and the manager behind the licence check
    /// </summary>
    static async Task<(ShopHost Host, HttpClient Client, JobsBehindLicence Jobs, AmazonAccount Account)> StartAsync(string marketplaceId = "ATVPDKIKX0DER",
        ListingMode mode = ListingMode.Manual)
    {
        // The host is returned to the caller, which disposes it with await using.
        var host = new ShopHost();
        var client = host.CreateClient();
        // The account sends descriptions, images, prices and quantities, allows products without a
        // GTIN and uses the SKU as product key.
        var account = new AmazonAccount
        {
            Name = "Shop", Active = true, StoreId = 1, MarketplaceId = marketplaceId, SellerId = "A1LOCALSELLER",
            ClientId = "amzn1.application-oa2-client.local", ClientSecret = "local-secret", RefreshToken = "Atzr|local-refresh",
            ListingMode = mode, ProductKey = ProductKey.Sku, DefaultProductType = "PRODUCT", ConditionType = "new_new", IncludeDescription = true,
            IncludeImages = true, HandlingDays = 2, ListProductsWithoutGtin = true, UploadPrices = true, UploadQuantities = true
        };
        await host.Get<AmazonAccountService>().InsertAccountAsync(account);

        // The manager is built from a scope of the host's services, so it works on the same
        // database and SP-API service as the HTTP requests.
        return (host, client, ActivatorUtilities.CreateInstance<JobsBehindLicence>(host.Services.CreateScope().ServiceProvider), account);
    }

    /// <summary>
    /// Queues the products and uploads the due listings, as the upload job does after the licence check
    /// </summary>
    static async Task<AmazonRunResult> UploadAsync(ShopHost host, JobsBehindLicence jobs, AmazonAccount account, params int[] productIds)
    {
        // Queues the given products, then uploads every listing due by now, up to 100, including
        // rows queued earlier.
        await jobs.EnqueueProductsAsync(account.Id, productIds);
        var result = new AmazonRunResult();
        await jobs.UploadListingRowsAsync(account, await host.Get<AmazonListingService>().GetListingsToUploadAsync(account.Id, DateTime.UtcNow, 100), true, result);

        return result;
    }

    static async Task<IList<AmazonListing>> ListingsAsync(ShopHost host, AmazonAccount account) =>
        await host.Get<AmazonListingService>().SearchListingsAsync(account.Id);

    /// <summary>
    /// Returns null when Amazon holds no listing under that seller and SKU. The tests use this to
    /// show a listing was never sent or was deleted.
    /// </summary>
    static AmazonSpApi.Listing AtAmazon(ShopHost host, string sku) =>
        host.SpApi.Services.GetRequiredService<AmazonSpApi.SpApiStore>().Listings.GetValueOrDefault(("A1LOCALSELLER", sku));

    /// <summary>
    /// The response status is not checked; only the JSON body is parsed.
    /// </summary>
    static async Task<JsonElement> PostAsync(HttpClient client, string action, params (string Key, string Value)[] form)
    {
        var response = await client.PostAsync("/Admin/AmazonListing/" + action, new FormUrlEncodedContent(form.Select(pair => KeyValuePair.Create(pair.Key, pair.Value))));

        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    #endregion

    [Fact]
    public async Task AddedProductsShowInTheListAndPanel_TheJobsStopAtTheLicence()
    {
        var (host, client, _, account) = await StartAsync();
        await using var _ = host;
        var id = account.Id.ToString();

        var popup = await client.PostAsync("/Admin/AmazonListing/ProductAddPopup", new FormUrlEncodedContent(
            [KeyValuePair.Create("AccountId", id), KeyValuePair.Create("SelectedProductIds", "1"), KeyValuePair.Create("SelectedProductIds", "2"),
                KeyValuePair.Create("SelectedProductIds", "3"), KeyValuePair.Create("save", "save")]));
        // The three products picked in the popup are queued with no errors.
        Assert.Contains("3 product(s) queued for listing, 0 error(s).", await popup.Content.ReadAsStringAsync());
        Assert.True((await PostAsync(client, "AddProduct", ("accountId", id), ("productId", "4"))).GetProperty("success").GetBoolean());

        async Task<string[]> SkusAsync(params (string, string)[] filter) =>
            (await PostAsync(client, "ListingList", [("AccountId", id), ("Start", "0"), ("Length", "20"), .. filter])).GetProperty("data")
                .EnumerateArray().Select(row => row.GetProperty("sku").GetString()).ToArray();
        // Product 1 brings its parent SKU plus four combination rows, so four products give eight
        // listings in this order.
        Assert.Equal(["TSHIRT-1", "TSHIRT-1-RED-M", "TSHIRT-1-RED-L", "TSHIRT-1-BLUE-M", "TSHIRT-1-BLUE-L", "SUITCASE-1", "MUG-1", "NOTE-1"], await SkusAsync());
        // Category 2 holds only the suitcase, and the text "MUG" matches only the mug.
        Assert.Equal(["SUITCASE-1"], await SkusAsync(("CategoryId", "2")));
        Assert.Equal(["MUG-1"], await SkusAsync(("SearchText", "MUG")));
        // No listing is Active because nothing was uploaded.
        Assert.Empty(await SkusAsync(("StatusId", ((int)AmazonListingStatus.Active).ToString())));

        var panel = await client.GetStringAsync("/Admin/Host/Product/1");
        Assert.Contains("TSHIRT-1-BLUE-L", panel);
        Assert.Contains("Pending", panel);

        var refusal = await host.Get<TestDataPlugin>().GetMessageAboutLicenceAsync();
        // Every bulk action, and the single product upload below, answers with a message that ends
        // with the licence refusal.
        foreach (var action in new[] { "UploadSelected", "RefreshSelected", "SyncSelected", "RemoveSelected" })
            Assert.EndsWith(refusal, (await PostAsync(client, action, ("selectedIds", "6"))).GetProperty("message").GetString());
        Assert.EndsWith(refusal, (await PostAsync(client, "UploadProduct", ("accountId", id), ("productId", "3"))).GetProperty("message").GetString());
    }

    [Fact]
    public async Task UploadPutsTheListingsAndRefreshReadsTheirAsins()
    {
        // The marketplace is the German one, so texts carry de_DE and the offer is in euros.
        var (host, client, jobs, account) = await StartAsync("A1PA6795UKMFR9");
        await using var _ = host;

        //apparel as shirts with a department, and a picture for the shirt
        await host.Get<AmazonListingService>().SaveCategoryMapAsync(account.Id, 1, "SHIRT", null);
        await jobs.LoadProductTypeAttributesAsync(account, "SHIRT");
        await host.Get<AmazonAttributeMapService>().SaveAttributeMapsAsync(account.Id, "SHIRT", [(new AmazonAttributeMap { AmazonAttribute = "department", FixedValue = "unisex-adult" }, null)]);
        var picture = new Picture { MimeType = "image/jpeg", SeoFilename = "tshirt" };
        await host.Get<IRepository<Picture>>().InsertAsync(picture);
        // The picture row has only a MIME type and file name, and it is linked to product 1, the
        // T-shirt.
        await host.Get<IRepository<ProductPicture>>().InsertAsync(new ProductPicture { ProductId = 1, PictureId = picture.Id });

        // Products 1, 2 and 3 give seven listings: the T-shirt parent with its four variants, the
        // suitcase and the mug. All seven succeed and stay Submitted until a refresh.
        var result = await UploadAsync(host, jobs, account, 1, 2, 3);
        Assert.Equal((7, 7), (result.Processed, result.Succeeded));
        Assert.All(await ListingsAsync(host, account), listing => Assert.Equal(AmazonListingStatus.Submitted, listing.Status));

        //the child is tied to its parent; the offer is in euros, converted; the texts carry the marketplace's language
        var child = AtAmazon(host, "TSHIRT-1-RED-M").Attributes;
        Assert.Equal("child", child["parentage_level"][0]["value"].GetValue<string>());
        Assert.Equal("{\"child_relationship_type\":\"variation\",\"parent_sku\":\"TSHIRT-1\"}", child["child_parent_sku_relationship"][0].ToJsonString());
        var mug = AtAmazon(host, "MUG-1").Attributes;
        Assert.Equal("{\"value\":\"Ceramic mug\",\"language_tag\":\"de_DE\",\"marketplace_id\":\"A1PA6795UKMFR9\"}", mug["item_name"][0].ToJsonString());
        Assert.Equal("ean", mug["externally_assigned_product_identifier"][0]["type"].GetValue<string>());
        Assert.Equal(("EUR", 11.50m), (mug["purchasable_offer"][0]["currency"].GetValue<string>(), mug["purchasable_offer"][0]["our_price"][0]["schedule"][0]["value_with_tax"].GetValue<decimal>()));

        // Every submitted listing is due for refresh now. Each refresh returns null and copies the
        // ASIN Amazon assigned onto the listing.
        foreach (var listing in await host.Get<AmazonListingService>().GetListingsToRefreshAsync(account.Id, DateTime.UtcNow, 100))
            Assert.Null(await jobs.RefreshAsync(account, listing));
        Assert.All(await ListingsAsync(host, account), listing => Assert.Equal((AmazonListingStatus.Active, AtAmazon(host, listing.Sku).Asin), (listing.Status, listing.Asin)));
        // With a cutoff an hour back, no listing is returned as due.
        Assert.Empty(await host.Get<AmazonListingService>().GetListingsToRefreshAsync(account.Id, DateTime.UtcNow.AddHours(-1), 100));

        var panel = await client.GetStringAsync("/Admin/Host/Product/3");
        // The product panel links the mug's ASIN on the German Amazon domain.
        Assert.Contains($"https://www.amazon.de/dp/{AtAmazon(host, "MUG-1").Asin}", panel);
        Assert.Contains(">Active</td>", panel);
    }

    [Fact]
    public async Task AListingMissingARequiredAttributeFailsWithTheIssues_RetryQueuesItAgain()
    {
        var (host, client, jobs, account) = await StartAsync();
        await using var _ = host;
        // The row has to exist before SetProductType can change it. UploadAsync queues it again,
        // and the LUGGAGE type survives, as the assertion below shows.
        await jobs.EnqueueProductsAsync(account.Id, [2]);
        Assert.True((await PostAsync(client, "SetProductType", ("accountId", account.Id.ToString()), ("productId", "2"), ("productType", "LUGGAGE"))).GetProperty("success").GetBoolean());

        // With LUGGAGE, Amazon rejects the suitcase for missing package weight and dimensions.
        Assert.Equal(1, (await UploadAsync(host, jobs, account, 2)).Failed);
        var listing = (await ListingsAsync(host, account)).Single();
        Assert.Equal((AmazonListingStatus.Error, "LUGGAGE"), (listing.Status, listing.ProductType));
        // LastError keeps the first issue with its code and attribute, LastIssues keeps all of
        // them, and nothing reaches Amazon.
        Assert.Equal("[90220] 'Package Weight' is required but not supplied. (attributes: item_package_weight)", listing.LastError);
        Assert.Contains("item_package_dimensions", listing.LastIssues);
        Assert.Null(AtAmazon(host, "SUITCASE-1"));

        // RetryFailed puts the one failed listing back to Pending.
        Assert.Equal("1 failed listing(s) queued again.", (await PostAsync(client, "RetryFailed", ("accountId", account.Id.ToString()))).GetProperty("message").GetString());
        Assert.Equal(AmazonListingStatus.Pending, (await ListingsAsync(host, account)).Single().Status);
    }

    [Fact]
    public async Task PriceAndStockChangesArePatched_RemoveDeletesTheListing()
    {
        var (host, _, jobs, account) = await StartAsync();
        await using var _ = host;
        await UploadAsync(host, jobs, account, 3, 5);

        var products = host.Get<IRepository<Product>>();
        var mug = await products.GetByIdAsync(3);
        (mug.Price, mug.StockQuantity) = (14m, 7);
        await products.UpdateAsync(mug);
        var result = new AmazonRunResult();
        // After the mug's price changes to 14 and its stock to 7, the sync processes one listing
        // and patches Amazon's offer price and quantity to match.
        await jobs.SyncAccountPriceQuantityAsync(account, null, 100, false, result);
        Assert.Equal((1, 1), (result.Processed, result.Succeeded));
        Assert.Equal((14m, 7), (AmazonSpApi.SpApiStore.GetOfferPrice(AtAmazon(host, "MUG-1"), account.MarketplaceId).Price, AmazonSpApi.SpApiStore.GetQuantity(AtAmazon(host, "MUG-1"))));

        var listing = (await ListingsAsync(host, account)).First(item => item.Sku == "MUG-1");
        // RemoveAsync returns null, deletes the listing at Amazon and marks the same listing
        // object Removed.
        Assert.Null(await jobs.RemoveAsync(account, listing));
        Assert.Null(AtAmazon(host, "MUG-1"));
        Assert.Equal(AmazonListingStatus.Removed, listing.Status);
    }

    [Fact]
    public async Task AnExistingAsin_ChosenOrFoundByGtin_GetsTheOffer()
    {
        var (host, client, jobs, account) = await StartAsync();
        await using var _ = host;
        // Only the in-memory account is changed; this works because the jobs receive this same
        // object.
        account.LinkByGtin = true;
        await jobs.EnqueueProductsAsync(account.Id, [2, 3]);
        var mug = (await ListingsAsync(host, account)).Single(listing => listing.Sku == "MUG-1");
        Assert.True((await PostAsync(client, "SetAsinChoice", ("listingId", mug.Id.ToString()), ("asinChoice", "b0seed0001"))).GetProperty("success").GetBoolean());

        // The mug uses the ASIN chosen in lower case, which is stored in upper case, and the
        // suitcase gets its ASIN from its GTIN. Both go to Amazon as offer-only listings and are
        // flagged LinkedByGtin.
        Assert.Equal(2, (await UploadAsync(host, jobs, account, 2, 3)).Succeeded);
        Assert.All(await ListingsAsync(host, account), listing =>
            Assert.Equal(("LISTING_OFFER_ONLY", listing.Sku == "MUG-1" ? "B0SEED0001" : "B0SEED0002", true),
                (AtAmazon(host, listing.Sku).Requirements, listing.Asin, listing.LinkedByGtin)));
    }

    [Fact]
    public async Task AutomaticModeQueuesTheStoresProducts()
    {
        var (host, _, jobs, account) = await StartAsync(mode: ListingMode.Automatic);
        await using var _ = host;

        // In automatic mode the store's products are queued without being picked, including LAMP-1
        // beyond the eight listings queued by hand in the first test.
        await jobs.EnqueueAsync(account);
        Assert.Equal(["TSHIRT-1", "TSHIRT-1-RED-M", "TSHIRT-1-RED-L", "TSHIRT-1-BLUE-M", "TSHIRT-1-BLUE-L", "SUITCASE-1", "MUG-1", "NOTE-1", "LAMP-1"],
            (await ListingsAsync(host, account)).Select(listing => listing.Sku));
    }
}
