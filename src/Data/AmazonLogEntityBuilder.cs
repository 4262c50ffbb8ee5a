using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Marketplace.Amazon.Data;

/// <summary>
/// Represents an Amazon log entity builder
/// </summary>
public class AmazonLogEntityBuilder : NopEntityBuilder<AmazonLog>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(AmazonLog.Sku)).AsString(400).Nullable()
            .WithColumn(nameof(AmazonLog.Message)).AsString(4000).Nullable();
    }

    #endregion
}
