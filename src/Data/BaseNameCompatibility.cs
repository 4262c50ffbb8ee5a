/*
 * Tells the data layer which table name to use for each plugin entity, taking the names from the
 * two migrations so the mapping and the schema agree. The column dictionary is empty, so columns
 * keep their property names.
 */
using System;
using System.Collections.Generic;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Marketplace.Amazon.Data;

public class BaseNameCompatibility : INameCompatibility
{
    /// <summary>
    /// Expression-bodied, so each read builds a new dictionary.
    /// </summary>
    public Dictionary<Type, string> TableNames => new Dictionary<Type, string>
    {
        {typeof(AmazonAccount), SchemaMigration.AccountTableName},
        {typeof(AmazonCategoryMap), SchemaMigration.CategoryMapTableName},
        {typeof(AmazonListing), SchemaMigration.ListingTableName},
        {typeof(AmazonOrder), SchemaMigration.OrderTableName},
        {typeof(AmazonOrderItem), SchemaMigration.OrderItemTableName},
        {typeof(AmazonLog), SchemaMigration.LogTableName},
        {typeof(AmazonProductType), AttributeMappingMigration.ProductTypeTableName},
        {typeof(AmazonAttributeMap), AttributeMappingMigration.AttributeMapTableName},
        {typeof(AmazonAttributeValueMap), AttributeMappingMigration.AttributeValueMapTableName}
    };

    public Dictionary<(Type, string), string> ColumnName => new Dictionary<(Type, string), string>();
}
