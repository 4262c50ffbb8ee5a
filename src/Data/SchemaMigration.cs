/*
 * Creates the plugin's six tables and their indexes in Up, and drops the tables again in Down. Up
 * first creates each missing table from its entity type, then adds indexes through a helper that
 * checks each one by name, so a rerun on a partly built schema only adds what is absent. The same
 * name constants feed both the existence checks and the create calls.
 */
using FluentMigrator;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Migrations;
using System;
using System.Linq;

namespace MelveVo.Plugin.Marketplace.Amazon.Data;

/// <summary>
/// The SchemaMigration class is a migration that creates the necessary database tables and indexes for the Amazon marketplace plugin.
/// </summary>
[NopMigration("2026/10/11 16:30:12:4473521", "MelveVo.AmazonMarketplace base schema", MigrationProcessType.Installation)]
public class SchemaMigration : Migration
{
    #region Constants

    /// <summary>
    /// Name of the AmazonMarketplace account table.
    /// </summary>
    public const string AccountTableName = "ZENDATRA_AmazonMarketplace_Account";

    public const string CategoryMapTableName = "ZENDATRA_AmazonMarketplace_CategoryMap";

    public const string ListingTableName = "ZENDATRA_AmazonMarketplace_Listing";

    public const string OrderTableName = "ZENDATRA_AmazonMarketplace_Order";

    public const string OrderItemTableName = "ZENDATRA_AmazonMarketplace_OrderItem";

    public const string LogTableName = "ZENDATRA_AmazonMarketplace_Log";

    /// <summary>
    /// Each index name is used for both the existence check and the create call, so renaming one
    /// here leaves the old index in place and creates another beside it.
    /// </summary>
    private const string IX_ZENDATRA_AmazonMarketplace_CategoryMap_AccountId_CategoryId = "IX_ZENDATRA_AmazonMarketplace_CategoryMap_AccountId_CategoryId";
    private const string IX_ZENDATRA_AmazonMarketplace_Listing_AccountId_Sku = "IX_ZENDATRA_AmazonMarketplace_Listing_AccountId_Sku";
    private const string IX_ZENDATRA_AmazonMarketplace_Listing_AccountId_StatusId = "IX_ZENDATRA_AmazonMarketplace_Listing_AccountId_StatusId";
    private const string IX_ZENDATRA_AmazonMarketplace_Listing_ProductId = "IX_ZENDATRA_AmazonMarketplace_Listing_ProductId";
    private const string IX_ZENDATRA_AmazonMarketplace_Order_AmazonOrderId = "IX_ZENDATRA_AmazonMarketplace_Order_AmazonOrderId";
    private const string IX_ZENDATRA_AmazonMarketplace_Order_OrderId = "IX_ZENDATRA_AmazonMarketplace_Order_OrderId";
    private const string IX_ZENDATRA_AmazonMarketplace_Order_AccountId_TrackingStatusId = "IX_ZENDATRA_AmazonMarketplace_Order_AccountId_TrackingStatusId";
    private const string IX_ZENDATRA_AmazonMarketplace_OrderItem_AmazonOrderId = "IX_ZENDATRA_AmazonMarketplace_OrderItem_AmazonOrderId";
    private const string IX_ZENDATRA_AmazonMarketplace_OrderItem_OrderItemId = "IX_ZENDATRA_AmazonMarketplace_OrderItem_OrderItemId";
    private const string IX_ZENDATRA_AmazonMarketplace_Log_CreatedOnUtc = "IX_ZENDATRA_AmazonMarketplace_Log_CreatedOnUtc";
    private const string IX_ZENDATRA_AmazonMarketplace_Log_OrderId = "IX_ZENDATRA_AmazonMarketplace_Log_OrderId";
    private const string IX_ZENDATRA_AmazonMarketplace_Log_ProductId = "IX_ZENDATRA_AmazonMarketplace_Log_ProductId";

    #endregion Constants

    #region Methods

    /// <summary>
    /// Adds a non-clustered index over the given columns, each ascending and in the order given,
    /// and does nothing when an index of that name is already on the table. Column order decides
    /// which lookups the index serves: for (AccountId, Sku), a filter on AccountId alone can use
    /// it, while a filter on Sku alone generally cannot. With unique set, rows that repeat a key
    /// combination are rejected.
    /// </summary>
    private void CreateIndexIfNotExists(string tableName, string indexName, bool unique, params string[] columnNames)
    {
        // The check is by name only, so an existing index with this name but other columns or
        // options is kept as it is.
        if (Schema.Table(tableName).Index(indexName).Exists())
            return;

        var indexCreate = Create.Index(indexName).OnTable(tableName);

        foreach (var columnName in columnNames)
            indexCreate.OnColumn(columnName).Ascending();

        if (unique)
            indexCreate.WithOptions().Unique().WithOptions().NonClustered();
        else
            indexCreate.WithOptions().NonClustered();
    }

