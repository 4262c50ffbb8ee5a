// Stand-in for nopCommerce's Nop.Data.Mapping.Builders.NopEntityBuilder<T>.
using FluentMigrator.Builders.Create.Table;
using Nop.Core;

namespace Nop.Data.Mapping.Builders;

/// <summary>
/// Maps an entity's columns when its table is created
/// </summary>
public abstract partial class NopEntityBuilder<TEntity> where TEntity : BaseEntity
{
    /// <summary>
    /// Apply entity configuration
    /// </summary>
    public abstract void MapEntity(CreateTableExpressionBuilder table);
}
