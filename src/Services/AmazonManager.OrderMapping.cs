using System.Globalization;
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Security;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Amazon manager
/// </summary>
public partial class AmazonManager
{
    #region Listing management

    /// <summary>
    /// Removes the selected Amazon listings, together with the child listings of selected parent listings.
    /// </summary>
    public virtual async Task<AmazonRunResult> RemoveListingsAsync(IList<int> listingIds)
    {
        var result = new AmazonRunResult();
        var license = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(license))
        {
            result.Errors.Add(license);
            return result;
        }

        var listings = (await _listingService.GetListingsByIdsAsync(listingIds)).ToList();

        foreach (var parent in listings.Where(listing => listing.IsParent).ToList())
        {
            foreach (var child in await _listingService.GetListingsByProductAsync(parent.ProductId, parent.AccountId))
            {
                if (listings.All(listing => listing.Id != child.Id))
                    listings.Add(child);
            }
        }

        var remove = listings
            .Where(listing => listing.Status != AmazonListingStatus.Removed)
            .OrderBy(listing => listing.IsParent)
            .Take(AmazonDefaults.MaxRowsPerAdminRequest * 2)
            .ToList();

        result.Skipped = listings.Count - remove.Count;

        foreach (var accountGroup in await GroupByAccountAsync(remove))
        {
            var account = accountGroup.Account;

            foreach (var listing in accountGroup.Listings.OrderBy(listing => listing.IsParent))
            {
                result.Processed++;

                if (listing.Status == AmazonListingStatus.Pending
                    || listing.Status == AmazonListingStatus.Skipped)
                {
                    if (string.IsNullOrEmpty(listing.DataHash))
                    {
                        listing.Status = AmazonListingStatus.Removed;
                        await _listingService.UpdateListingAsync(listing);

                        result.Succeeded++;

                        continue;
                    }
                }

                var error = await RemoveListingAsync(account, listing);
                if (string.IsNullOrEmpty(error))
                    result.Succeeded++;
                else
                    result.Failed++;
            }
        }

