/*
 * Exercises order import, tracking upload, cancellation and data erasure for one Amazon account
 * against an in-memory shop host whose SP-API calls go to host.SpApi. StartAsync inserts an
 * account that imports orders and uploads tracking, and builds a JobsBehindLicence from a new
 * scope. Tests place buyer orders through the SP-API server's test order endpoint, run
 * jobs.ImportAsync or jobs.SendTrackingAsync, and then inspect shop orders, AmazonOrder records,
 * products and logs. Admin actions that go through AmazonManager or the plugin's endpoints are
 * expected to answer with the Licence text, while the jobs object does the importing and sending.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using MelveVo.Plugin.Marketplace.Amazon.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Orders;
using Nop.Services.ScheduleTasks;
using Nop.Services.Shipping;
using Xunit;

namespace MelveVo.Plugin.Marketplace.Amazon.Tests;

public class OrderTests
{
    /// <summary>
    /// Part of the message the manager and admin actions return; tests match it with Contains.
    /// </summary>
    const string Licence = "licence of this plugin has expired";

    /// <summary>
    /// The behaviour for unknown SKUs defaults to creating an unpublished product; single tests
    /// pass SkipOrder instead.
    /// </summary>
    static async Task<(ShopHost Host, HttpClient Client, AmazonAccount Account, JobsBehindLicence Jobs)> StartAsync(UnknownProductBehaviour behaviour = UnknownProductBehaviour.CreateUnpublishedProduct)
    {
        var host = new ShopHost();
        var client = host.CreateClient();
        // ImportOrdersFromUtc one hour back puts orders placed during the test inside the import
        // window, and MarketplaceId equals the one PlaceAsync sends; UploadTracking is on for the
        // shipment test.
        var account = new AmazonAccount
        {
            Name = "DE shop", Active = true, StoreId = 1, MarketplaceId = "A1PA6795UKMFR9", SellerId = "A1LOCALSELLER", ClientId = "amzn1.application-oa2-client.local",
            ClientSecret = "local-secret", RefreshToken = "Atzr|local-refresh", ProductKey = ProductKey.Sku, ImportOrders = true, UseRestrictedDataToken = true,
            UnknownProductBehaviour = behaviour, VirtualCustomerEmail = "amazon@shop.example", UploadTracking = true, DefaultCarrierCode = "DHL",
            ImportOrdersFromUtc = DateTime.UtcNow.AddHours(-1), CreatedOnUtc = DateTime.UtcNow, UpdatedOnUtc = DateTime.UtcNow
        };
        await host.Get<AmazonAccountService>().InsertAccountAsync(account);
        // ActivatorUtilities builds JobsBehindLicence from the scope's services, so its
        // constructor dependencies are resolved without the class itself having to be registered.
        return (host, client, account, ActivatorUtilities.CreateInstance<JobsBehindLicence>(host.Services.CreateScope().ServiceProvider));
    }

    /// <summary>
    /// Places a buyer's order on the SP-API stand-in; returns its Amazon order id
    /// </summary>
    static Task<string> PlaceAsync(ShopHost host, params object[] items) => PlaceAsync(host, "MFN", items);

    /// <summary>
    /// Posts the order at 15 % tax and 4.60 shipping in the account's marketplace; each item is an
    /// anonymous object with sku, quantity and price, plus an optional title, promotionDiscount or
    /// taxCollectionModel. The returned AmazonOrderId is how every later lookup finds the order.
    /// </summary>
    static async Task<string> PlaceAsync(ShopHost host, string fulfillmentChannel, params object[] items)
    {
        var response = await host.SpApi.CreateClient().PostAsJsonAsync("/_stub/orders", new
        {
            marketplaceId = "A1PA6795UKMFR9", fulfillmentChannel, items, taxRate = 15, shippingPrice = 4.6,
            buyer = new { email = "erika@buyer.example" },
            address = new { Name = "Erika Mustermann", AddressLine1 = "Hauptstr. 1", City = "Berlin", PostalCode = "10115", CountryCode = "DE", Phone = "030 1234" }
        });
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<JsonObject>())["AmazonOrderId"].GetValue<string>();
    }

    /// <summary>
    /// Values must already be strings, so callers convert ids with ToString.
    /// </summary>
    static FormUrlEncodedContent Form(params (string Key, string Value)[] fields) => new(fields.Select(field => KeyValuePair.Create(field.Key, field.Value)));

    /// <summary>
    /// Reads back the SP-API server's view of one order; Single fails the test if the id is absent
    /// or listed twice.
    /// </summary>
    static async Task<JsonObject> StandInOrderAsync(ShopHost host, string amazonOrderId) =>
        (await host.SpApi.CreateClient().GetFromJsonAsync<JsonArray>("/_stub/orders")).Single(order => order["AmazonOrderId"].GetValue<string>() == amazonOrderId).AsObject();

    [Fact]
    public async Task ImportCreatesShopOrdersAndFollowsAnAmazonCancellation()
    {
        var (host, _, account, jobs) = await StartAsync();
        await using var _ = host;
        // One order with two known SKUs, and one whose SKU the shop lacks, which the default
        // CreateUnpublishedProduct behaviour has to handle.
        var twoItems = await PlaceAsync(host, new { sku = "MUG-1", quantity = 2, price = 23 }, new { sku = "NOTE-1", quantity = 1, price = 4.6 });
        var unknown = await PlaceAsync(host, new { sku = "UNKNOWN-9", quantity = 1, price = 9.2, title = "Mystery box" });

        // The manager refuses with the licence message and stores no AmazonOrder record, so the
        // counts below come from jobs.ImportAsync alone.
        Assert.Contains(Licence, (await host.Get<AmazonManager>().ImportOrdersAsync(null, true)).Errors.Single());
        Assert.Empty(await host.Get<AmazonOrderService>().SearchAsync());

        var result = await jobs.ImportAsync(account);
        // Both orders succeed, the unknown SKU included, because a product is created for it.
        Assert.Equal((2, 2, 0, 0), (result.Processed, result.Succeeded, result.Failed, result.Skipped));

        var records = host.Get<AmazonOrderService>();
        var orderService = host.Get<IOrderService>();
        var record = await records.GetByAmazonOrderIdAsync(twoItems);
        Assert.Equal((AmazonOrderImportStatus.Imported, AmazonTrackingStatus.WaitingForShipment), (record.ImportStatus, record.TrackingStatus));
        // Amounts are stored in the primary currency: 63.48 EUR divided by 0.92 gives 69.00, and
        // shipping of 4.60 plus 15 % is 5.29 EUR, which divided by 0.92 gives 5.75.
        var order = await orderService.GetOrderByIdAsync(record.OrderId);
        // 46 + 4.60 items, 4.60 shipping, 15 % tax: 63.48 EUR at 0.92 EUR per USD
        Assert.Equal((69.00m, 5.75m, 0.92m, "EUR"), (order.OrderTotal, order.OrderShippingInclTax, order.CurrencyRate, order.CustomerCurrencyCode));
        var products = host.Get<IRepository<Product>>().Table;
        var items = host.Get<IRepository<OrderItem>>().Table;
        // Each line keeps its SKU and quantity, expected in the order the items were placed.
        Assert.Equal(new[] { ("MUG-1", 2), ("NOTE-1", 1) }, items.Where(item => item.OrderId == order.Id).Select(item => ValueTuple.Create(products.Single(product => product.Id == item.ProductId).Sku, item.Quantity)));
        // The buyer's single Name field is split into first and last name, and the country code
        // resolves to a shop Country.
        var address = await host.Get<IAddressService>().GetAddressByIdAsync(order.ShippingAddressId.Value);
        Assert.Equal(("Erika", "Mustermann", "Hauptstr. 1", "Berlin", "DE"), (address.FirstName, address.LastName, address.Address1, address.City,
            host.Get<IRepository<Country>>().Table.Single(country => country.Id == address.CountryId).TwoLetterIsoCode));
        // The order's customer carries the buyer's email.
        Assert.Equal("erika@buyer.example", host.Get<IRepository<Customer>>().Table.Single(customer => customer.Id == order.CustomerId).Email);
        // An order note quotes the Amazon order id.
        Assert.Contains(host.Get<IRepository<OrderNote>>().Table, note => note.OrderId == order.Id && note.Note.Contains(twoItems));

        var unknownRecord = await records.GetByAmazonOrderIdAsync(unknown);
        // The created product is reached through the unknown order's single item; it keeps the
        // Amazon SKU and stays unpublished.
        var created = products.Single(product => product.Id == items.Single(item => item.OrderId == unknownRecord.OrderId).ProductId);
        Assert.Equal(("UNKNOWN-9", false), (created.Sku, created.Published));

        (await host.SpApi.CreateClient().PostAsync($"/_stub/orders/{unknown}/cancel", null)).EnsureSuccessStatusCode();
        // After the cancellation on the SP-API side, the next import cancels only that shop order
        // and sets its tracking to NotRequired, while the other order stays Processing.
        await jobs.ImportAsync(account);
        Assert.Equal(OrderStatus.Cancelled, (await orderService.GetOrderByIdAsync(unknownRecord.OrderId)).OrderStatus);
        Assert.Equal(AmazonTrackingStatus.NotRequired, (await records.GetByAmazonOrderIdAsync(unknown)).TrackingStatus);
        Assert.Equal(OrderStatus.Processing, (await orderService.GetOrderByIdAsync(record.OrderId)).OrderStatus);
    }

    [Fact]
    public async Task ListPanelAndRetryOfAnOrderWhoseProductWasNotFound()
    {
        // SkipOrder leaves the order with an unknown SKU unimported.
        var (host, client, account, jobs) = await StartAsync(UnknownProductBehaviour.SkipOrder);
        await using var _ = host;
        var known = await PlaceAsync(host, new { sku = "LAMP-1", quantity = 1, price = 36.8 });
        var unknown = await PlaceAsync(host, new { sku = "UNKNOWN-9", quantity = 1, price = 9.2 });

        var result = await jobs.ImportAsync(account);
        // One order succeeds and one is skipped; the skipped record keeps OrderId 0 because no
        // shop order was created.
        Assert.Equal((2, 1, 1), (result.Processed, result.Succeeded, result.Skipped));
        var records = host.Get<AmazonOrderService>();
        var skipped = await records.GetByAmazonOrderIdAsync(unknown);
        Assert.Equal((AmazonOrderImportStatus.ProductNotFound, 0), (skipped.ImportStatus, skipped.OrderId));

        Assert.Contains("orders-grid", await client.GetStringAsync("/Admin/AmazonOrder/List"));
        // The import status filter returns the skipped order alone.
        var list = await (await client.PostAsync("/Admin/AmazonOrder/OrderList", Form(("Start", "0"), ("Length", "15"), ("ImportStatusId", "40")))).Content.ReadFromJsonAsync<JsonObject>();
        Assert.Equal(unknown, list["data"].AsArray().Single()["amazonOrderId"].GetValue<string>());
        // The host's order page for the imported order carries the plugin panel with its Amazon
        // order id.
        var panel = await client.GetStringAsync($"/Admin/Host/Order/{(await records.GetByAmazonOrderIdAsync(known)).OrderId}");
        Assert.Contains("amazon-order-panel", panel);
        Assert.Contains(known, panel);

        // Retry only queues the record; the import happens on the next jobs.ImportAsync, after the
        // behaviour is switched so the unknown SKU can be handled.
        var retry = await (await client.PostAsync("/Admin/AmazonOrder/RetryImportSelected", Form(("selectedIds", skipped.Id.ToString())))).Content.ReadFromJsonAsync<JsonObject>();
        Assert.Equal("1 order(s) queued for a new import.", retry["message"].GetValue<string>());
        account.UnknownProductBehaviour = UnknownProductBehaviour.UseOneVirtualProduct;
        await host.Get<AmazonAccountService>().UpdateAccountAsync(account);
        // Two successes are counted on this run, the retried order among them.
        Assert.Equal(2, (await jobs.ImportAsync(account)).Succeeded);
        var orderId = (await records.GetByAmazonOrderIdAsync(unknown)).OrderId;
        var productId = host.Get<IRepository<OrderItem>>().Table.Single(item => item.OrderId == orderId).ProductId;
        // UseOneVirtualProduct puts the line on the shared product whose SKU is
        // AmazonDefaults.VirtualProductSku.
        Assert.Equal(AmazonDefaults.VirtualProductSku, (await host.Get<IProductService>().GetProductByIdAsync(productId)).Sku);
    }

    [Fact]
    public async Task AShippedShipmentQueuesTrackingThatReachesTheStandIn()
    {
        var (host, client, account, jobs) = await StartAsync();
        await using var _ = host;
        var amazonOrderId = await PlaceAsync(host, new { sku = "MUG-1", quantity = 2, price = 23 }, new { sku = "NOTE-1", quantity = 1, price = 4.6 });
        await jobs.ImportAsync(account);
        var records = host.Get<AmazonOrderService>();
        var orderId = (await records.GetByAmazonOrderIdAsync(amazonOrderId)).OrderId;

        // Adding a shipment with a tracking number and then shipping it is what queues the record
        // for tracking.
        await client.PostAsync($"/Admin/Host/AddShipment/{orderId}", Form(("trackingNumber", "00340434161094042557")));
        var shipment = (await host.Get<IShipmentService>().GetShipmentsByOrderIdAsync(orderId)).Single();
        await client.PostAsync($"/Admin/Host/ShipShipment/{orderId}", Form(("shipmentId", shipment.Id.ToString())));
        // The record is the only one due for tracking now, in status Pending.
        var record = (await records.GetOrdersForTrackingAsync(account.Id, DateTime.UtcNow, 10)).Single();
        Assert.Equal(AmazonTrackingStatus.Pending, record.TrackingStatus);

        // Both admin routes, one by shop order id and one by record id, answer with the licence
        // message.
        foreach (var (action, field, value) in new[] { ("SendTracking", "orderId", orderId), ("SendTrackingSelected", "selectedIds", record.Id) })
            Assert.Contains(Licence, (await (await client.PostAsync($"/Admin/AmazonOrder/{action}", Form((field, value.ToString())))).Content.ReadFromJsonAsync<JsonObject>())["message"].GetValue<string>());

        // SendTrackingAsync returns (1, null) for the record; the SP-API server then shows the
        // order Shipped with the same tracking number.
        Assert.Equal((1, null), await jobs.SendTrackingAsync(account, record));
        var standIn = await StandInOrderAsync(host, amazonOrderId);
        Assert.Equal(("Shipped", "00340434161094042557"), (standIn["OrderStatus"].GetValue<string>(), standIn["Packages"][0]["trackingNumber"].GetValue<string>()));
        // The record moves to Sent and drops out of the tracking queue.
        Assert.Equal(AmazonTrackingStatus.Sent, (await records.GetByIdAsync(record.Id)).TrackingStatus);
        Assert.Empty(await records.GetOrdersForTrackingAsync(account.Id, DateTime.UtcNow, 10));
    }

    [Fact]
    public async Task ACancelledShopOrderStopsTrackingAndADeletedListedProductIsLogged()
    {
        var (host, client, account, jobs) = await StartAsync();
        await using var _ = host;
        var amazonOrderId = await PlaceAsync(host, new { sku = "MUG-1", quantity = 1, price = 23 });
        await jobs.ImportAsync(account);
        var records = host.Get<AmazonOrderService>();
        var orderId = (await records.GetByAmazonOrderIdAsync(amazonOrderId)).OrderId;

        // Cancelling in the shop sets tracking to NotRequired and adds a cancellation note.
        await client.PostAsync($"/Admin/Host/CancelOrder/{orderId}", null);
        Assert.Equal(AmazonTrackingStatus.NotRequired, (await records.GetByAmazonOrderIdAsync(amazonOrderId)).TrackingStatus);
        Assert.Contains(host.Get<IRepository<OrderNote>>().Table, note => note.OrderId == orderId && note.Note.StartsWith("Order was cancelled"));

        var mug = await host.Get<IProductService>().GetProductBySkuAsync("MUG-1");
        // An Active listing for the mug is what makes its deletion log that it needs removal on
        // Amazon.
        await host.Get<AmazonListingService>().InsertListingAsync(new AmazonListing
            { AccountId = account.Id, ProductId = mug.Id, Sku = "MUG-1", Status = AmazonListingStatus.Active, CreatedOnUtc = DateTime.UtcNow, UpdatedOnUtc = DateTime.UtcNow });
        await client.PostAsync($"/Admin/Host/DeleteProduct/{mug.Id}", null);
        Assert.Contains(host.Get<IRepository<AmazonLog>>().Table, log => log.ProductId == mug.Id && log.Message.EndsWith("require removal on Amazon"));
        // Adding the deleted product to the listings is refused, with its name and Id in the
        // message.
        var added = await (await client.PostAsync("/Admin/AmazonListing/AddProduct", Form(("accountId", account.Id.ToString()), ("productId", mug.Id.ToString())))).Content.ReadFromJsonAsync<JsonObject>();
        Assert.Equal("Ceramic mug (Id=3): The product no longer exists.", added["message"].GetValue<string>());
        // The listing grid still shows the deleted product's name.
        var list = await (await client.PostAsync("/Admin/AmazonListing/ListingList", Form(("AccountId", account.Id.ToString()), ("Start", "0"), ("Length", "15")))).Content.ReadFromJsonAsync<JsonObject>();
        Assert.Equal("Ceramic mug", list["data"][0]["productName"].GetValue<string>());
    }

    [Fact]
    public async Task FbaOrdersFollowTheAccountSetting_AmountsThatIncludeTaxAndPromotionsAreSplit()
    {
        var (host, client, account, jobs) = await StartAsync();
        await using var _ = host;
        // Placed on the AFN channel with a promotion discount and Standard tax collection.
        var amazonOrderId = await PlaceAsync(host, "AFN", new { sku = "MUG-1", quantity = 1, price = 23, promotionDiscount = 2.3, taxCollectionModel = "Standard" });
        // The account does not import FBA orders yet, so the order is recorded as Skipped with the
        // reason in LastError.
        Assert.Equal(1, (await jobs.ImportAsync(account)).Skipped);
        var records = host.Get<AmazonOrderService>();
        var record = await records.GetByAmazonOrderIdAsync(amazonOrderId);
        Assert.Equal((AmazonOrderImportStatus.Skipped, "FBA orders are disabled."), (record.ImportStatus, record.LastError));

        account.ImportFbaOrders = true;
        await host.Get<AmazonAccountService>().UpdateAccountAsync(account);
        // Once ImportFbaOrders is on, the skipped record is queued again through the admin retry
        // and imported on the next run.
        await client.PostAsync("/Admin/AmazonOrder/RetryImportSelected", Form(("selectedIds", record.Id.ToString())));
        Assert.Equal(1, (await jobs.ImportAsync(account)).Succeeded);
        // Prices include the 15 % tax: subtotal 23 / 1.15 = 20.00 EUR, / 0.92 = 21.74; tax is 2.70
        // on the discounted 20.70 plus 0.60 on shipping, 3.30 / 0.92 = 3.59; discount 2.30 / 0.92
        // = 2.50; total 25.30 / 0.92 = 27.50. The order arrives Complete and Shipped.
        var order = await host.Get<IOrderService>().GetOrderByIdAsync((await records.GetByAmazonOrderIdAsync(amazonOrderId)).OrderId);
        // 23 and 4.60 shipping with 15 % tax included, 2.30 off: 25.30 EUR at 0.92 EUR per USD
        Assert.Equal((27.50m, 21.74m, 3.59m, 2.50m, OrderStatus.Complete, ShippingStatus.Shipped),
            (order.OrderTotal, order.OrderSubtotalExclTax, order.OrderTax, order.OrderDiscount, order.OrderStatus, order.ShippingStatus));
        // The item's discount excluding tax: 2.30 / 1.15 = 2.00 EUR, / 0.92 = 2.17.
        Assert.Equal(2.17m, host.Get<IRepository<OrderItem>>().Table.Single(item => item.OrderId == order.Id).DiscountAmountExclTax);
    }

    [Fact]
    public async Task RunNowOfTheImportTaskErasesOldPersonalDataAndOldLogs()
    {
        var (host, client, account, jobs) = await StartAsync();
        await using var _ = host;
        var amazonOrderId = await PlaceAsync(host, new { sku = "MUG-1", quantity = 1, price = 23 });
        await jobs.ImportAsync(account);
        var records = host.Get<AmazonOrderService>();
        var record = await records.GetByAmazonOrderIdAsync(amazonOrderId);
        // The order is cancelled and dated 40 days back, which the test expects to be old enough
        // for erasure.
        await client.PostAsync($"/Admin/Host/CancelOrder/{record.OrderId}", null);
        record.LastUpdateDateUtc = DateTime.UtcNow.AddDays(-40);
        await records.UpdateAsync(record);
        var logs = host.Get<IRepository<AmazonLog>>();
        // A log entry of the same age, which is expected to be removed.
        await logs.InsertAsync(new AmazonLog { Message = "old", CreatedOnUtc = DateTime.UtcNow.AddDays(-40) });

        // ImportOrdersTask.Item2 is the type the import schedule task is stored under; running it
        // through the host's RunTask route also triggers the cleanup.
        var task = await host.Get<IScheduleTaskService>().GetTaskByTypeAsync(AmazonDefaults.ImportOrdersTask.Item2);
        await client.PostAsync($"/Admin/Host/RunTask/{task.Id}", null);

        Assert.NotNull((await records.GetByIdAsync(record.Id)).PiiDeletedOnUtc);
        var order = await host.Get<IOrderService>().GetOrderByIdAsync(record.OrderId);
        var address = await host.Get<IAddressService>().GetAddressByIdAsync(order.ShippingAddressId.Value);
        // Erasure replaces the names and street with AmazonDefaults.PiiRemovedText and clears the
        // phone number.
        Assert.Equal((AmazonDefaults.PiiRemovedText, AmazonDefaults.PiiRemovedText, null), (address.FirstName, address.Address1, address.PhoneNumber));
        Assert.DoesNotContain(logs.Table, log => log.Message == "old");
        // The cleanup does not empty the whole log table.
        Assert.NotEmpty(logs.Table);
    }
}
