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

    private void AddColumnIfMissing(string tableName, string columnName)
    {
        if (!Schema.Table(tableName).Column(columnName).Exists())
            Alter.Table(tableName).AddColumn(columnName).AsBoolean().NotNullable().WithDefaultValue(false);
    }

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
        // Extend AmazonProductType
        AddColumnIfMissing(nameof(AmazonProductType), nameof(AmazonProductType.DefaultLocale));

        // Extend AmazonAttributeMap
        AddColumnIfMissing(nameof(AmazonAttributeMap), nameof(AmazonAttributeMap.Required));

        if (!Schema.Table(ProductTypeTableName).Column(nameof(AmazonProductType.AccountId)).Exists())
            Create.TableFor<AmazonProductType>();

        if (!Schema.Table(AttributeMapTableName).Column(nameof(AmazonProductType.AccountId)).Exists())
            Create.TableFor<AmazonAttributeMap>();

        if (!Schema.Table(AttributeValueMapTableName).Column(nameof(AmazonProductType.AccountId)).Exists())
            Create.TableFor<AmazonAttributeValueMap>();

        CreateIndexIfMissing(ProductTypeTableName, IX_ProductType_Account_Type, true, nameof(AmazonAccount), nameof(AmazonProductType));
        CreateIndexIfMissing(AttributeMapTableName, IX_AttributeMap_Account_Type, false, nameof(AmazonAccount), nameof(AmazonProductType));
        CreateIndexIfMissing(AttributeValueMapTableName, IX_AttributeValueMap_AttributeMapId, false, nameof(AmazonAttributeMap));
    }

    public override void Down()
    {
        foreach (var table in new[] { AttributeValueMapTableName, AttributeMapTableName, ProductTypeTableName })
        {
            if (Schema.Table(table).Column(nameof(AmazonProductType.AccountId)).Exists())
                Delete.Table(table);
        }
    }
}