        return result;
    }

    /// <summary>
    /// Sets an explicit Amazon product type on every account-listing for a product. Empty values return to automatic product type detection.
    /// </summary>
    public virtual async Task<int> SetProductTypeAsync(int accountId, int productId, string productType)
    {
        productType = productType?.Trim().ToUpperInvariant();
        var listings = await _listingService.GetListingsByProductAsync(productId, accountId);

        foreach (var listing in listings)
        {
            listing.ProductTypeOverride = !string.IsNullOrEmpty(productType);
            if (listing.ProductTypeOverride)
                listing.ProductType = CommonHelper.EnsureMaximumLength(productType, 100);

            await _listingService.UpdateListingAsync(listing);
        }

        return listings.Count;
    }

    /// <summary>
    /// Sets the Amazon ASIN-choice intent (full-product match flow) for one child listing, then queues it for a fresh build/send.
    /// </summary>
    public virtual async Task<AmazonListing> SetAsinChoiceAsync(int listingId, string asinChoice)
    {
        var listing = await _listingService.GetListingByIdAsync(listingId);
        if (listing is null || listing.IsParent)
            return null;

        asinChoice = string.IsNullOrWhiteSpace(asinChoice) ? null : asinChoice.Trim().ToUpperInvariant();
        await _genericAttributeService.SaveAttributeAsync(listing, AmazonDefaults.AsinChoiceAttribute, asinChoice);

        // leave the ASIN-matched state so the next build matches it properly,
        // and drop the stale content hash so the message is rebuilt rather than skipped as unchanged
        if (listing.LinkedByGtin)
        {
            listing.LinkedByGtin = false;
            listing.DataHash = null;
        }

        listing.Status = AmazonListingStatus.Pending;
        listing.Attempts = 0;
        listing.NextAttemptOnUtc = null;
        listing.LastError = null;
        await _listingService.UpdateListingAsync(listing);

        var account = await _accountService.GetAccountByIdAsync(listing.AccountId);
        await _logService.LogAsync(account, AmazonLogType.Update, AmazonLogLevel.Information,
            asinChoice switch
            {
                null => $"SKU {listing.Sku}: re-queued for matching.",
                var choice when !string.Equals(choice, AmazonDefaults.AsinChoiceNewProduct, StringComparison.InvariantCultureIgnoreCase)
                    => $"SKU {listing.Sku}: ASIN / Product ID {choice} set by admin - re-queued for submitting.",
                _ => $"SKU {listing.Sku}: set to show with a new Amazon product by admin - re-queued for submitting."
            }, null, 0, listing.ProductId, listing.Sku);

        return listing;
    }

    #endregion

    #region Order-report mapping

    /// <summary>
    /// Parses an Amazon MONEY JSON string irrelevant of any UI culture (invariant, dot decimal separator).
    /// </summary>
    protected static decimal ParseAmount(Money money)
        => decimal.TryParse(money?.Amount, NumberStyles.Any, CultureInfo.InvariantCulture, out var amount) ? amount : decimal.Zero;

    /// <summary>
    /// Parses an Amazon ISO-8601 UTC timestamp irrelevant of any UI culture (invariant, assumed UTC).
    /// </summary>
    protected static DateTime? ParseDate(string value)
        => DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var date) ? date : null;

    /// <summary>
    /// Gets whether an Amazon order item's money amounts exclude tax.
    /// </summary>
    protected static bool IsTaxExcluded(SpOrderItem orderItem)
        => string.Equals(orderItem.TaxCollection?.Model, AmazonDefaults.TaxCollectionModel, StringComparison.InvariantCultureIgnoreCase);

    /// <summary>
    /// Splits an order item's amounts into nop's stored "including tax" and "excluding tax" line subtotals.
    /// </summary>
    protected static (decimal PriceInclTax, decimal PriceExclTax) GetItemPrices(SpOrderItem orderItem)
    {
        var price = ParseAmount(orderItem.ItemPrice);
        var tax = ParseAmount(orderItem.ItemTax);

        return IsTaxExcluded(orderItem)
            ? (price + tax, price)
            : (price, price - tax);
    }

    /// <summary>
    /// Splits an order item's shipping amounts into nop's stored "including tax" and "excluding tax" subtotals.
    /// </summary>
    protected static (decimal PriceInclTax, decimal PriceExclTax) GetShippingPrices(SpOrderItem orderItem)
    {
        var price = ParseAmount(orderItem.ShippingPrice);
        var tax = ParseAmount(orderItem.ShippingTax);

        return IsTaxExcluded(orderItem)
            ? (price + tax, price)
            : (price, price - tax);
    }

    /// <summary>
    /// Splits an order item's promotion discount into nop's stored "including tax" and "excluding tax" values.
    /// </summary>
    protected static (decimal DiscountInclTax, decimal DiscountExclTax) GetPromotionDiscount(SpOrderItem orderItem)
    {
        var discount = ParseAmount(orderItem.PromotionDiscount);
        var tax = ParseAmount(orderItem.PromotionDiscountTax);

        return IsTaxExcluded(orderItem)
            ? (discount + tax, discount)
            : (discount, discount - tax);
    }

    protected static (OrderStatus OrderStatus, PaymentStatus PaymentStatus, ShippingStatus ShippingStatus) MapOrderStatus(SpOrder amazonOrder)
    {
        // orders fulfilled by Amazon count as shipped unless they were canceled
        if (IsFbaOrder(amazonOrder)
            && !string.Equals(amazonOrder.OrderStatus, AmazonDefaults.OrderStatusCanceled, StringComparison.InvariantCultureIgnoreCase))
        {
            return (OrderStatus.Complete, PaymentStatus.Paid, ShippingStatus.Shipped);
        }

        return amazonOrder.OrderStatus switch
        {
            AmazonDefaults.OrderStatusUnshipped
                => (OrderStatus.Processing, PaymentStatus.Paid, ShippingStatus.NotYetShipped),
            AmazonDefaults.OrderStatusPartiallyShipped
                => (OrderStatus.Processing, PaymentStatus.Paid, ShippingStatus.PartiallyShipped),
            AmazonDefaults.OrderStatusShipped or AmazonDefaults.OrderStatusInvoiceUnconfirmed
                => (OrderStatus.Complete, PaymentStatus.Paid, ShippingStatus.Shipped),
            AmazonDefaults.OrderStatusCanceled
                => (OrderStatus.Cancelled, PaymentStatus.Pending, ShippingStatus.NotYetShipped),
            _ => (OrderStatus.Pending, PaymentStatus.Pending, ShippingStatus.NotYetShipped)
        };
    }

    /// <summary>
    /// Gets whether an Amazon order is fulfilled by Amazon (FBA).
    /// </summary>
    protected static bool IsFbaOrder(SpOrder amazonOrder)
        => string.Equals(amazonOrder.FulfillmentChannel, AmazonDefaults.FulfillmentChannelAfn, StringComparison.InvariantCultureIgnoreCase);

    protected virtual async Task<bool> IsAmazonCustomerAsync(Customer customer)
        => await _customerService.IsInCustomerRoleAsync(customer, AmazonDefaults.CustomerRoleSystemName, false);

    /// <summary>
    /// Gets the customer matching an Amazon order's buyer e-mail address, creating a registered customer with a random password if needed. An existing customer that is not an Amazon purchaser is rejected.
    /// </summary>
    protected virtual async Task<Customer> GetOrCreateCustomerAsync(string email, int storeId)
    {
        email = email.Trim();

        var customer = await _customerService.GetCustomerByEmailAsync(email);
        if (customer is not null)
        {
            if (!await IsAmazonCustomerAsync(customer))
            {
                throw new NopException($"Amazon order skipped - customer email address '{email}' already exists on customer id {customer.Id} which is not a {AmazonDefaults.MarketplaceName} purchaser");
            }

            if (customer.Deleted)
            {
                customer.Deleted = false;
                await _customerService.UpdateCustomerAsync(customer);
            }

            return customer;
        }

        var now = DateTime.UtcNow;

        customer = new Customer
        {
            CustomerGuid = Guid.NewGuid(),
            Email = email,
            Username = email,
            VendorId = 0,
            AdminComment = $"{AmazonDefaults.MarketplaceName} purchaser",
            IsTaxExempt = false,
            Active = true,
            CreatedOnUtc = now,
            LastActivityDateUtc = now,
            RegisteredInStoreId = storeId
        };
        await _customerService.InsertCustomerAsync(customer);

        // a random password that no one knows
        var randomPassword = CommonHelper.GenerateRandomDigitCode(12);
        var customerPassword = new CustomerPassword
        {
            CustomerId = customer.Id,
            PasswordFormat = _customerSettings.DefaultPasswordFormat,
            CreatedOnUtc = now
        };
        switch (_customerSettings.DefaultPasswordFormat)
        {
            case PasswordFormat.Clear:
                customerPassword.Password = randomPassword;
                break;
            case PasswordFormat.Encrypted:
                customerPassword.Password = _encryptionService.EncryptText(randomPassword);
                break;
            case PasswordFormat.Hashed:
                var saltKey = _encryptionService.CreateSaltKey(5);
                customerPassword.PasswordSalt = saltKey;
                customerPassword.Password = _encryptionService.CreatePasswordHash(randomPassword, saltKey, _customerSettings.HashedPasswordFormat);
                break;
        }

        await _customerService.InsertCustomerPasswordAsync(customerPassword);

        var registeredRole = await _customerService.GetCustomerRoleBySystemNameAsync(NopCustomerDefaults.RegisteredRoleName)
            ?? throw new NopException("'Registered' customer role could not be loaded");
        await _customerService.AddCustomerRoleMappingAsync(new CustomerCustomerRoleMapping
        {
            CustomerId = customer.Id,
            CustomerRoleId = registeredRole.Id
        });

        // the account is registered - drop the 'Guests' role
        var guestRole = (await _customerService.GetCustomerRolesAsync(customer, false))
            .FirstOrDefault(role => role.SystemName == NopCustomerDefaults.GuestsRoleName);
        if (guestRole is not null)
            await _customerService.RemoveCustomerRoleMappingAsync(customer, guestRole);

        var amazonRole = await _customerService.GetCustomerRoleBySystemNameAsync(AmazonDefaults.CustomerRoleSystemName);
        if (amazonRole is null)
        {
            amazonRole = new CustomerRole
            {
                Name = AmazonDefaults.CustomerRoleName,
                Active = true,
                IsSystemRole = true,
                SystemName = AmazonDefaults.CustomerRoleSystemName
            };
            await _customerService.InsertCustomerRoleAsync(amazonRole);
        }

        await _customerService.AddCustomerRoleMappingAsync(new CustomerCustomerRoleMapping
        {
            CustomerId = customer.Id,
            CustomerRoleId = amazonRole.Id
        });

        return customer;
    }

    /// <summary>
    /// Prepares a nop address from an Amazon order's shipping address; the marketplace's own country is used when the address has no country code.
    /// </summary>
    protected virtual async Task<Address> PrepareAddressAsync(SpAddress shippingAddress, string email, AmazonMarketplaceInfo marketplace)
    {
        var countryCode = string.IsNullOrWhiteSpace(shippingAddress?.CountryCode) ? marketplace.CountryCode : shippingAddress.CountryCode.Trim();

        var country = await _countryService.GetCountryByTwoLetterIsoCodeAsync(countryCode);

        StateProvince stateProvince = null;
        if (!string.IsNullOrWhiteSpace(shippingAddress?.StateOrRegion))
        {
            var stateOrRegion = shippingAddress.StateOrRegion.Trim();
            stateProvince = await _stateProvinceService.GetStateProvinceByAbbreviationAsync(stateOrRegion, country?.Id);

            // fall back to matching the state's full name
            if (stateProvince is null && country is not null)
            {
                var countryStates = await _stateProvinceService.GetStateProvincesByCountryIdAsync(country.Id, showHidden: true);
                stateProvince = countryStates.FirstOrDefault(state =>
                    state.Name.Equals(stateOrRegion, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        var name = shippingAddress?.Name?.Trim() ?? string.Empty;
        var lastName = string.Empty;

        var nameParts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (nameParts.Length == 2)
        {
            name = nameParts[0];
            lastName = nameParts[1];
        }

        var address1 = shippingAddress?.AddressLine1?.Trim();
        var address2 = string.Join(" ", new[]
        {
            shippingAddress?.AddressLine2,
            shippingAddress?.AddressLine3
        }.Where(line => !string.IsNullOrWhiteSpace(line)).Select(line => line.Trim()));

        // if no 2nd street address is supported, combine it with the first
        if (!_addressSettings.StreetAddress2Enabled)
        {
            address1 = $"{address1} {address2}".Trim();
            address2 = string.Empty;
        }

        return new Address
        {
            FirstName = CommonHelper.EnsureMaximumLength(name, 400),
            LastName = CommonHelper.EnsureMaximumLength(lastName, 400),
            Email = email,
            Company = shippingAddress?.CompanyName,
            CountryId = country?.Id,
            StateProvinceId = stateProvince?.Id,
            County = shippingAddress?.County,
            City = shippingAddress?.City,
            Address1 = address1,
            Address2 = address2,
            ZipPostalCode = shippingAddress?.PostalCode,
            PhoneNumber = shippingAddress?.Phone,
            CreatedOnUtc = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Gets whether a product matched to an Amazon order item exists, is not deleted and is a simple product.
    /// </summary>
    protected static bool IsValidOrderProduct(Product product)
        => product is not null
            && !product.Deleted
            && product.ProductType == ProductType.SimpleProduct;

    #endregion
}
