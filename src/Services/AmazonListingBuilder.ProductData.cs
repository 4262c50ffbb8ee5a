using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using MelveVo.Plugin.Marketplace.Amazon.Domain.Lookups;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Plugins;

namespace MelveVo.Plugin.Marketplace.Amazon.Services
{
    /// <summary>
    /// Translates nopCommerce product data into Amazon listing payloads.
    /// </summary>
    public partial class AmazonListingBuilder
    {
        #region Validation

        /// <summary>
        /// Returns the validated product GTIN and its identifier type.
        /// </summary>
        /// <param name="product">The product.</param>
        /// <param name="combination">Selected combination.</param>
        /// <returns>Amazon identifier information or <c>null</c>.</returns>
        public virtual (string Value, string Type, string ExemptionType)? GetGtin(Product product, ProductAttributeCombination combination)
        {
            //combination gtin takes precedence over the parent product gtin
            return ClassifyGtin(combination?.Gtin) ?? ClassifyGtin(product.Gtin);
        }

        /// <summary>
        /// Returns the validated GTIN digits of the listing and their catalog identifier type.
        /// </summary>
        /// <param name="account">Amazon account settings.</param>
        /// <param name="product">The product.</param>
        /// <param name="combination">Selected combination.</param>
        /// <param name="gtinType">The catalog identifier type, or <c>null</c>.</param>
        /// <returns>The GTIN digits or <c>null</c>.</returns>
        public virtual string GetEffectiveGtin(AmazonAccount account, Product product, ProductAttributeCombination combination, out GtinType? gtinType)
        {
            var gtin = product is null ? null : GetGtin(product, combination)?.Value;
            gtinType = gtin?.Length switch { 12 => GtinType.Upc, 13 => GtinType.Ean, 8 or 14 => GtinType.Gtin, _ => null };
            return gtin;
        }

        #endregion

        #region Amazon listing data

        /// <summary>
        /// Gets a value indicating whether a product is purchasable.
        /// </summary>
        /// <param name="account">Amazon account settings.</param>
        /// <param name="product">The product.</param>
        /// <returns>True if the product is purchasable.</returns>
        public virtual bool IsAvailable(AmazonAccount account, Product product)
        {
            if (product is not { Deleted: false, DisableBuyButton: false })
                return false;

            //unpublished products only if allowed, synchronised as inactive offers
            if (!product.Published && account?.ListUnpublishedProducts != true)
                return false;

            var now = DateTime.UtcNow;
            return !(product.AvailableStartDateTimeUtc.HasValue && product.AvailableStartDateTimeUtc.Value > now) &&
                   !(product.AvailableEndDateTimeUtc.HasValue && product.AvailableEndDateTimeUtc.Value < now);
        }

        /// <summary>
        /// Gets a marketplace converted price with the account markup.
        /// </summary>
        /// <param name="account">Amazon account settings.</param>
        /// <param name="marketplace">Marketplace definition.</param>
        /// <param name="product">The product.</param>
        /// <param name="combination">Selected combination.</param>
        /// <returns>Marketplace price and an error when currency is missing.</returns>
        public virtual async Task<(decimal? Price, string Error)> GetPriceAsync(
            AmazonAccount account, AmazonMarketplaceInfo marketplace, Product product, ProductAttributeCombination combination)
        {
            var priceValue = await GetBasePriceAsync(product, combination);
            return await ConvertPriceAsync(account, marketplace, priceValue);
        }

        /// <summary>
        /// Gets the Amazon list price and equivalent compare-at-price indicator.
        /// </summary>
        /// <param name="account">Amazon account settings.</param>
        /// <param name="marketplace">Marketplace definition.</param>
        /// <param name="product">The product.</param>
        /// <param name="combination">Selected combination.</param>
        /// <returns>Marketplace list price, compare-at-price indicator and an error.</returns>
        public virtual async Task<(decimal? ListPrice, bool IsOldPrice, string Error)> GetListPriceAsync(
            AmazonAccount account, AmazonMarketplaceInfo marketplace, Product product, ProductAttributeCombination combination)
        {
            var current = await GetBasePriceAsync(product, combination);
            var isOldPrice = product.OldPrice > current;
            var listValue = isOldPrice ? product.OldPrice : current;
            var (price, error) = await ConvertPriceAsync(account, marketplace, listValue);
            return (price, isOldPrice, error);
        }

