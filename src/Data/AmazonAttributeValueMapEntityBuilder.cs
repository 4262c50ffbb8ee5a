using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Marketplace.Amazon.Data;

/// <summary>
/// Represents an attribute value map entity builder
/// </summary>
public class AmazonAttributeValueMapEntityBuilder : NopEntityBuilder<AmazonAttributeValueMap>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(AmazonAttributeValueMap.AmazonValue)).AsString(1000).Nullable();
    }

    #endregion
}
