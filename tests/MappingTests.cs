using MelveVo.Plugin.Marketplace.Amazon.Services;
using Newtonsoft.Json;
using Xunit;
using Xunit.Abstractions;

namespace MelveVo.Plugin.Marketplace.Amazon.Tests;

public class MappingTests(ITestOutputHelper output)
{
    [Fact]
    public void Dump()
    {
        foreach (var name in new[] { "SHIRT", "LUGGAGE", "PRODUCT" })
        {
            output.WriteLine("==== " + name);
            foreach (var a in ProductTypeSchemaParser.Parse(File.ReadAllText("/work/main/stubs/AmazonSpApi/Schemas/" + name + ".json")))
                output.WriteLine($"{a.Name} grp={a.Group} req={a.IsRequired} cond={a.IsConditionallyRequired} type={a.ValueType} sup={a.IsSupported} plugin={a.IsFilledByPlugin} over={AmazonDefaults.IsOverridable(a.Name)} part={a.ValuePart} unitPart={a.UnitPart} lang={a.HasLanguageTag} mkt={a.HasMarketplaceId} cur={a.HasCurrency} hasUnit={a.HasUnit} units=[{string.Join(",", a.Units.Select(u => u.Value))}] measures=[{string.Join(",", a.MeasureParts ?? new())}] allowed=[{string.Join(",", a.AllowedValues.Select(u => u.Value))}] other={a.AllowsOtherValues} max={a.MaxItems} fields=[{string.Join(",", AmazonListingBuilder.GetProductFields(a))}]");
        }
    }
}