        /// <summary>
        /// Gets a catalogue price rounded in the primary store currency.
        /// </summary>
        /// <param name="product">The product.</param>
        /// <param name="combination">Selected combination.</param>
        /// <returns>Catalogue price.</returns>
        public virtual async Task<decimal> GetBasePriceAsync(Product product, ProductAttributeCombination combination)
        {
            var result = product.Price;
            if (combination != null)
            {
                if (combination.OverriddenPrice.HasValue)
                    result = combination.OverriddenPrice.Value;
                else if (!string.IsNullOrEmpty(combination.AttributesXml))
                    foreach (var value in await _productAttributeParser
                        .ParseProductAttributeValuesAsync(combination.AttributesXml))
                        result += value.PriceAdjustmentUsePercentage
                            ? product.Price * value.PriceAdjustment / 100
                            : value.PriceAdjustment;
            }
            return result;
        }

        /// <summary>
        /// Converts a catalogue price into the marketplace currency with the account markup.
        /// </summary>
        /// <param name="account">Amazon account settings.</param>
        /// <param name="marketplace">Marketplace definition.</param>
        /// <param name="price">Catalogue price.</param>
        /// <returns>Marketplace price and an error when the currency is missing.</returns>
        public virtual async Task<(decimal? Price, string Error)> ConvertPriceAsync(
            AmazonAccount account, AmazonMarketplaceInfo marketplace, decimal price)
        {
            //markup
            price *= 1 + account.PriceMarkupPercent / 100;

            //convert from the primary store currency
            var currency = await _currencyService.GetCurrencyByCodeAsync(marketplace.CurrencyCode);
            if (currency == null)
                return (null, $"Currency {marketplace.CurrencyCode} is not defined on the store.");

            price = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(price, currency);
            price = Math.Round(price, marketplace.PriceDecimals, MidpointRounding.AwayFromZero);

            return price <= 0 ? (null, "The product does not have a purchasable price.") : (price, null);
        }

        /// <summary>
        /// Gets an Amazon available quantity value.
        /// </summary>
        /// <param name="account">Amazon account settings.</param>
        /// <param name="product">The product.</param>
        /// <param name="combination">Selected combination.</param>
        /// <param name="isCombinationRow">A value indicating whether the row is a combination.</param>
        /// <returns>Available purchasable quantity.</returns>
        public virtual async Task<int> GetQuantityAsync(AmazonAccount account, Product product,
            ProductAttributeCombination combination, bool isCombinationRow)
        {
            //not purchasable
            if (!IsAvailable(account, product) || (isCombinationRow && combination == null))
                return 0;

            var quantity = product.ManageInventoryMethod switch
            {
                ManageInventoryMethod.ManageStock => await _productService.GetTotalStockQuantityAsync(product),
                ManageInventoryMethod.ManageStockByAttributes => combination?.StockQuantity ?? 0,
                _ => account.DefaultQuantity
            };

            //stock that is not meant for Amazon, with a maximum on the listed quantity
            quantity -= Math.Max(0, account.QuantityReserve);
            if (account.MaxQuantity > 0)
                quantity = Math.Min(quantity, account.MaxQuantity);

            return Math.Max(0, quantity);
        }

        /// <summary>
        /// Resolves the combination attributes to Amazon ParentChild variation attribute values.
        /// </summary>
        /// <param name="combination">The combination.</param>
        /// <returns>Amazon attribute values (keys are the local storage names) and variation theme tokens.</returns>
        public virtual async Task<(List<string> ThemeTokens, Dictionary<string, string> Attributes)>
            GetVariationAttributesAsync(ProductAttributeCombination combination)
        {
            var attributes = new Dictionary<string, string>();
            var themeTokens = new List<string>();

            if (string.IsNullOrWhiteSpace(combination?.AttributesXml))
                return (themeTokens, attributes);

            var values = await _productAttributeParser.ParseProductAttributeValuesAsync(combination.AttributesXml);
            foreach (var value in values)
            {
                var mapping = await _productAttributeService
                    .GetProductAttributeMappingByIdAsync(value.ProductAttributeMappingId);
                if (mapping == null)
                    continue;

                var attribute = await _productAttributeService.GetProductAttributeByIdAsync(mapping.ProductAttributeId);
                if (attribute == null)
                    continue;

                attributes.TryAdd(MapVariationAttributeName(attribute.Name), value.Name);
                var theme = MapThemeToken(attribute.Name);
                if (!themeTokens.Contains(theme))
                    themeTokens.Add(theme);
            }

            return (themeTokens, attributes);
        }

