// Stand-in for nopCommerce's Create.TableFor<T>() (Nop.Data.Extensions): builds an entity's table from its properties and its NopEntityBuilder<T>.
using System.Reflection;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using Nop.Core;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;

namespace Nop.Data.Extensions;

/// <summary>
/// FluentMigrator extensions
/// </summary>
public static partial class FluentMigratorExtensions
{
    /// <summary>
    /// Creates the entity's table: Id as identity primary key, the columns of the entity builder, then the other public simple properties
    /// </summary>
    public static void TableFor<TEntity>(this ICreateExpressionRoot expressionRoot) where TEntity : BaseEntity
    {
        var type = typeof(TEntity);
        var types = type.Assembly.GetTypes().Where(item => item.IsClass && !item.IsAbstract).ToList();
        // Only the first INameCompatibility class in the entity's own assembly supplies names
        // here, whereas nopCommerce merges the names from all such classes it finds in the
        // application's assemblies.
        var names = types.Where(typeof(INameCompatibility).IsAssignableFrom)
            .Select(item => (INameCompatibility)Activator.CreateInstance(item)).FirstOrDefault();

        var table = (CreateTableExpressionBuilder)expressionRoot.Table(names?.TableNames.GetValueOrDefault(type) ?? type.Name);
        table.WithColumn(nameof(BaseEntity.Id)).AsInt32().PrimaryKey().Identity();

        // The entity builder is likewise sought only in the entity's own assembly.
        var builderType = types.FirstOrDefault(typeof(NopEntityBuilder<TEntity>).IsAssignableFrom);
        if (builderType != null)
            ((NopEntityBuilder<TEntity>)Activator.CreateInstance(builderType)).MapEntity(table);

        foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(item => item.CanWrite))
        {
            var name = names?.ColumnName.GetValueOrDefault((type, property.Name)) ?? property.Name;
            if (table.Expression.Columns.Any(column => column.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                continue;

            var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (propertyType.IsEnum)
                propertyType = typeof(int);

            ICreateTableColumnOptionOrWithColumnSyntax column;
            var create = table.WithColumn(name);
            if (propertyType == typeof(string))
                column = create.AsString(int.MaxValue);
            else if (propertyType == typeof(int))
                column = create.AsInt32();
            else if (propertyType == typeof(long))
                column = create.AsInt64();
            else if (propertyType == typeof(bool))
                column = create.AsBoolean();
            else if (propertyType == typeof(decimal))
                column = create.AsDecimal(18, 4);
            else if (propertyType == typeof(double))
                column = create.AsDouble();
            else if (propertyType == typeof(DateTime))
                column = create.AsDateTime2();
            else if (propertyType == typeof(Guid))
                column = create.AsGuid();
            else if (propertyType == typeof(byte[]))
                column = create.AsBinary(int.MaxValue);
            else
            {
                table.Expression.Columns.Remove(table.Expression.Columns.Last());
                continue;
            }

            if (property.PropertyType.IsValueType && Nullable.GetUnderlyingType(property.PropertyType) == null)
                column.NotNullable();
            else
                column.Nullable();
        }
    }
}
