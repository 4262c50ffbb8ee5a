/*
 * Adds a non-nullable boolean column for listing unpublished products to the account table, but
 * only when that table exists and the column is absent.
 */
using FluentMigrator;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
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
        const string tableName = SchemaMigration.AccountTableName;
        const string columnName = nameof(AmazonAccount.ListUnpublishedProducts);

        // When the base schema has not made the table yet, this step does nothing.
        if (Schema.Table(tableName).Exists() && !Schema.Table(tableName).Column(columnName).Exists())
        {
            // The false default gives rows already in the table a value, which a non-nullable
            // column needs.
            Alter.Table(tableName)
                .AddColumn(columnName).AsBoolean().NotNullable().WithDefaultValue(false);
        }
    }

    public override void Down()
    {
    }
}
