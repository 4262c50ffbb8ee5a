using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Marketplace.Amazon.Data;

/// <summary>
/// Represents an attribute map entity builder
/// </summary>
public class AmazonAttributeMapEntityBuilder : NopEntityBuilder<AmazonAttributeMap>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(AmazonAttributeMap.ProductType)).AsString(100).NotNullable()
            .WithColumn(nameof(AmazonAttributeMap.AmazonAttribute)).AsString(200).NotNullable()
            .WithColumn(nameof(AmazonAttributeMap.FixedValue)).AsString(1000).Nullable()
            .WithColumn(nameof(AmazonAttributeMap.Unit)).AsString(100).Nullable();
    }

    #endregion
}
