using FluentMigrator;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Marketplace.Amazon.Data;

[NopMigration("2026/12/11 19:46:27:4183529", "MelveVo.AmazonMarketplace product fields of the attribute mapping", MigrationProcessType.NoMatter)]
public class ProductFieldMigration : Migration
{
    #region Methods

    /// <summary>
    /// Adds a column to the specified table if it does not already exist.
    /// </summary>
    private void AddColumnIfNotExists(string tableName, string columnName)
    {
        if (Schema.Table(tableName).Exists() && !Schema.Table(tableName).Column(columnName).Exists())
        {
            Alter.Table(tableName)
                .AddColumn(columnName).AsInt32().NotNullable().WithDefaultValue(0);
        }
    }

    /// <summary>
    /// Collects the UP migration expressions
    /// </summary>
    public override void Up()
    {
        AddColumnIfNotExists(AttributeMappingMigration.AttributeMapTableName, nameof(AmazonAttributeMap.ProductFieldId));
    }

    /// <summary>
    /// Collects the DOWN migration expressions
    /// </summary>
    public override void Down()
    {
    }

    #endregion
}
