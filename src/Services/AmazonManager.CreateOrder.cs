/*
 * Turns one Amazon order into a nopCommerce order. It loads every order item, resolves each one to
 * a store product, picks or creates a customer and converts Amazon amounts into the primary store
 * currency. It then inserts the order, its two addresses, a note, the order items and the plugin's
 * item link rows. A product that can't be found stops the import before any customer or order data
 * is written, and a ProductNotFound record is returned instead. Stock is reduced only for non-FBA
 * orders, and the saved tracking record is returned to the caller.
 */
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Core.Events;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

public partial class AmazonManager
{
    #region Utilities

    protected virtual async Task<AmazonOrder> CreateOrderAsync(AmazonAccount account, AmazonMarketplaceInfo marketplace, SpOrder amazonOrder, AmazonOrder record)
    {
        var amazonOrderId = amazonOrder.AmazonOrderId.Trim();
        var isFba = IsFbaOrder(amazonOrder);
        var (orderStatus, paymentStatus, shippingStatus) = MapOrderStatus(amazonOrder);
        // A failed item fetch throws, and ImportOrderAsync catches that exception and records it
        // on the tracking row.
        var (amazonItems, failedResponse) = await GetAllOrderItemsAsync(account, amazonOrderId);

        if (failedResponse is not null)
            throw new NopException(AmazonErrorMessages.For_AMAZON1017 + failedResponse.Error);

        // Lines with a zero or null quantity are dropped, so every kept item has a quantity of at
        // least one, and the unit price divisions below never divide by zero.
        amazonItems = [.. amazonItems.Where(item => item.QuantityOrdered > 0)];
        if (!amazonItems.Any())
            throw new NopException(AmazonErrorMessages.For_AMAZON1018);

        var products = new List<(SpOrderItem Item, Product Product, ProductAttributeCombination? Combination)>();

        // All products are resolved before anything is inserted, so a single unmatched SKU or ASIN
        // leaves no partial customer, address or order behind.
        foreach (var amazonItem in amazonItems)
        {
            var (product, combination) = await FindProductForSpOrderItemAsync(account, amazonItem);
            if (product is null)
            {
                return await SaveOrderRecordAsync(account, record, amazonOrder, AmazonOrderImportStatus.ProductNotFound, 0,
                    AmazonTrackingStatus.Skipped,
                    $"Cannot find product for Amazon SKU {amazonItem.SellerSku} / ASIN {amazonItem.Asin}.");
            }

            products.Add((amazonItem, product, combination));
        }

        var virtualEmail = string.IsNullOrWhiteSpace(account.VirtualCustomerEmail)
            ? AmazonDefaults.DefaultVirtualCustomerEmail
            : account.VirtualCustomerEmail.Trim();

        var buyerEmail = amazonOrder.BuyerInfo?.BuyerEmail?.Trim();
        // The shared virtual customer is used when the account asks for one customer for all
        // orders or when Amazon supplies no buyer email.
        var customerEmail = account.UseOneCustomerForAllOrders || string.IsNullOrEmpty(buyerEmail)
            ? virtualEmail
            : buyerEmail;

        // If the buyer email already belongs to a store customer who is not an Amazon customer,
        // the order goes to the virtual customer rather than to that existing account.
        if (!string.Equals(customerEmail, virtualEmail, StringComparison.InvariantCultureIgnoreCase) &&
            await _customerService.GetCustomerByEmailAsync(customerEmail) is Customer storeCustomer &&
            !await IsAmazonCustomerAsync(storeCustomer))
            customerEmail = virtualEmail;

        var customer = await GetOrCreateCustomerAsync(customerEmail, account.StoreId);
        var store = await _storeService.GetStoreByIdAsync(account.StoreId);
        var primaryCurrency = await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId);
        // A zero primary rate is rejected here because it is the divisor of the currency rate
        // computed just below.
        if (primaryCurrency is null || primaryCurrency.Rate == 0)
            throw new NopException(AmazonErrorMessages.For_AMAZON1019);

