/*
 * Maps one Amazon order line to a shop product and an optional attribute combination, creating a
 * product when nothing matches. It tries stored listings by seller SKU and then by ASIN. Next it
 * tries the seller SKU, without the account's SKU prefix, against the field chosen by the
 * account's product key, with a fallback to combinations and then to the full seller SKU. If all
 * of these fail, the account's unknown-product behaviour reuses or creates one shared virtual
 * product, skips the line, or inserts a new unpublished product for that line. The helper below
 * converts a stored listing into a valid product and combination.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Newtonsoft.Json.Linq;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Shipping;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Marketplace.Amazon.Services
{
    public partial class AmazonManager
    {
        /// <summary>
        /// The product is null only under SkipOrder; a combination is returned only from a listing
        /// or from a combination match on the key.
        /// </summary>
        public async Task<(Product Product, ProductAttributeCombination Combination)> FindProductForSpOrderItemAsync(
            AmazonAccount account,
            SpOrderItem orderItem)
        {
            // Null SKU or ASIN become empty strings, so the trimming, prefix and name logic below
            // works on missing values.
            var sellerSku = orderItem.SellerSku?.Trim() ?? string.Empty;
            var asin = orderItem.Asin?.Trim() ?? string.Empty;

            var listing = await _listingService.GetListingBySkuAsync(account.Id, sellerSku);
            // A parent listing or an invalid product yields (null, null), so the lookup falls
            // through to the next step.
            var result = await TryResolveExistingProductForSpListingAsync(listing);
            if (result.Product is not null)
            {
                return result;
            }

            listing = await _listingService.GetListingByAsinAsync(account.Id, asin);
            result = await TryResolveExistingProductForSpListingAsync(listing);
            if (result.Product is not null)
            {
                return result;
            }

            var key = sellerSku;
            var prefix = account.SkuPrefix?.Trim();
            // The prefix is removed case-insensitively, for example prefix "AMZ-" and seller SKU
            // "amz-123" give the key "123".
            if (!string.IsNullOrEmpty(prefix) && key.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
            {
                key = key.Substring(prefix.Length);
            }

            Product product = null;
            ProductAttributeCombination combination = null;

            // An empty key skips every key-based lookup and goes straight to the unknown-product
            // handling.
            if (!string.IsNullOrEmpty(key))
            {
                switch (account.ProductKey)
                {
                    case ProductKey.Id:
                        // NumberStyles.Integer accepts surrounding whitespace and a sign, so " 42
                        // " gives product id 42.
                        if (int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id))
                        {
                            product = await _productService.GetProductByIdAsync(id);
                            if (IsValidOrderProduct(product))
                            {
                                return (product, null);
                            }
                        }
                        break;

                    case ProductKey.Gtin:
                        // The lowest-id non-deleted product with exactly this GTIN wins; if it is
                        // not a valid order product, the lowest-id combination with that GTIN is
                        // tried.
                        product = await _productRepository.Table
                            .Where(product => !product.Deleted && product.Gtin == key)
                            .OrderBy(product => product.Id)
                            .FirstOrDefaultAsync();
                        if (IsValidOrderProduct(product))
                        {
                            return (product, null);
                        }

                        combination = await _productAttributeCombinationRepository.Table
                            .Where(combination => combination.Gtin == key)
                            .OrderBy(combination => combination.Id)
                            .FirstOrDefaultAsync();
                        break;

                    case ProductKey.ManufacturerPartNumber:
                        // Manufacturer part number matching follows the same rules as GTIN: the
                        // lowest-id product first, then the lowest-id combination.
                        product = await _productRepository.Table
                            .Where(product => !product.Deleted && product.ManufacturerPartNumber == key)
                            .OrderBy(product => product.Id)
                            .FirstOrDefaultAsync();
                        if (IsValidOrderProduct(product))
                        {
                            return (product, null);
                        }

                        combination = await _productAttributeCombinationRepository.Table
                            .Where(combination => combination.ManufacturerPartNumber == key)
                            .OrderBy(combination => combination.Id)
                            .FirstOrDefaultAsync();
                        break;

                    default:
                        product = await _productService.GetProductBySkuAsync(key);
                        if (IsValidOrderProduct(product))
                        {
                            return (product, null);
                        }

                        combination = await _productAttributeService.GetProductAttributeCombinationBySkuAsync(key);
                        break;
                }

                if (IsValidOrderProduct(product))
                {
                    return (product, null);
                }

                // A matched combination counts only when its owning product is a valid order
                // product.
                if (combination is not null)
                {
                    product = await _productService.GetProductByIdAsync(combination.ProductId);
                    if (IsValidOrderProduct(product))
                    {
                        return (product, combination);
                    }
                }

                // For non-SKU product keys, the full seller SKU, including any prefix, is still
                // tried as a product SKU.
                if (account.ProductKey != ProductKey.Sku)
                {
                    product = await _productService.GetProductBySkuAsync(sellerSku);
                    if (IsValidOrderProduct(product))
                    {
                        return (product, null);
                    }
                }
            }

            // Both values are reset so that no invalid match from the lookups above reaches the
            // unknown-product branches.
            product = null;
            combination = null;

            // A missing or zero quantity becomes 1, which keeps the unit price division below from
            // dividing by zero.
            var quantity = orderItem.QuantityOrdered is > 0 ? orderItem.QuantityOrdered.Value : 1;
            switch (account.UnknownProductBehaviour)
            {
                case UnknownProductBehaviour.UseOneVirtualProduct:
                    // The shared virtual product is reused while it is valid; otherwise a new
                    // unpublished one with zero price is inserted.
                    product = await _productService.GetProductBySkuAsync(AmazonDefaults.VirtualProductSku);
                    if (IsValidOrderProduct(product))
                    {
                        return (product, null);
                    }

                    product = CreateUnpublishedProduct(AmazonDefaults.VirtualProductSku, AmazonDefaults.VirtualProductName, 0M);
                    await _productService.InsertProductAsync(product);
                    return (product, null);

                case UnknownProductBehaviour.SkipOrder:
                    // Returning (null, null) signals that this order line has no product.
                    return (null, null);

                default:
                    // Without a title or seller SKU, both name and SKU fall back to the order
                    // product prefix followed by the ASIN.
                    var name = string.IsNullOrWhiteSpace(orderItem.Title)
                        ? $"{AmazonDefaults.OrderProductPrefix}{asin}".Trim()
                        : orderItem.Title.Trim();
                    var sku = string.IsNullOrEmpty(sellerSku)
                        ? $"{AmazonDefaults.OrderProductPrefix}{asin}"
                        : sellerSku;
                    // The unit price is the parsed item price divided by quantity and rounded to
                    // two places, for example 25.00 for 3 units gives 8.33.
                    product = CreateUnpublishedProduct(sku, name, Math.Round(ParseAmount(orderItem.ItemPrice) / quantity, 2));
                    await _productService.InsertProductAsync(product);
                    // The new mapping is logged against the created product so the automatic
                    // creation can be traced later.
                    await _logService.LogAsync(
                        account,
                        AmazonLogType.AmazonOrder,
                        AmazonLogLevel.Information,
                        $"'{sellerSku}' Seller SKU, '{asin}' ASIN was mapped to new product '{name}'",
                        productId: product.Id,
                        sku: sellerSku);
                    return (product, null);
            }
        }

        /// <summary>
        /// Gets the valid shop product (and combination) that a stored listing points at; (null, null) when there is none.
        /// </summary>
        protected virtual async Task<(Product Product, ProductAttributeCombination Combination)> TryResolveExistingProductForSpListingAsync(AmazonListing listing)
        {
            // Parent listings never resolve to an order product.
            if (listing is null || listing.IsParent)
                return (null, null);

            var product = await _productService.GetProductByIdAsync(listing.ProductId);
            if (!IsValidOrderProduct(product))
                return (null, null);

            // A combination is looked up only when the listing stores a positive combination id,
            // and the result may still be null.
            return (product, listing.CombinationId > 0
                ? await _productAttributeService.GetProductAttributeCombinationByIdAsync(listing.CombinationId)
                : null);
        }
    }
}
