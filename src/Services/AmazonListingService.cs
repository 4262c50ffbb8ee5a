using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Marketplace.Amazon.Services
{
    public class AmazonListingService
    {
        protected readonly ICategoryService _categoryService;
        protected readonly IRepository<AmazonCategoryMap> _categoryMapRepository;
        protected readonly IRepository<AmazonListing> _listingRepository;
        protected readonly IRepository<AmazonOrderItem> _amazonOrderItemRepository;
        protected readonly IRepository<OrderItem> _orderItemRepository;
        protected readonly IRepository<Product> _productRepository;
        protected readonly IRepository<ProductCategory> _productCategoryRepository;
        protected readonly IStoreMappingService _storeMappingService;

        private readonly Dictionary<int, Dictionary<int, AmazonCategoryMap>> _mapCache = new();

        public AmazonListingService(
            ICategoryService categoryService,
            IRepository<AmazonCategoryMap> categoryMapRepository,
            IRepository<AmazonListing> listingRepository,
            IRepository<AmazonOrderItem> amazonOrderItemRepository,
            IRepository<OrderItem> orderItemRepository,
            IRepository<Product> productRepository,
            IRepository<ProductCategory> productCategoryRepository,
            IStoreMappingService storeMappingService)
        {
            _categoryService = categoryService;
            _categoryMapRepository = categoryMapRepository;
            _listingRepository = listingRepository;
            _amazonOrderItemRepository = amazonOrderItemRepository;
            _orderItemRepository = orderItemRepository;
            _productRepository = productRepository;
            _productCategoryRepository = productCategoryRepository;
            _storeMappingService = storeMappingService;
        }

        #region Utilities

        /// <summary>
        /// Listing states that count as submitted to Amazon.
        /// </summary>
        protected static int[] GetListedStatusIds()
        {
            return new[]
            {
                (int)AmazonListingStatus.Submitted,
                (int)AmazonListingStatus.Active,
                (int)AmazonListingStatus.Inactive
            };
        }

        /// <summary>
        /// Resolves the Amazon category mapping for a category by walking up the category
        /// tree (the category itself, then its parent categories) until a mapping that has
        /// an SP-API product type configured is found.
        /// </summary>
        protected static AmazonCategoryMap FindCategoryMap(
            int categoryId,
            IDictionary<int, AmazonCategoryMap> maps,
            IDictionary<int, Category> categories)
        {
            var visited = new HashSet<int>();
            var currentId = categoryId;
            while (currentId > 0 && visited.Add(currentId))
            {
                if (maps.TryGetValue(currentId, out var map) && !string.IsNullOrWhiteSpace(map.ProductType))
                    return map;

                currentId = categories.TryGetValue(currentId, out var category)
                    ? category.ParentCategoryId
                    : 0;
            }

            return null;
        }

        /// <summary>
        /// Gets all categories keyed by category identifier.
        /// </summary>
        protected async Task<IDictionary<int, Category>> GetAllCategoriesAsync()
        {
            var categories = await _categoryService.GetAllCategoriesAsync(0, true);
            return categories.ToDictionary(category => category.Id);
        }
        #endregion

        #region Listings

        /// <summary>
        /// Gets a listing by identifier.
        /// </summary>
        /// <param name="listingId">Listing identifier.</param>
        /// <returns>Listing.</returns>
        public virtual async Task<AmazonListing> GetListingByIdAsync(int listingId)
        {
            return listingId > 0
                ? await _listingRepository.GetByIdAsync(listingId)
                : null;
        }

        /// <summary>
        /// Gets the listings for the given identifiers. Ids that do not exist are silently
        /// dropped.
        /// </summary>
        /// <param name="listingIds">Listing identifiers.</param>
        /// <returns>Listings.</returns>
        public virtual async Task<IList<AmazonListing>> GetListingsByIdsAsync(IList<int> listingIds)
        {
            if (listingIds == null || !listingIds.Any())
                return new List<AmazonListing>();

            var ids = listingIds.Distinct().ToArray();

            return await _listingRepository.Table
                .Where(listing => ids.Contains(listing.Id))
                .ToListAsync();
        }

        /// <summary>
        /// Gets a listing by its SP-API seller SKU.
        /// </summary>
        /// <param name="accountId">Account identifier.</param>
        /// <param name="sku">Seller SKU.</param>
        /// <returns>Listing.</returns>
        public virtual async Task<AmazonListing> GetListingBySkuAsync(int accountId, string sku)
        {
            if (string.IsNullOrWhiteSpace(sku))
                return null;

            sku = sku.Trim();

            return await _listingRepository.Table
                .FirstOrDefaultAsync(listing => listing.AccountId == accountId && listing.Sku == sku);
        }

        /// <summary>
        /// Gets the preferred listing for an Amazon ASIN.
        /// </summary>
        /// <remarks>
        /// Variation-parent listings are excluded. When more than one listing carries the
        /// same ASIN, the oldest record is used.
        /// </remarks>
        /// <param name="accountId">Account identifier.</param>
        /// <param name="asin">Amazon catalog item identifier.</param>
        /// <returns>Preferred listing or <c>null</c> when the ASIN is unknown.</returns>
        public virtual async Task<AmazonListing> GetListingByAsinAsync(int accountId, string asin)
        {
            if (string.IsNullOrWhiteSpace(asin))
                return null;

            asin = asin.Trim();

            return await _listingRepository.Table
                .Where(listing => listing.AccountId == accountId
                    && listing.Asin == asin
                    && !listing.IsParent)
                .OrderBy(listing => listing.Id)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Gets the listing for a product, optionally for a specific attribute combination.
        /// </summary>
        /// <param name="accountId">Account identifier.</param>
        /// <param name="productId">Product identifier.</param>
        /// <param name="combinationId">Attribute combination identifier (0 for the product itself).</param>
        /// <returns>Listing.</returns>
        public virtual async Task<AmazonListing> GetListingAsync(int accountId, int productId, int combinationId)
        {
            return await _listingRepository.Table
                .FirstOrDefaultAsync(listing => listing.AccountId == accountId
                    && listing.ProductId == productId
                    && listing.CombinationId == combinationId);
        }

        /// <summary>
        /// Gets all listings for a product.
        /// </summary>
        /// <param name="productId">Product identifier.</param>
        /// <param name="accountId">Account identifier; pass 0 for all accounts.</param>
        /// <returns>Listings.</returns>
        public virtual async Task<IList<AmazonListing>> GetListingsByProductAsync(int productId, int accountId = 0)
        {
            var query = _listingRepository.Table.Where(listing => listing.ProductId == productId);

            if (accountId > 0)
                query = query.Where(listing => listing.AccountId == accountId);

            return await query
                .OrderBy(listing => listing.AccountId)
                .ThenByDescending(listing => listing.IsParent)
                .ThenBy(listing => listing.CombinationId)
                .ToListAsync();
        }

        /// <summary>
        /// Inserts a listing.
        /// </summary>
        /// <param name="listing">Listing.</param>
        public virtual async Task InsertListingAsync(AmazonListing listing)
        {
            await _listingRepository.InsertAsync(listing, false);
        }

        /// <summary>
        /// Updates a listing.
        /// </summary>
        /// <param name="listing">Listing.</param>
        public virtual async Task UpdateListingAsync(AmazonListing listing)
        {
            listing.UpdatedOnUtc = DateTime.UtcNow;

            await _listingRepository.UpdateAsync(listing, false);
        }

        /// <summary>
        /// Searches listings of an account.
        /// </summary>
        /// <param name="accountId">Account identifier.</param>
        /// <param name="statusId">Status identifier; null to omit filter.</param>
        /// <param name="searchText">Searched text (product name, SKU or ASIN).</param>
        /// <param name="categoryId">Category identifier; null to omit filter.</param>
        /// <param name="pageIndex">Page index.</param>
        /// <param name="pageSize">Page size.</param>
        /// <returns>Listings.</returns>
        public virtual async Task<IPagedList<AmazonListing>> SearchListingsAsync(
            int accountId,
            int? statusId = null,
            string searchText = null,
            int? categoryId = null,
            int pageIndex = 0,
            int pageSize = int.MaxValue)
        {
            var query = _listingRepository.Table.Where(listing => listing.AccountId == accountId);

            if (statusId.HasValue)
                query = query.Where(listing => listing.StatusId == statusId.Value);

            if (categoryId.HasValue)
            {
                var productCategories = _productCategoryRepository.Table
                    .Where(productCategory => productCategory.CategoryId == categoryId.Value);

                query = query.Where(listing =>
                    productCategories.Any(productCategory => productCategory.ProductId == listing.ProductId));
            }

            if (!string.IsNullOrWhiteSpace(searchText))
            {
                searchText = searchText.Trim();

                var products = _productRepository.Table
                    .Where(product => product.Name.Contains(searchText));

                query = query.Where(listing =>
                    listing.Sku.Contains(searchText)
                    || listing.Asin.Contains(searchText)
                    || products.Any(product => product.Id == listing.ProductId));
            }

            query = query
                .OrderBy(listing => listing.ProductId)
                .ThenByDescending(listing => listing.IsParent)
                .ThenBy(listing => listing.CombinationId);

            return await query.ToPagedListAsync(pageIndex, pageSize, false);
        }

        /// <summary>
        /// Gets listings pending submission to Amazon and failed listings whose next attempt
        /// is due.
        /// </summary>
        /// <param name="accountId">Account identifier.</param>
        /// <param name="utcNow">Current UTC date and time.</param>
        /// <param name="maxCount">Maximum number of listings.</param>
        /// <returns>Listings.</returns>
        public virtual async Task<IList<AmazonListing>> GetListingsToUploadAsync(int accountId, DateTime utcNow, int maxCount)
        {
            return await _listingRepository.Table
                .Where(listing => listing.AccountId == accountId
                    && (listing.StatusId == (int)AmazonListingStatus.Pending
                        || (listing.StatusId == (int)AmazonListingStatus.Error
                            && (listing.NextAttemptOnUtc == null || listing.NextAttemptOnUtc <= utcNow))))
                .OrderByDescending(listing => listing.IsParent)
                .ThenBy(listing => listing.Id)
                .Take(maxCount)
                .ToListAsync();
        }

        /// <summary>
        /// Gets submitted listings whose product was never submitted or has changed since
        /// the last submission.
        /// </summary>
        /// <param name="accountId">Account identifier.</param>
        /// <param name="maxCount">Maximum number of listings.</param>
        /// <returns>Listings.</returns>
        public virtual async Task<IList<AmazonListing>> GetChangedListingsAsync(int accountId, int maxCount)
        {
            var listedStatusIds = GetListedStatusIds();

            return await _listingRepository.Table
                .Join(
                    _productRepository.Table,
                    listing => listing.ProductId,
                    product => product.Id,
                    (listing, product) => new { listing, product })
                .Where(item => item.listing.AccountId == accountId
                    && listedStatusIds.Contains(item.listing.StatusId)
                    && (item.listing.SubmittedOnUtc == null
                        || item.product.UpdatedOnUtc > item.listing.SubmittedOnUtc))
                .OrderByDescending(item => item.listing.IsParent)
                .ThenBy(item => item.listing.Id)
                .Take(maxCount)
                .Select(item => item.listing)
                .ToListAsync();
        }

        /// <summary>
        /// Gets submitted listings, and active or inactive listings whose last Amazon status check
        /// is older than <paramref name="checkedBeforeUtc"/> or missing.
        /// </summary>
        /// <param name="accountId">Account identifier.</param>
        /// <param name="checkedBeforeUtc">Active or inactive listings checked before this instant are returned.</param>
        /// <param name="maxCount">Maximum number of listings.</param>
        /// <returns>Listings.</returns>
        public virtual async Task<IList<AmazonListing>> GetListingsToRefreshAsync(int accountId, DateTime checkedBeforeUtc, int maxCount)
        {
            return await _listingRepository.Table
                .Where(listing => listing.AccountId == accountId
                    && (listing.StatusId == (int)AmazonListingStatus.Submitted
                        || ((listing.StatusId == (int)AmazonListingStatus.Active || listing.StatusId == (int)AmazonListingStatus.Inactive)
                            && (listing.LastStatusCheckUtc == null || listing.LastStatusCheckUtc < checkedBeforeUtc))))
                .OrderBy(listing => listing.LastStatusCheckUtc)
                .ThenBy(listing => listing.Id)
                .Take(maxCount)
                .ToListAsync();
        }

        /// <summary>
        /// Gets non-parent listings for offer synchronization: submitted listings, and failed
        /// listings that have been sent before. Paged by listing id.
        /// </summary>
        /// <param name="accountId">Account identifier.</param>
        /// <param name="afterId">Exclusive lower listing id bound.</param>
        /// <param name="count">Maximum number of listings to return.</param>
        /// <returns>Offer sync candidates ordered by id.</returns>
        public virtual async Task<IList<AmazonListing>> GetOfferListingsAsync(int accountId, int afterId, int count)
        {
            var listedStatusIds = GetListedStatusIds();

            return await _listingRepository.Table
                .Where(listing => listing.AccountId == accountId
                    && listing.Id > afterId
                    && !listing.IsParent
                    && (listedStatusIds.Contains(listing.StatusId)
                        || ((listing.StatusId == (int)AmazonListingStatus.Error
                                || listing.StatusId == (int)AmazonListingStatus.Rejected)
                            && listing.DataHash != null)))
                .OrderBy(listing => listing.Id)
                .Take(count)
                .ToListAsync();
        }

        /// <summary>
        /// Gets listing counts grouped by account and status.
        /// </summary>
        /// <returns>Counts per account and status.</returns>
        public virtual async Task<IList<(int AccountId, AmazonListingStatus Status, int Count)>> GetStatusCountsAsync()
        {
            var counts = await _listingRepository.Table
                .GroupBy(listing => new { listing.AccountId, listing.StatusId })
                .Select(group => new { group.Key.AccountId, group.Key.StatusId, Count = group.Count() })
                .ToListAsync();

            return counts
                .Select(item => (item.AccountId, (AmazonListingStatus)item.StatusId, item.Count))
                .ToList();
        }

        /// <summary>
        /// Gets visible simple products of the account's store that carry the account's product key
        /// and have no listing yet.
        /// </summary>
        /// <param name="account">Account.</param>
        /// <param name="maxCount">Maximum number of products.</param>
        /// <returns>Product identifiers.</returns>
        public virtual async Task<IList<int>> GetProductIdsToListAsync(AmazonAccount account, int maxCount)
        {
            IQueryable<Product> products = _productRepository.Table
                .Where(product => !product.Deleted
                    && product.VisibleIndividually
                    && product.ProductTypeId == (int)ProductType.SimpleProduct);

            if (account.ListUnpublishedProducts)
            {
                IQueryable<int> soldProductIds = _amazonOrderItemRepository.Table
                    .Join(
                        _orderItemRepository.Table,
                        amazonOrderItem => amazonOrderItem.OrderItemId,
                        orderItem => orderItem.Id,
                        (amazonOrderItem, orderItem) => orderItem.ProductId);

                string virtualProductSku = AmazonDefaults.VirtualProductSku;
                products = products.Where(product =>
                    (product.Published || !soldProductIds.Contains(product.Id))
                    && (product.Sku == null || product.Sku != virtualProductSku));
            }
            else
            {
                products = products.Where(product => product.Published);
            }

            products = account.ProductKey switch
            {
                ProductKey.Sku => products.Where(product => product.Sku != null && product.Sku != string.Empty),
                ProductKey.Gtin => products.Where(product => product.Gtin != null && product.Gtin != string.Empty),
                ProductKey.ManufacturerPartNumber => products.Where(product =>
                    product.ManufacturerPartNumber != null && product.ManufacturerPartNumber != string.Empty),
                _ => products,
            };

            products = await _storeMappingService.ApplyStoreMapping(products, account.StoreId);

            products = products.Where(product => !_listingRepository.Table
                .Any(listing => listing.AccountId == account.Id && listing.ProductId == product.Id));

            return await products
                .OrderBy(product => product.Id)
                .Select(product => product.Id)
                .Take(maxCount)
                .ToListAsync();
        }

        /// <summary>
        /// Resets all failed listings to Pending so the next run retries them.
        /// </summary>
        /// <param name="accountId">Account identifier.</param>
        /// <returns>Number of reset listings.</returns>
        public virtual async Task<int> RetryFailedListingsAsync(int accountId)
        {
            var listings = await _listingRepository.Table
                .Where(listing => listing.AccountId == accountId
                    && (listing.StatusId == (int)AmazonListingStatus.Error
                        || listing.StatusId == (int)AmazonListingStatus.Rejected))
                .ToListAsync();

            foreach (var listing in listings)
            {
                listing.Status = AmazonListingStatus.Pending;
                listing.Attempts = 0;
                listing.NextAttemptOnUtc = null;
                listing.UpdatedOnUtc = DateTime.UtcNow;
            }

            if (listings.Any())
                await _listingRepository.UpdateAsync(listings, false);

            return listings.Count;
        }
        #endregion

        #region Category mapping

        /// <summary>
        /// Gets the category maps of an account keyed by category identifier. Cached per account.
        /// </summary>
        /// <param name="accountId">Account identifier.</param>
        /// <returns>Category maps.</returns>
        public virtual async Task<IDictionary<int, AmazonCategoryMap>> GetCategoryMapsAsync(int accountId)
        {
            if (_mapCache.TryGetValue(accountId, out var cached))
                return cached;

            var maps = await _categoryMapRepository.Table
                .Where(map => map.AccountId == accountId)
                .ToListAsync();

            var result = maps.GroupBy(map => map.CategoryId).ToDictionary(group => group.Key, group => group.First());
            _mapCache[accountId] = result;

            return result;
        }

        /// <summary>
        /// Saves the SP-API browse node product type mapped to a category.
        /// A blank <paramref name="productType"/> removes the mapping.
        /// </summary>
        /// <param name="accountId">Account identifier.</param>
        /// <param name="categoryId">Category identifier.</param>
        /// <param name="productType">SP-API product type code.</param>
        /// <param name="browseNodeId">Amazon browse node identifier; optional.</param>
        public virtual async Task SaveCategoryMapAsync(int accountId, int categoryId, string productType, string browseNodeId)
        {
            _mapCache.Remove(accountId);

            var map = await _categoryMapRepository.Table
                .FirstOrDefaultAsync(item => item.AccountId == accountId && item.CategoryId == categoryId);

            productType = productType?.Trim().ToUpperInvariant();
            browseNodeId = browseNodeId?.Trim();

            if (string.IsNullOrEmpty(productType))
            {
                if (map != null)
                    await _categoryMapRepository.DeleteAsync(map, false);

                return;
            }

            if (map == null)
            {
                await _categoryMapRepository.InsertAsync(new AmazonCategoryMap
                {
                    AccountId = accountId,
                    CategoryId = categoryId,
                    ProductType = CommonHelper.EnsureMaximumLength(productType, 100),
                    BrowseNodeId = CommonHelper.EnsureMaximumLength(browseNodeId, 50)
                }, false);
            }
            else
            {
                map.ProductType = CommonHelper.EnsureMaximumLength(productType, 100);
                map.BrowseNodeId = CommonHelper.EnsureMaximumLength(browseNodeId, 50);

                await _categoryMapRepository.UpdateAsync(map, false);
            }
        }

        /// <summary>
        /// Resolves the SP-API product type and browse node for a category based on its category
        /// mapping inherited from parent categories, falling back to the account default.
        /// </summary>
        /// <param name="account">Account.</param>
        /// <param name="categoryId">Category identifier.</param>
        /// <returns>Tuple of product type, browse node identifier and mapped category identifier (0 when no mapping is used).</returns>
        public virtual async Task<(string ProductType, string BrowseNodeId, int MappedCategoryId)> GetInheritedProductTypeAsync(
            AmazonAccount account,
            int categoryId)
        {
            var categories = await GetAllCategoriesAsync();
            var maps = await GetCategoryMapsAsync(account.Id);
            var parentId = categories.TryGetValue(categoryId, out var category) ? category.ParentCategoryId : 0;
            if (FindCategoryMap(parentId, maps, categories) is { } inheritedMap)
                return (inheritedMap.ProductType, inheritedMap.BrowseNodeId, inheritedMap.CategoryId);

            var fallback = string.IsNullOrWhiteSpace(account.DefaultProductType)
                ? AmazonDefaults.DefaultProductType
                : account.DefaultProductType;

            return (fallback, null, 0);
        }

        /// <summary>
        /// Resolves the SP-API product type for a product based on its category mapping
        /// or the account default.
        /// </summary>
        /// <param name="account">Account.</param>
        /// <param name="productId">Product identifier.</param>
        /// <param name="listing">Listing; the per-listing product type override is applied when set.</param>
        /// <returns>Tuple of product type and browse node identifier.</returns>
        public virtual async Task<(string ProductType, string BrowseNodeId)> GetEffectiveProductTypeAsync(
            AmazonAccount account,
            int productId,
            AmazonListing listing = null)
        {
            var categories = await GetAllCategoriesAsync();
            var maps = await GetCategoryMapsAsync(account.Id);

            AmazonCategoryMap map = null;
            if (maps.Any())
            {
                var productCategories = await _categoryService.GetProductCategoriesByProductIdAsync(productId, true);
                foreach (var productCategory in productCategories.OrderBy(productCategory => productCategory.DisplayOrder).ThenBy(productCategory => productCategory.Id))
                {
                    map = FindCategoryMap(productCategory.CategoryId, maps, categories);
                    if (map != null)
                        break;
                }
            }

            if (listing is { ProductTypeOverride: true } && !string.IsNullOrWhiteSpace(listing.ProductType))
                return (listing.ProductType, map?.BrowseNodeId);

            if (map != null)
                return (map.ProductType, map.BrowseNodeId);

            var fallback = string.IsNullOrWhiteSpace(account.DefaultProductType)
                ? AmazonDefaults.DefaultProductType
                : account.DefaultProductType.Trim();

            return (fallback, null);
        }

        /// <summary>
        /// Gets the distinct per-listing product type overrides used in an account.
        /// </summary>
        /// <param name="accountId">Account identifier.</param>
        /// <returns>Product type codes.</returns>
        public virtual async Task<IList<string>> GetOverrideProductTypesAsync(int accountId)
        {
            return await _listingRepository.Table
                .Where(listing => listing.AccountId == accountId
                    && listing.ProductTypeOverride
                    && listing.ProductType != null
                    && listing.ProductType != string.Empty)
                .Select(listing => listing.ProductType)
                .Distinct()
                .ToListAsync();
        }
        #endregion
    }
}
