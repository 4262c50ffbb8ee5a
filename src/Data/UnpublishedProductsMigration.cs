using FluentMigrator;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Marketplace.Amazon.Data;

/// <summary>
/// Adds the unpublished-products column to the account table.
/// </summary>
[NopMigration("2026/12/11 21:37:52:6194837", description: "MelveVo.AmazonMarketplace unpublished products", MigrationProcessType.NoMatter)]
public class UnpublishedProductsMigration : Migration
{
    public override void Up()
    {
        const string tableName = "ZENDATRA_AmazonMarketplace_Account";
        const string columnName = "ListUnpublishedProducts";

        if (Schema.Table(tableName).Exists() && !Schema.Table(tableName).Column(columnName).Exists())
        {
            Alter.Table(tableName)
                .AddColumn(columnName).AsBoolean().NotNullable().WithDefaultValue(false);
        }
    }

    public override void Down()
    {
    }
}