        var currencyCode = string.IsNullOrWhiteSpace(amazonOrder.OrderTotal?.CurrencyCode)
            ? marketplace.CurrencyCode
            : amazonOrder.OrderTotal.CurrencyCode.Trim();
        var customerCurrency = await _currencyService.GetCurrencyByCodeAsync(currencyCode);
        // The rate is the customer currency rate over the primary rate, and ConvertAmount divides
        // by it. With a primary rate of 1 and EUR at 0.9, an amount of 90.00 EUR becomes 100.00 in
        // the primary currency. An unknown currency code falls back to rate 1, which leaves
        // amounts unchanged.
        var currencyRate = customerCurrency is not null && customerCurrency.Rate > 0
            ? customerCurrency.Rate / primaryCurrency.Rate
            : 1;
        decimal ConvertAmount(decimal value) => Math.Round(value / currencyRate, 2);
        var subTotalInclTax = decimal.Zero;
        var subTotalExclTax = decimal.Zero;
        var shippingInclTax = decimal.Zero;
        var shippingExclTax = decimal.Zero;
        var taxTotal = decimal.Zero;
        var discountTotal = decimal.Zero;

        // Totals are summed from the item lines. Tax is item tax plus shipping tax, minus the tax
        // on the shipping and promotion discounts.
        foreach (var amazonItem in amazonItems)
        {
            var (itemInclTax, itemExclTax) = GetItemPrices(amazonItem);
            subTotalInclTax += itemInclTax;
            subTotalExclTax += itemExclTax;

            var (shipInclTax, shipExclTax) = GetShippingPrices(amazonItem);
            shippingInclTax += shipInclTax;
            shippingExclTax += shipExclTax;

            discountTotal += ParseAmount(amazonItem.ShippingDiscount) + ParseAmount(amazonItem.PromotionDiscount);
            taxTotal += ParseAmount(amazonItem.ItemTax) + ParseAmount(amazonItem.ShippingTax) -
                ParseAmount(amazonItem.ShippingDiscountTax) - ParseAmount(amazonItem.PromotionDiscountTax);
        }

        // Amazon's order total is used when present; only when it parses to zero is it rebuilt,
        // e.g. subtotal 20.00 plus shipping 5.00 minus discounts 2.00 gives 23.00.
        var orderTotal = ParseAmount(amazonOrder.OrderTotal);
        if (orderTotal == 0)
            orderTotal = subTotalInclTax + shippingInclTax - discountTotal;

        // Billing and shipping addresses are both built from the Amazon shipping address but
        // inserted as two separate rows, so the order gets two distinct address ids.
        var billingAddress = await PrepareAddressAsync(amazonOrder.ShippingAddress, customer.Email, marketplace);
        await _addressService.InsertAddressAsync(billingAddress);
        var shippingAddress = await PrepareAddressAsync(amazonOrder.ShippingAddress, customer.Email, marketplace);
        await _addressService.InsertAddressAsync(shippingAddress);
        // A visible language of the account's store is preferred, then any visible language; if
        // none exists the import fails.
        var language = (await _languageService.GetAllLanguagesAsync(false, account.StoreId)).FirstOrDefault() ??
            (await _languageService.GetAllLanguagesAsync(false)).FirstOrDefault() ??
            throw new NopException(AmazonErrorMessages.For_AMAZON1020);
        // Sandbox orders are always dated now; live orders use the purchase date when it parses,
        // otherwise now.
        var orderDate = !account.UseSandbox ? ParseDate(amazonOrder.PurchaseDate) ?? DateTime.UtcNow : DateTime.UtcNow;

        // FBA orders get the FBA method. Other orders get the prefixed Amazon service level when
        // one is given, or the default method.
        var shippingMethod = isFba
            ? AmazonDefaults.FbaShippingMethod
            : string.IsNullOrWhiteSpace(amazonOrder.ShipServiceLevel)
                ? AmazonDefaults.ShippingMethod
                : AmazonDefaults.ShippingServiceLevelPrefix + amazonOrder.ShipServiceLevel.Trim();

