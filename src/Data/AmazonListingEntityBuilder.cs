/*
 * Sets the column sizes and nullability of the Amazon listing table through the nopCommerce entity
 * builder, which the data layer applies when it creates that table; only Sku is required.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Marketplace.Amazon.Data;

/// <summary>
/// Represents an Amazon listing entity builder
/// </summary>
public class AmazonListingEntityBuilder : NopEntityBuilder<AmazonListing>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Each length caps what the column can hold, so for example a LastError longer than 4000
        // characters or a Sku longer than 200 would not fit.
        table
            .WithColumn(nameof(AmazonListing.Sku)).AsString(200).NotNullable()
            .WithColumn(nameof(AmazonListing.Asin)).AsString(20).Nullable()
            .WithColumn(nameof(AmazonListing.ProductType)).AsString(100).Nullable()
            .WithColumn(nameof(AmazonListing.DataHash)).AsString(64).Nullable()
            .WithColumn(nameof(AmazonListing.LastError)).AsString(4000).Nullable();
    }

    #endregion
}
