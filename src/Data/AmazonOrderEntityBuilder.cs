using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Marketplace.Amazon.Data;

/// <summary>
/// Represents an Amazon order entity builder
/// </summary>
public class AmazonOrderEntityBuilder : NopEntityBuilder<AmazonOrder>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(AmazonOrder.AmazonOrderId)).AsString(50).NotNullable()
            .WithColumn(nameof(AmazonOrder.AmazonStatus)).AsString(50).Nullable()
            .WithColumn(nameof(AmazonOrder.FulfillmentChannel)).AsString(10).Nullable()
            .WithColumn(nameof(AmazonOrder.LastError)).AsString(4000).Nullable();
    }

    #endregion
}
