/*
 * Creates the product type, attribute map and attribute value map tables and their indexes,
 * skipping whatever already exists so Up can run again on a partly built schema. Down drops the
 * same tables. The table names are public so entity types can be mapped to them.
 */
using FluentMigrator;
using Nop.Data.Extensions;
using Nop.Data.Migrations;
using MelveVo.Plugin.Marketplace.Amazon.Domain;

namespace MelveVo.Plugin.Marketplace.Amazon.Data;

[NopMigration("2026/12/05 15:42:18:6083917", "MelveVo.AmazonMarketplace attribute mapping", MigrationProcessType.NoMatter)]
public class AttributeMappingMigration : Migration
{
    public const string ProductTypeTableName = "ZENDATRA_AmazonMarketplace_ProductType";
    public const string AttributeMapTableName = "ZENDATRA_AmazonMarketplace_AttributeMap";
    public const string AttributeValueMapTableName = "ZENDATRA_AmazonMarketplace_AttributeValueMap";

    private const string IX_ProductType_Account_Type = "IX_ZENDATRA_AmazonMarketplace_ProductType_AccountId_ProductType";
    private const string IX_AttributeMap_Account_Type = "IX_ZENDATRA_AmazonMarketplace_AttributeMap_AccountId_ProductType";
    private const string IX_AttributeValueMap_AttributeMapId = "IX_ZENDATRA_AmazonMarketplace_AttributeValueMap_AttributeMapId";

    /// <summary>
    /// Adds an ascending index over the columns in the given order, unless one of that name is
    /// already on the table. The index is non-clustered either way, and unique when asked.
    /// </summary>
    private void CreateIndexIfMissing(string tableName, string idxName, bool unique, params string[] columns)
    {
        if (Schema.Table(tableName).Index(idxName).Exists())
            return;

        var idx = Create.Index(idxName).OnTable(tableName);
        foreach (var col in columns) idx.OnColumn(col).Ascending();
        if (unique) idx.WithOptions().Unique().WithOptions().NonClustered();
        else idx.WithOptions().NonClustered();
    }

    public override void Up()
    {
        // Presence is tested through a key column, so a table that is absent has no such column
        // and gets created from its entity mapping.
        if (!Schema.Table(ProductTypeTableName).Column(nameof(AmazonProductType.AccountId)).Exists())
            Create.TableFor<AmazonProductType>();

        if (!Schema.Table(AttributeMapTableName).Column(nameof(AmazonAttributeMap.AccountId)).Exists())
            Create.TableFor<AmazonAttributeMap>();

        if (!Schema.Table(AttributeValueMapTableName).Column(nameof(AmazonAttributeValueMap.AttributeMapId)).Exists())
            Create.TableFor<AmazonAttributeValueMap>();

        // Unique, so each account has at most one row per product type. The attribute map index
        // uses the same columns but allows duplicates.
        CreateIndexIfMissing(ProductTypeTableName, IX_ProductType_Account_Type, true, nameof(AmazonProductType.AccountId), nameof(AmazonProductType.ProductType));
        CreateIndexIfMissing(AttributeMapTableName, IX_AttributeMap_Account_Type, false, nameof(AmazonAttributeMap.AccountId), nameof(AmazonAttributeMap.ProductType));
        CreateIndexIfMissing(AttributeValueMapTableName, IX_AttributeValueMap_AttributeMapId, false, nameof(AmazonAttributeValueMap.AttributeMapId));
    }

    public override void Down()
    {
        // Value maps, which hold AttributeMapId, are dropped first, then attribute maps, then
        // product types. Absent tables are skipped.
        foreach (var table in new[] { AttributeValueMapTableName, AttributeMapTableName, ProductTypeTableName })
        {
            if (Schema.Table(table).Exists())
                Delete.Table(table);
        }
    }
}
