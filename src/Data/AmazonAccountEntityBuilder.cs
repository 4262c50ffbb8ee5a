using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Marketplace.Amazon.Domain;

namespace MelveVo.Plugin.Marketplace.Amazon.Data;

/// <summary>
/// Represents an amazon marketplace account entity builder
/// </summary>
public class AmazonAccountEntityBuilder : NopEntityBuilder<AmazonAccount>
{
    /// <summary>
    /// Maps the entity to the database table
    /// </summary>
    /// <param name="table">Table</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(AmazonAccount.Name)).AsString(400).NotNullable()
            .WithColumn(nameof(AmazonAccount.MarketplaceId)).AsString(20).NotNullable()
            .WithColumn(nameof(AmazonAccount.SellerId)).AsString(100).Nullable()
            .WithColumn(nameof(AmazonAccount.ClientId)).AsString(100).Nullable();
    }
}