    public override void Up()
    {

        // Tables are created before any index, since each index call needs its table. Creation is
        // skipped only when the constant name matches the table that TableFor builds for the
        // entity.
        if (!Schema.Table(AccountTableName).Exists())
            Create.TableFor<AmazonAccount>();
        if (!Schema.Table(CategoryMapTableName).Exists())
            Create.TableFor<AmazonCategoryMap>();
        if (!Schema.Table(ListingTableName).Exists())
            Create.TableFor<AmazonListing>();
        if (!Schema.Table(OrderTableName).Exists())
            Create.TableFor<AmazonOrder>();
        if (!Schema.Table(OrderItemTableName).Exists())
            Create.TableFor<AmazonOrderItem>();
        if (!Schema.Table(LogTableName).Exists())
            Create.TableFor<AmazonLog>();

        // Unique, so an account can hold at most one map row per category.
        CreateIndexIfNotExists(CategoryMapTableName, IX_ZENDATRA_AmazonMarketplace_CategoryMap_AccountId_CategoryId, true, nameof(AmazonCategoryMap.AccountId), nameof(AmazonCategoryMap.CategoryId));

        // Unique per account: one SKU may appear once under each of two accounts, but never twice
        // under one.
        CreateIndexIfNotExists(ListingTableName, IX_ZENDATRA_AmazonMarketplace_Listing_AccountId_Sku, true, nameof(AmazonListing.AccountId), nameof(AmazonListing.Sku));
        CreateIndexIfNotExists(ListingTableName, IX_ZENDATRA_AmazonMarketplace_Listing_AccountId_StatusId, false, nameof(AmazonListing.AccountId), nameof(AmazonListing.StatusId));
        CreateIndexIfNotExists(ListingTableName, IX_ZENDATRA_AmazonMarketplace_Listing_ProductId, false, nameof(AmazonListing.ProductId));

        // Unique on AmazonOrderId alone, not scoped by account, so each AmazonOrderId can be
        // stored only once across all accounts.
        CreateIndexIfNotExists(OrderTableName, IX_ZENDATRA_AmazonMarketplace_Order_AmazonOrderId, true, nameof(AmazonOrder.AmazonOrderId));
        CreateIndexIfNotExists(OrderTableName, IX_ZENDATRA_AmazonMarketplace_Order_OrderId, false, nameof(AmazonOrder.OrderId));
        CreateIndexIfNotExists(OrderTableName, IX_ZENDATRA_AmazonMarketplace_Order_AccountId_TrackingStatusId, false, nameof(AmazonOrder.AccountId), nameof(AmazonOrder.TrackingStatusId));

        CreateIndexIfNotExists(OrderItemTableName, IX_ZENDATRA_AmazonMarketplace_OrderItem_AmazonOrderId, false, nameof(AmazonOrderItem.AmazonOrderId));
        CreateIndexIfNotExists(OrderItemTableName, IX_ZENDATRA_AmazonMarketplace_OrderItem_OrderItemId, false, nameof(AmazonOrderItem.OrderItemId));

        // Built inline because the helper only sorts columns ascending, while this index sorts
        // CreatedOnUtc descending.
        if(!Schema.Table(LogTableName).Index(IX_ZENDATRA_AmazonMarketplace_Log_CreatedOnUtc).Exists())
            Create.Index(IX_ZENDATRA_AmazonMarketplace_Log_CreatedOnUtc).OnTable(LogTableName).OnColumn(nameof(AmazonLog.CreatedOnUtc)).Descending().WithOptions().NonClustered();
        CreateIndexIfNotExists(LogTableName, IX_ZENDATRA_AmazonMarketplace_Log_OrderId, false, nameof(AmazonLog.OrderId));
        CreateIndexIfNotExists(LogTableName, IX_ZENDATRA_AmazonMarketplace_Log_ProductId, false, nameof(AmazonLog.ProductId));
    }

    public override void Down()
    {
        // Each table is dropped in this order and only if it exists, so Down also runs on a partly
        // installed schema. The indexes go with their tables.
        string[] tableNames = [
            AccountTableName,
            CategoryMapTableName,
            ListingTableName,
            OrderTableName,
            OrderItemTableName,
            LogTableName];

        foreach (var tableName in tableNames)
        {
            if (Schema.Table(tableName).Exists())
                Delete.Table(tableName);
        }
    }

    #endregion Methods
}