        var order = new Order
        {
            StoreId = account.StoreId,
            OrderGuid = Guid.NewGuid(),
            CustomerId = customer.Id,
            CustomerLanguageId = language.Id,
            CustomerTaxDisplayType = _taxSettings.TaxDisplayType,
            CustomerCurrencyCode = customerCurrency?.CurrencyCode ?? currencyCode,
            CurrencyRate = currencyRate,
            CustomerIp = AmazonDefaults.RemoteIpAddress,
            AffiliateId = 0,
            OrderSubtotalInclTax = ConvertAmount(subTotalInclTax),
            OrderSubtotalExclTax = ConvertAmount(subTotalExclTax),
            OrderSubTotalDiscountInclTax = decimal.Zero,
            OrderSubTotalDiscountExclTax = decimal.Zero,
            OrderShippingInclTax = ConvertAmount(shippingInclTax),
            OrderShippingExclTax = ConvertAmount(shippingExclTax),
            PaymentMethodAdditionalFeeInclTax = decimal.Zero,
            PaymentMethodAdditionalFeeExclTax = decimal.Zero,
            TaxRates = string.Empty,
            OrderTax = ConvertAmount(taxTotal),
            OrderTotal = ConvertAmount(orderTotal),
            RefundedAmount = decimal.Zero,
            OrderDiscount = ConvertAmount(discountTotal),
            OrderStatus = orderStatus,
            AllowStoringCreditCardNumber = false,
            CardType = string.Empty,
            CardName = string.Empty,
            CardNumber = string.Empty,
            MaskedCreditCardNumber = string.Empty,
            CardCvv2 = string.Empty,
            CardExpirationMonth = string.Empty,
            CardExpirationYear = string.Empty,
            PaymentMethodSystemName = AmazonDefaults.PaymentMethodSystemName,
            PaymentStatus = paymentStatus,
            PaidDateUtc = paymentStatus == PaymentStatus.Paid ? orderDate : null,
            BillingAddressId = billingAddress.Id,
            ShippingAddressId = shippingAddress.Id,
            ShippingStatus = shippingStatus,
            ShippingMethod = shippingMethod,
            PickupInStore = false,
            ShippingRateComputationMethodSystemName = AmazonDefaults.ShippingRateComputationMethodSystemName,
            CustomValuesXml = null,
            CheckoutAttributeDescription = string.Empty,
            CheckoutAttributesXml = string.Empty,
            VatNumber = string.Empty,
            CreatedOnUtc = orderDate,
            CustomOrderNumber = string.Empty
        };

        // The order is inserted first because the custom number formatter works from the generated
        // order id; the number is then saved with a second update.
        await _orderService.InsertOrderAsync(order);
        order.CustomOrderNumber = _customNumberFormatter.GenerateOrderCustomNumber(order);
        await _orderService.UpdateOrderAsync(order);
        // No shipment tracking is awaited for FBA, already shipped or cancelled orders.
        var trackingStatus = isFba || shippingStatus == ShippingStatus.Shipped || orderStatus == OrderStatus.Cancelled
            ? AmazonTrackingStatus.Skipped
            : AmazonTrackingStatus.WaitingForShipment;
        // The record is saved before the items are inserted because each AmazonOrderItem row below
        // links to record.Id.
        record = await SaveOrderRecordAsync(account, record, amazonOrder, AmazonOrderImportStatus.Imported, order.Id, trackingStatus, null);
        // The note flags a currency code missing from the store, which is the case where amounts
        // were kept at rate 1.
        var note = $"{AmazonDefaults.OrderNoteTitle} {amazonOrderId}. {marketplace.CountryName} ({AmazonDefaults.MarketplacePrefix} #{marketplace.Id}). {AmazonDefaults.FulfillmentChannelPrefix} {amazonOrder.FulfillmentChannel}" +
            (customerCurrency is null ? $" {AmazonDefaults.CurrencyNotFoundPrefix} {currencyCode}{AmazonDefaults.NotFoundSuffix}" : string.Empty);
        await _orderService.InsertOrderNoteAsync(new OrderNote
        {
            OrderId = order.Id,
            Note = note,
            DisplayToCustomer = false,
            CreatedOnUtc = DateTime.UtcNow
        });

