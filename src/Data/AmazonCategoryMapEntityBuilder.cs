using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Marketplace.Amazon.Domain;

namespace MelveVo.Plugin.Marketplace.Amazon.Data;

/// <summary>
/// Represents an Amazon category map entity builder
/// </summary>
public class AmazonCategoryMapEntityBuilder : NopEntityBuilder<AmazonCategoryMap>
{
    /// <summary>
    /// Maps the entity to the database table
    /// </summary>
    /// <param name="table">Table</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(AmazonCategoryMap.ProductType)).AsString(100).Nullable()
            .WithColumn(nameof(AmazonCategoryMap.BrowseNodeId)).AsString(50).Nullable();
    }
}
