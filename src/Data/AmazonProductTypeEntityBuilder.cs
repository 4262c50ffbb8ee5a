/*
 * Maps AmazonProductType's columns: ProductType is required, up to 100 characters; DisplayName is
 * optional, up to 400; AttributesJson is optional, with int.MaxValue as length so it holds text of
 * any size.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Marketplace.Amazon.Domain;

namespace MelveVo.Plugin.Marketplace.Amazon.Data;

public class AmazonProductTypeEntityBuilder : NopEntityBuilder<AmazonProductType>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(AmazonProductType.ProductType)).AsString(100).NotNullable()
            .WithColumn(nameof(AmazonProductType.DisplayName)).AsString(400).Nullable()
            .WithColumn(nameof(AmazonProductType.AttributesJson)).AsString(int.MaxValue).Nullable();
    }
}
