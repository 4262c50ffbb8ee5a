using System;
using System.Collections.Generic;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Marketplace.Amazon.Data;

public class BaseNameCompatibility : INameCompatibility
{
    public Dictionary<Type, string> TableNames => new Dictionary<Type, string>
    {
        {typeof(AmazonAccount), "ZENDATRA_AmazonMarketplace_Account"},
        {typeof(AmazonCategoryMap), "ZENDATRA_AmazonMarketplace_CategoryMap"},
        {typeof(AmazonListing), "ZENDATRA_AmazonMarketplace_Listing"},
        {typeof(AmazonOrder), "ZENDATRA_AmazonMarketplace_Order"},
        {typeof(AmazonOrderItem), "ZENDATRA_AmazonMarketplace_OrderItem"},
        {typeof(AmazonLog), "ZENDATRA_AmazonMarketplace_Log"},
        {typeof(AmazonProductType), AttributeMappingMigration.ProductTypeTableName},
        {typeof(AmazonAttributeMap), AttributeMappingMigration.AttributeMapTableName},
        {typeof(AmazonAttributeValueMap), AttributeMappingMigration.AttributeValueMapTableName}
    };

    public Dictionary<(Type, string), string> ColumnName => new Dictionary<(Type, string), string>();
}
