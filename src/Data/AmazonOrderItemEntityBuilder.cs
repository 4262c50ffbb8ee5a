using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Marketplace.Amazon.Data;

/// <summary>
/// Represents an Amazon order item entity builder
/// </summary>
public class AmazonOrderItemEntityBuilder : NopEntityBuilder<AmazonOrderItem>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(AmazonOrderItem.AmazonOrderItemId)).AsString(50).NotNullable()
            .WithColumn(nameof(AmazonOrderItem.SellerSku)).AsString(200).Nullable()
            .WithColumn(nameof(AmazonOrderItem.Asin)).AsString(20).Nullable();
    }

    #endregion
}
