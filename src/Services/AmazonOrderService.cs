/*
 * Stores and queries Amazon order records and their line items through nopCommerce repositories,
 * and links each record to a nopCommerce order through OrderId. Lookups by Amazon order id trim
 * the input and skip blank values. The batch lookup queries in chunks and returns a dictionary
 * that ignores case. Two work-queue queries, each capped by a caller-supplied count, pick records
 * for shipment tracking sync and for personal-data cleanup. Deleting a record removes its items
 * first and then the record itself.
 */
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core;
using Nop.Data;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

public class AmazonOrderService
{
    protected readonly IRepository<AmazonOrder> _amazonOrderRepository;
    protected readonly IRepository<AmazonOrderItem> _amazonOrderItemRepository;
    /// <summary>
    /// Used only by the join in GetOrdersForPiiCleanupAsync.
    /// </summary>
    protected readonly IRepository<Order> _orderRepository;

    public AmazonOrderService(
        IRepository<AmazonOrder> amazonOrderRepository,
        IRepository<AmazonOrderItem> amazonOrderItemRepository,
        IRepository<Order> orderRepository)
    {
        _amazonOrderRepository = amazonOrderRepository;
        _amazonOrderItemRepository = amazonOrderItemRepository;
        _orderRepository = orderRepository;
    }

    /// <summary>
    /// Zero or negative ids return null without querying the database.
    /// </summary>
    public virtual async Task<AmazonOrder?> GetByIdAsync(int id)
        => id > 0 ? await _amazonOrderRepository.GetByIdAsync(id) : null;

    public virtual async Task<IList<AmazonOrder>> GetByIdsAsync(IList<int> ids)
    {
        if (ids is null || ids.Count == 0)
            return [];

        // Duplicates are dropped before the id list goes into the query. Results come back in
        // database order, not input order.
        var distinctIds = ids.Distinct().ToArray();
        return await _amazonOrderRepository.Table.Where(o => distinctIds.Contains(o.Id)).ToListAsync();
    }

    /// <summary>Gets an Amazon order by its Amazon order id.</summary>
    public virtual async Task<AmazonOrder?> GetByAmazonOrderIdAsync(string amazonOrderId)
    {
        if (string.IsNullOrWhiteSpace(amazonOrderId))
            return null;

        // Surrounding whitespace is removed so padded input still matches. The equality test
        // itself runs in the database.
        amazonOrderId = amazonOrderId.Trim();

        return await _amazonOrderRepository.Table.FirstOrDefaultAsync(o => o.AmazonOrderId == amazonOrderId);
    }

    /// <summary>Gets Amazon orders by Amazon order ids (case-insensitive).</summary>
    public virtual async Task<IDictionary<string, AmazonOrder>> GetByAmazonOrderIdsAsync(IList<string> amazonOrderIds)
    {
        // Keys ignore case, so a caller asking for "abc" finds a record stored as "ABC". The
        // Distinct below is case-sensitive, though, so ids that differ only in case are all sent
        // to the query.
        var map = new Dictionary<string, AmazonOrder>(StringComparer.InvariantCultureIgnoreCase);
        var ids = (amazonOrderIds ?? [])
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .Select(id => id.Trim())
            .Distinct()
            .ToArray();

        // Chunking keeps each IN list bounded. For example, 1,200 ids run three queries of 500,
        // 500 and 200.
        foreach (var chunk in ids.Chunk(500))
        {
            var orders = await _amazonOrderRepository.Table
                .Where(o => chunk.Contains(o.AmazonOrderId))
                .ToListAsync();

            foreach (var o in orders)
                map.TryAdd(o.AmazonOrderId, o);
        }

        return map;
    }

    /// <summary>Gets the link for a Nop order (if any).</summary>
    public virtual async Task<AmazonOrder?> GetByOrderIdAsync(int orderId)
    {
        if (orderId <= 0)
            return null;

        return await _amazonOrderRepository.Table.FirstOrDefaultAsync(o => o.OrderId == orderId);
    }

    public virtual async Task InsertAsync(AmazonOrder record)
        => await _amazonOrderRepository.InsertAsync(record);

    public virtual async Task UpdateAsync(AmazonOrder record)
    {
        // The timestamp is set here, so callers need not set it before saving.
        record.UpdatedOnUtc = DateTime.UtcNow;
        await _amazonOrderRepository.UpdateAsync(record);
    }

    public virtual async Task DeleteAsync(AmazonOrder record)
    {
        var recordId = record.Id;
        // Items point at the record's Id, not the Amazon order id string, and are deleted before
        // their parent.
        await _amazonOrderItemRepository.DeleteAsync(i => i.AmazonOrderId == recordId);
        await _amazonOrderRepository.DeleteAsync(record);
    }