        /// <summary>
        /// Resolves the most suitable alphabetically sorted variation theme of the category schema.
        /// </summary>
        /// <param name="product">The product (combinations are checked).</param>
        /// <param name="schemaThemes">Themes of the category ParentChild schema.</param>
        /// <returns>The variation theme or <c>null</c>.</returns>
        public virtual async Task<string> GetVariationThemeAsync(Product product, IList<string> schemaThemes)
        {
            var combination = (await _productAttributeService
                .GetAllProductAttributeCombinationsAsync(product.Id)).FirstOrDefault();

            var (themeTokens, _) = await GetVariationAttributesAsync(combination);
            return ResolveVariationTheme(themeTokens, schemaThemes);
        }

        /// <summary>
        /// Gets a marketplace language using the account store language set.
        /// </summary>
        /// <param name="account">Amazon account settings.</param>
        /// <param name="marketplace">Marketplace definition.</param>
        /// <returns>Language or <c>null</c>.</returns>
        public virtual async Task<Language> GetMarketplaceLanguageAsync(AmazonAccount account, AmazonMarketplaceInfo marketplace)
        {
            if (string.IsNullOrWhiteSpace(marketplace?.LanguageTag))
                return null;

            var culture = marketplace.LanguageTag.Trim().Replace('_', '-');
            var language = culture.Split('-')[0];
            var languages = await _languageService.GetAllLanguagesAsync(showHidden: false, storeId: account?.StoreId ?? 0);

            return languages.FirstOrDefault(item => string.Equals(item.LanguageCulture, culture, StringComparison.InvariantCultureIgnoreCase))
                   ?? languages.FirstOrDefault(item =>
                       string.Equals(item.LanguageCulture?.Split('-')[0], language, StringComparison.InvariantCultureIgnoreCase) ||
                       string.Equals(item.UniqueSeoCode, language, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Resolves the catalogue dimension unit for Amazon.
        /// </summary>
        /// <returns>Store dimension unit and an Amazon attribute value when available.</returns>
        public virtual async Task<(string StoreUnit, string AmazonUnit)> GetDimensionUnitAsync()
        {
            var measure = await _measureService.GetMeasureDimensionByIdAsync(_measureSettings.BaseDimensionId);
            var unit = measure?.SystemKeyword?.Trim();
            return (unit, unit != null && AmazonDefaults.DimensionUnits.TryGetValue(unit, out var amazon) ? amazon : null);
        }

        /// <summary>
        /// Resolves the catalogue weight unit for Amazon.
        /// </summary>
        /// <returns>Store weight unit and an Amazon attribute value when available.</returns>
        public virtual async Task<(string StoreUnit, string AmazonUnit)> GetWeightUnitAsync()
        {
            var measure = await _measureService.GetMeasureWeightByIdAsync(_measureSettings.BaseWeightId);
            var unit = measure?.SystemKeyword?.Trim();
            return (unit, unit != null && AmazonDefaults.WeightUnits.TryGetValue(unit, out var amazon) ? amazon : null);
        }

        /// <summary>
        /// Gets the first image and the additional images for the product (or the combination).
        /// </summary>
        /// <param name="product">The product.</param>
        /// <param name="combination">Selected combination.</param>
        /// <param name="store">Store (the resolved image URLs are made absolute for relative URLs).</param>
        /// <returns>Main image and additional images.</returns>
        public virtual async Task<(string MainImage, IList<string> OtherImages)> GetImageUrlsAsync(
            Product product, ProductAttributeCombination combination, Store store)
        {
            var storeLocation = string.IsNullOrWhiteSpace(store?.Url) ? null : store.Url.TrimEnd('/') + '/';
            var pictureIds = new List<int>();

            if (combination != null)
                foreach (var item in await _productAttributeService.GetProductAttributeCombinationPicturesAsync(combination.Id))
                    pictureIds.Add(item.PictureId);

            foreach (var picture in await _pictureService
                .GetPicturesByProductIdAsync(product.Id, AmazonDefaults.MaxOtherImages + 1))
                pictureIds.Add(picture.Id);

            var urls = new List<string>();
            foreach (var pictureId in pictureIds.Distinct().Take(AmazonDefaults.MaxOtherImages + 1))
            {
                var url = await _pictureService.GetPictureUrlAsync(pictureId, 0, showDefaultPicture: false,
                    storeLocation: storeLocation, defaultPictureType: PictureType.Entity);
                if (!string.IsNullOrWhiteSpace(url))
                    urls.Add(url);
            }

            return (urls.FirstOrDefault(), urls.Skip(1).ToList());
        }

        /// <summary>
        /// Gets the Amazon bullet points from the short description.
        /// </summary>
        /// <param name="shortDescription">Short description.</param>
        /// <returns>Bullet points.</returns>
        public virtual IList<string> GetBulletPoints(string shortDescription)
        {
            return StripHtml(shortDescription, keepLines: true)
                .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(line => line.TrimStart('-', '*', '•', ' '))
                .Where(line => line.Length > 0)
                .Take(AmazonDefaults.MaxBulletPoints)
                .Select(line => line.Length > AmazonDefaults.MaxBulletPointLength
                    ? line[..AmazonDefaults.MaxBulletPointLength]
                    : line)
                .ToList();
        }

        /// <summary>
        /// Records the sources of the variation values.
        /// </summary>
        /// <param name="data">Listing data.</param>
        protected static void AddVariationSources(AmazonListingData data)
        {
            var isParent = data.ParentageLevel == "(unreadable text 1)";
            data.Sources["(unreadable text 2)"] = isParent ? "(unreadable text 3)" : "(unreadable text 4)";
            data.Sources["(unreadable text 5)"] = isParent
                ? "(unreadable text 6)"
                : "(unreadable text 7)" + data.ParentSku + "(unreadable text 8)";

            if (!string.IsNullOrWhiteSpace(data.VariationTheme))
                data.Sources["(unreadable text 9)"] = "(unreadable text 10)";

            foreach (var name in data.VariationAttributes.Keys)
                data.Sources[name] = "(unreadable text 11)";
        }

        /// <summary>
        /// Prepares the offer-only listing data for an existing catalogue item.
        /// </summary>
        /// <param name="context">Listing context.</param>
        /// <param name="asin">Catalogue item identifier.</param>
        /// <returns>Listing data.</returns>
        public virtual async Task<AmazonListingData> PrepareOfferDataAsync(AmazonListingContext context, string asin)
        {
            var account = context.Account;
            var data = new AmazonListingData
            {
                Sku = context.Listing.Sku,
                ProductType = AmazonDefaults.DefaultProductType,
                Requirements = AmazonDefaults.OfferOnlyRequirements,
                MarketplaceId = context.Marketplace.Id,
                CurrencyCode = context.Marketplace.CurrencyCode,
                LanguageTag = context.Marketplace.LanguageTag,
                ConditionType = string.IsNullOrWhiteSpace(account.ConditionType)
                    ? AmazonDefaults.DefaultConditionType
                    : account.ConditionType,
                HandlingDays = account.HandlingDays > 0 ? account.HandlingDays : AmazonDefaults.DefaultHandlingDays,
                MerchantSuggestedAsin = asin
            };

            data.Sources["(unreadable text 12)"] = "(unreadable text 13)" + data.ConditionType + "(unreadable text 14)";
            data.Sources["(unreadable text 15)"] = "(unreadable text 16)" + asin + "(unreadable text 17)";

            await PrepareOfferAsync(data, context);
            return data;
        }

        /// <summary>
        /// Sets the offer price and quantity of the listing data as the account uploads them; a missing price is a warning.
        /// </summary>
        /// <param name="data">Listing data.</param>
        /// <param name="context">Listing context.</param>
        protected virtual async Task PrepareOfferAsync(AmazonListingData data, AmazonListingContext context)
        {
            if (context.Account.UploadPrices)
            {
                var (price, priceError) = await GetPriceAsync(context.Account, context.Marketplace, context.Product, context.Combination);
                data.Price = price;
                if (!string.IsNullOrEmpty(priceError))
                    data.Warnings.Add(priceError);
            }

            if (context.Account.UploadQuantities)
                data.Quantity = await GetQuantityAsync(context.Account, context.Product, context.Combination, context.Listing.CombinationId > 0);
        }

        #endregion
    }
}