        foreach (var (amazonItem, product, combination) in products)
        {
            // Prices from GetItemPrices are line totals, so unit prices divide them by quantity,
            // e.g. 30.00 for 3 units gives 10.00 each.
            var quantity = amazonItem.QuantityOrdered ?? 1;
            var (priceInclTax, priceExclTax) = GetItemPrices(amazonItem);
            var (discountInclTax, discountExclTax) = GetPromotionDiscount(amazonItem);
            var attributesXml = combination?.AttributesXml;
            // Attribute text is formatted only when a matched attribute combination supplies
            // attributes; plain products get an empty description.
            var attributeDescription = string.IsNullOrEmpty(attributesXml)
                ? string.Empty
                : await _productAttributeFormatter.FormatAttributesAsync(product, attributesXml, customer, store,
                    "<br />", true, true, true, true, true);

            var orderItem = new OrderItem
            {
                OrderItemGuid = Guid.NewGuid(),
                OrderId = order.Id,
                ProductId = product.Id,
                UnitPriceInclTax = ConvertAmount(priceInclTax / quantity),
                UnitPriceExclTax = ConvertAmount(priceExclTax / quantity),
                PriceInclTax = ConvertAmount(priceInclTax),
                PriceExclTax = ConvertAmount(priceExclTax),
                OriginalProductCost = product.ProductCost,
                AttributeDescription = attributeDescription,
                AttributesXml = attributesXml,
                Quantity = quantity,
                DiscountAmountInclTax = ConvertAmount(discountInclTax),
                DiscountAmountExclTax = ConvertAmount(discountExclTax),
                DownloadCount = 0,
                IsDownloadActivated = false,
                LicenseDownloadId = 0,
                ItemWeight = product.Weight,
                RentalStartDateUtc = null,
                RentalEndDateUtc = null
            };
            await _orderService.InsertOrderItemAsync(orderItem);
            await _amazonOrderService.InsertItemAsync(new AmazonOrderItem
            {
                AmazonOrderId = record.Id,
                AmazonOrderItemId = amazonItem.OrderItemId?.Trim() ?? string.Empty,
                OrderItemId = orderItem.Id,
                Asin = amazonItem.Asin,
                SellerSku = CommonHelper.EnsureMaximumLength(amazonItem.SellerSku, 200),
                QuantityOrdered = quantity,
                QuantityShipped = 0
            });

            // Stock drops by the ordered quantity, for the combination's attributes when there is
            // a combination; FBA orders leave store inventory untouched.
            if (!isFba)
                await _productService.AdjustInventoryAsync(product, -quantity, attributesXml ?? string.Empty, $"{AmazonDefaults.SystemName} order {amazonOrderId}");
        }

        // Event failures are only logged, so a failing subscriber does not turn an order that is
        // already saved into a failed import.
        try
        {
            await _eventPublisher.PublishAsync(new OrderPlacedEvent(order));
            // OrderPaidEvent follows only for orders mapped as paid.
            if (order.PaymentStatus == PaymentStatus.Paid)
                await _eventPublisher.PublishAsync(new OrderPaidEvent(order));
        }
        catch (Exception exception)
        {
            await _logger.ErrorAsync($"{AmazonDefaults.SystemName}: order event failed for order #{order.Id}. {exception.Message}", exception);
        }

        await _logService.LogAsync(account, AmazonLogType.Order, AmazonLogLevel.Information,
            $"{AmazonDefaults.LogOrderImportedPrefix} {amazonOrderId} {AmazonDefaults.LogAsNopOrderNumberPrefix} {order.CustomOrderNumber}; {AmazonDefaults.LogStatus}={amazonOrder.OrderStatus}; {AmazonDefaults.LogFulfillmentChannel}={amazonOrder.FulfillmentChannel}; {AmazonDefaults.LogItems}={products.Count}.",
            null, order.Id, 0, amazonOrderId);
        return record;
    }

    #endregion
}
