/*
 * Turns the ASIN match settings into the rules that ChooseCatalogItemAsync uses to score catalog
 * candidates. Each rule names an Amazon attribute and lists the product's specification values
 * mapped to it. Pack quantity attributes are always present and are marked to be split by line.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Topics;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Tax;
using Nop.Services.Topics;
using Nop.Web.Framework;
using Microsoft.AspNetCore.Http;

namespace MelveVo.Plugin.Marketplace.Amazon.Services
{
    public partial class AmazonManager
    {
        /// <summary>
        /// Returns the pack quantity rules first, in AmazonDefaults.PackQuantityAttributes order,
        /// followed by the other configured Amazon attributes.
        /// </summary>
        public async Task<IList<(string Name, IList<string> Values, bool SplitByLine)>> GetAsinMatchRulesAsync(
            Product product)
        {
            var settings = await LoadSettingsAsync();
            var asinMatchAttributePairs = ParseAsinMatchAttributes(settings.AsinMatchAttributes);

            IDictionary<string, IList<string>> specificationValues;
            // Specifications are read only when at least one mapping is configured.
            if (asinMatchAttributePairs.Any())
                specificationValues = await GetSpecificationValuesAsync(product);
            else
                specificationValues = new Dictionary<string, IList<string>>();

            // Pairs are grouped by Amazon attribute, so several specifications can feed one rule;
            // e.g. attribute A mapped from X, with value Red, and from Y, which the product lacks,
            // yields A: [Red], because a missing specification contributes an empty string that
            // the blank filter then drops.
            var attributeGroups = asinMatchAttributePairs
                .Where(pair => !string.IsNullOrWhiteSpace(pair.amazonAttribute))
                .GroupBy(pair => pair.amazonAttribute)
                .ToDictionary(
                    group => group.Key,
                    group => (IList<string>)group
                        .SelectMany(pair => (specificationValues.TryGetValue(pair.specificationAttribute, out var values) ? values : null)
                            ?? new List<string> { string.Empty })
                        .Where(value => !string.IsNullOrWhiteSpace(value))
                        .ToList());

            var result = new List<(string Name, IList<string> Values, bool SplitByLine)>();

            foreach (var packQuantityAttribute in AmazonDefaults.PackQuantityAttributes)
            {
                // A pack quantity attribute with no mapping gets a single empty value, while a
                // mapped one without any specification values gets an empty list.
                var rawValues = attributeGroups.GetValueOrDefault(packQuantityAttribute)
                    ?? new List<string> { string.Empty };
                result.Add((packQuantityAttribute, rawValues, SplitByLine: true));
            }

            // Pack quantity attributes are skipped here because the loop above has already added
            // them.
            foreach (var (ruleName, rawValues) in attributeGroups
                .Where(pair => !AmazonDefaults.PackQuantityAttributes.Contains(pair.Key)))
                result.Add((ruleName, rawValues, SplitByLine: false));

            return result;
        }
    }
}