    public virtual async Task<IPagedList<AmazonOrder>> SearchAsync(
        int? accountId = null,
        int? importStatusId = null,
        int? trackingStatusId = null,
        string? amazonOrderId = null,
        int? orderId = null,
        DateTime? purchasedFromUtc = null,
        DateTime? purchasedToUtc = null,
        int pageIndex = 0,
        int pageSize = int.MaxValue)
    {
        var query = _amazonOrderRepository.Table;

        if (accountId is not null)
            query = query.Where(o => o.AccountId == accountId.Value);

        if (importStatusId is not null)
            query = query.Where(o => o.ImportStatusId == importStatusId.Value);

        if (trackingStatusId is not null)
            query = query.Where(o => o.TrackingStatusId == trackingStatusId.Value);

        if (!string.IsNullOrWhiteSpace(amazonOrderId))
        {
            var text = amazonOrderId.Trim();
            // This is a substring match, unlike the exact lookups above.
            query = query.Where(o => o.AmazonOrderId.Contains(text));
        }

        if (orderId is not null)
            query = query.Where(o => o.OrderId == orderId.Value);

        if (purchasedFromUtc is not null)
            query = query.Where(o => o.PurchaseDateUtc >= purchasedFromUtc.Value);

        if (purchasedToUtc is not null)
            query = query.Where(o => o.PurchaseDateUtc <= purchasedToUtc.Value);

        // Newest purchases come first. The Id tie-break keeps the order across pages stable when
        // purchase dates are equal.
        query = query.OrderByDescending(o => o.PurchaseDateUtc).ThenByDescending(o => o.Id);

        // With the default page size of int.MaxValue, every match comes back on a single page.
        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    /// <summary>Linked Amazon orders due for shipment sync.</summary>
    public virtual async Task<IList<AmazonOrder>> GetOrdersForTrackingAsync(int accountId, DateTime utcNow, int maxCount)
    {
        // Only records linked to an order (OrderId > 0) qualify. Pending records always qualify.
        // Failed records qualify only when no retry time is set or that time has passed. For
        // example, a Failed record whose next attempt is 10:05 is skipped when utcNow is 10:00.
        var query = _amazonOrderRepository.Table
            .Where(o => o.AccountId == accountId
                        && o.OrderId > 0
                        && (o.TrackingStatusId == (int)AmazonTrackingStatus.Pending
                            || (o.TrackingStatusId == (int)AmazonTrackingStatus.Failed
                                && (o.NextTrackingAttemptOnUtc == null
                                    || o.NextTrackingAttemptOnUtc <= utcNow))));

        // The oldest records by Id are taken first, at most maxCount of them.
        return await query.OrderBy(o => o.Id).Take(maxCount).ToListAsync();
    }

    /// <summary>Orders eligible for Amazon PII cleanup (linked nop order completed, cancelled, shipped or delivered).</summary>
    public virtual async Task<IList<AmazonOrder>> GetOrdersForPiiCleanupAsync(DateTime updatedBeforeUtc, int maxCount)
    {
        // The inner join drops records whose OrderId matches no order. A record that was never
        // updated is aged by its creation time. PiiDeletedOnUtc == null keeps already cleaned
        // records out.
        var query = from record in _amazonOrderRepository.Table
            join order in _orderRepository.Table on record.OrderId equals order.Id
            where record.OrderId > 0
                  && record.PiiDeletedOnUtc == null
                  && (record.LastUpdateDateUtc ?? record.CreatedOnUtc) < updatedBeforeUtc
                  && (order.OrderStatusId == (int)OrderStatus.Complete
                      || order.OrderStatusId == (int)OrderStatus.Cancelled
                      || order.ShippingStatusId == (int)ShippingStatus.Shipped
                      || order.ShippingStatusId == (int)ShippingStatus.Delivered)
            orderby record.Id
            select record;

        return await query.Take(maxCount).ToListAsync();
    }

    /// <summary>
    /// The argument is the record's Id, the same key DeleteAsync uses, and items come back in
    /// insertion order by Id.
    /// </summary>
    public virtual async Task<IList<AmazonOrderItem>> GetItemsAsync(int amazonOrderRecordId) =>
        await _amazonOrderItemRepository.Table
            .Where(i => i.AmazonOrderId == amazonOrderRecordId)
            .OrderBy(i => i.Id)
            .ToListAsync();

    public virtual async Task InsertItemAsync(AmazonOrderItem item) =>
        await _amazonOrderItemRepository.InsertAsync(item);

    public virtual async Task UpdateItemAsync(AmazonOrderItem item) =>
        await _amazonOrderItemRepository.UpdateAsync(item);
}
