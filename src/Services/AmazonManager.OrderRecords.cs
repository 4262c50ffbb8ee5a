/*
 * Supports importing Amazon orders. A paging loop collects every line item of one order and stops
 * at the first failed call. A helper builds hidden simple products from imported SKU data. A save
 * step stores one compact record per imported order and either inserts or updates it, depending on
 * whether an existing record is passed in.
 */
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

public partial class AmazonManager
{
    #region Utilities

    /// <summary>
    /// Creates an unpublished product from imported Amazon SKU data.
    /// </summary>
    protected static Product CreateUnpublishedProduct(string sku, string name, decimal price)
    {
        // One timestamp is shared so the created and updated times match exactly.
        var now = DateTime.UtcNow;

        // The product is unpublished, does not track stock, and has its SKU and name capped at 400
        // characters.
        return new Product
        {
            ProductType = ProductType.SimpleProduct,
            VisibleIndividually = true,
            Sku = CommonHelper.EnsureMaximumLength(sku, 400),
            Name = CommonHelper.EnsureMaximumLength(name, 400),
            Published = false,
            Price = price,
            OrderMinimumQuantity = 1,
            OrderMaximumQuantity = 10000,
            LowStockActivity = LowStockActivity.Nothing,
            ManageInventoryMethod = ManageInventoryMethod.DontManageStock,
            IsShipEnabled = true,
            CreatedOnUtc = now,
            UpdatedOnUtc = now
        };
    }

    /// <summary>
    /// Gets the order item pages for an Amazon order, up to 20 pages.
    /// </summary>
    protected virtual async Task<(IList<SpOrderItem> Items, AmazonResponse<GetOrderItemsResponse> FailedResponse)> GetAllOrderItemsAsync(AmazonAccount account, string amazonOrderId)
    {
        var items = new List<SpOrderItem>();
        string nextToken = null;
        var page = 0;

        // At most 20 requests are made. If a next token is still present after the 20th page,
        // later pages are not fetched and no error is returned.
        while (page < 20)
        {
            var response = await _amazonHttpClient.GetOrderItemsAsync(account, amazonOrderId, nextToken);
            // On failure, the items from earlier pages come back together with the failed
            // response, so a non-null error marks a partial result.
            if (!response.IsSuccess)
                return (items, response);

            // A missing payload or item list adds nothing instead of throwing.
            items.AddRange(response.Data?.Payload?.OrderItems ?? new List<SpOrderItem>());
            nextToken = response.Data?.Payload?.NextToken;
            if (string.IsNullOrEmpty(nextToken))
                break;

            page++;
        }

        return (items, null);
    }

    /// <summary>
    /// Saves compact Amazon order metadata without duplicating full order contents.
    /// </summary>
    protected virtual async Task<AmazonOrder> SaveOrderRecordAsync(
        AmazonAccount account,
        AmazonOrder record,
        SpOrder amazonOrder,
        AmazonOrderImportStatus importStatus,
        int orderId,
        AmazonTrackingStatus trackingStatus,
        string error)
    {
        var now = DateTime.UtcNow;
        // This must be read before the ??= assignment below, because that assignment makes the
        // record non-null.
        var isNew = record == null;
        record ??= new AmazonOrder
        {
            AccountId = account.Id,
            AmazonOrderId = amazonOrder.AmazonOrderId.Trim(),
            CreatedOnUtc = now
        };

        record.StoreId = account.StoreId;
        record.OrderId = orderId;
        record.AmazonStatus = amazonOrder.OrderStatus;
        record.FulfillmentChannel = amazonOrder.FulfillmentChannel;
        record.PurchaseDateUtc = ParseDate(amazonOrder.PurchaseDate);
        record.LastUpdateDateUtc = ParseDate(amazonOrder.LastUpdateDate);
        record.ImportStatus = importStatus;
        record.TrackingStatus = trackingStatus;
        // Error text is capped at 4000 characters.
        record.LastError = CommonHelper.EnsureMaximumLength(error, 4000);
        record.UpdatedOnUtc = now;

        if (isNew)
            await _amazonOrderService.InsertAsync(record);
        else
            await _amazonOrderService.UpdateAsync(record);

        return record;
    }

    #endregion
}
