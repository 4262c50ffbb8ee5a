/*
 * Serves the admin page where each attribute of an Amazon Product Type schema is mapped to a
 * product field, a specification attribute or a fixed value. List builds the page model: it picks
 * the account and Product Type, loads the schema if it is missing or was parsed by an older
 * parser, then adds one row per schema attribute with any saved mapping. The POST actions
 * ProductTypes, Reload and Options return JSON for the page's scripts, and Preview returns a
 * partial view of the listing request built for one SKU. Save validates every submitted row
 * against the stored schema and persists the batch only when no row fails, then writes a log
 * entry. Rows name their source with one of three string forms, which List writes and Save reads
 * back: "fixed", "product:" plus a lowercase field name, or a numeric specification attribute id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using MelveVo.Plugin.Marketplace.Amazon.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Controllers;

/// <summary>
/// Controller for the Amazon schema-driven attribute mapping page
/// </summary>
public class AmazonAttributeMapController : Nop.Web.Areas.Admin.Controllers.BaseAdminController
{
    #region Fields

    /// <summary>
    /// Source value for a row that sends a constant typed by the admin; Save compares it ignoring
    /// case.
    /// </summary>
    private const string FixedSourceValue = "fixed";
    /// <summary>
    /// Prefix of sources that read a product field, e.g. "product:" plus the lowercased enum name;
    /// any other source that parses as an int is taken as a specification attribute id.
    /// </summary>
    private const string ProductFieldSourcePrefix = "product:";

    protected readonly IDateTimeHelper _dateTimeHelper;
    protected readonly ILocalizationService _localizationService;
    protected readonly IProductAttributeFormatter _productAttributeFormatter;
    protected readonly ISpecificationAttributeService _specificationAttributeService;
    protected readonly AmazonAccountService _accountService;
    protected readonly AmazonAttributeMapService _attributeMapService;
    protected readonly AmazonListingBuilder _listingBuilder;
    protected readonly AmazonListingService _listingService;
    protected readonly AmazonLogService _logService;
    protected readonly AmazonManager _amazonManager;
    protected readonly AmazonModelFactory _modelFactory;

    #endregion

    #region Ctor

    public AmazonAttributeMapController(IDateTimeHelper dateTimeHelper,
        ILocalizationService localizationService,
        IProductAttributeFormatter productAttributeFormatter,
        ISpecificationAttributeService specificationAttributeService,
        AmazonAccountService accountService,
        AmazonAttributeMapService attributeMapService,
        AmazonListingBuilder listingBuilder,
        AmazonListingService listingService,
        AmazonLogService logService,
        AmazonManager amazonManager,
        AmazonModelFactory modelFactory)
    {
        _dateTimeHelper = dateTimeHelper;
        _localizationService = localizationService;
        _productAttributeFormatter = productAttributeFormatter;
        _specificationAttributeService = specificationAttributeService;
        _accountService = accountService;
        _attributeMapService = attributeMapService;
        _listingBuilder = listingBuilder;
        _listingService = listingService;
        _logService = logService;
        _amazonManager = amazonManager;
        _modelFactory = modelFactory;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Gets the product value source identifier
    /// </summary>
    /// <param name="field">Product field</param>
    protected static string GetProductFieldSource(AmazonProductField field) => ProductFieldSourcePrefix + field.ToString().ToLowerInvariant();

    /// <summary>
    /// Parses the product value source identifier
    /// </summary>
    /// <param name="source">Source identifier</param>
    protected static AmazonProductField ParseProductFieldSource(string source)
    {
        // Null, empty and unprefixed sources (prefix matched ignoring case) yield None, so Save
        // falls through to the fixed or specification attribute handling.
        if (string.IsNullOrEmpty(source) || !source.StartsWith(ProductFieldSourcePrefix, StringComparison.InvariantCultureIgnoreCase))
            return AmazonProductField.None;

        // Enum.IsDefined is needed because Enum.TryParse also accepts numeric text, so
        // "product:99" would otherwise parse to an undefined field; "product:none" also ends as
        // None.
        return Enum.TryParse<AmazonProductField>(source[ProductFieldSourcePrefix.Length..], true, out var field) && Enum.IsDefined(field)
            ? field
            : AmazonProductField.None;
    }

    /// <summary>
    /// Converts an attribute name into the human readable resource segment
    /// </summary>
    /// <param name="name">Attribute name</param>
    protected static string GetResourceName(string name)
    {
        // Empty pieces are removed so part[0] always exists; e.g. "item_package_weight" becomes
        // "ItemPackageWeight", and null becomes an empty string.
        return string.Concat((name ?? string.Empty).Split('_', StringSplitOptions.RemoveEmptyEntries).Select(part =>
            char.ToUpperInvariant(part[0]) + part.Substring(1).ToLowerInvariant()));
    }

    /// <summary>
    /// Normalizes an Amazon Product Type name
    /// </summary>
    /// <param name="productType">Product Type name</param>
    protected static string NormalizeProductType(string productType)
    {
        // Trims and uppercases before matching AmazonDefaults.ProductTypeRegexPattern, so input
        // differing only in case or surrounding spaces gives the same name; null means invalid,
        // and each action treats null as a bad filter.
        productType = productType?.Trim().ToUpperInvariant();
        return string.IsNullOrEmpty(productType) || !Regex.IsMatch(productType, AmazonDefaults.ProductTypeRegexPattern) ? null : productType;
    }

    /// <summary>
    /// Gets a plugin resource text
    /// </summary>
    /// <param name="name">Resource segment</param>
    protected async Task<string> GetTextAsync(string name) =>
        await _localizationService.GetResourceAsync(AmazonDefaults.ResourcePrefix + "AttributeMap." + name);

    /// <summary>
    /// Prepares the Product Types used by the account with human readable labels
    /// </summary>
    /// <param name="model">Model</param>
    /// <param name="account">Account</param>
    protected virtual async Task PrepareUsedProductTypesAsync(AttributeMapPageModel model, AmazonAccount account)
    {
        // Keys are normalized Product Type names compared ignoring case, so the same type from
        // several sources ends up as one entry.
        var names = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        // A later call replaces an entry only when its display name is missing or empty, so a name
        // taken from a loaded schema is never overwritten by the name-less additions that follow.
        void Add(string productType, string displayName = null)
        {
            productType = NormalizeProductType(productType);
            if (productType == null)
                return;

            if (!names.TryGetValue(productType, out var existing) || string.IsNullOrEmpty(existing))
                names[productType] = displayName;
        }

        // Loaded schemas go first because they are the only source here that carries display
        // names.
        foreach (var (productType, displayName) in await _attributeMapService.GetLoadedProductTypesAsync(account.Id))
            Add(productType, displayName);

        // Types that are only referenced (mapped, account default, category maps, overrides) are
        // added too, so each type in use can be chosen even before its schema is loaded.
        foreach (var productType in await _attributeMapService.GetMappedProductTypesAsync(account.Id))
            Add(productType);

        Add(account.DefaultProductType);

        foreach (var categoryMap in (await _listingService.GetCategoryMapsAsync(account.Id)).Values)
            Add(categoryMap.ProductType);

        foreach (var productType in await _listingService.GetOverrideProductTypesAsync(account.Id))
            Add(productType);

        // The current selection is added last so the dropdown can show it even when nothing else
        // refers to it.
        Add(model.ProductType);

        // Labels combine both names unless the display name is blank or equals the type ignoring
        // case: display "Shirt" for SHIRT gives "SHIRT", while "T-Shirt" gives "T-Shirt (SHIRT)".
        foreach (var (productType, displayName) in names.OrderBy(pair => pair.Key, StringComparer.InvariantCultureIgnoreCase))
        {
            var label = string.IsNullOrWhiteSpace(displayName) || string.Equals(displayName, productType, StringComparison.InvariantCultureIgnoreCase)
                ? productType
                : $"{displayName} ({productType})";

            model.UsedProductTypes.Add(new SelectListItem(label, productType, productType == model.ProductType));
        }
    }

    /// <summary>
    /// Prepares the source and saved mappings for the selected Product Type
    /// </summary>
    /// <param name="model">Model</param>
    /// <param name="account">Account</param>
    protected virtual async Task PrepareAttributesAsync(AttributeMapPageModel model, AmazonAccount account)
    {
        // The schema is fetched again when it is not stored or when it was parsed with a
        // SchemaParserVersion older than the current one.
        var productType = await _attributeMapService.GetProductTypeAsync(account.Id, model.ProductType);
        if (productType == null || productType.SchemaVersion < AmazonDefaults.SchemaParserVersion)
        {
            // stale marks an outdated stored schema; if reloading it fails, the error is shown but
            // rows are still built from the old schema, whereas with no schema at all the method
            // returns without rows.
            var stale = productType != null;
            var (_, error) = await _amazonManager.LoadProductTypeAttributesAsync(account, model.ProductType);
            if (!string.IsNullOrEmpty(error))
            {
                model.LoadError = error;

                if (!stale)
                    return;
            }
            else
                model.SchemaReloaded = stale;

            // Read again because the load call returns only a count and an error; if nothing was
            // stored, the page shows no rows.
            productType = await _attributeMapService.GetProductTypeAsync(account.Id, model.ProductType);
            if (productType == null)
                return;
        }

        model.ProductTypeDisplayName = productType.DisplayName;
        // LoadedOnUtc is stored in UTC and converted to the admin's time zone for display.
        model.LoadedOn = await _dateTimeHelper.ConvertToUserTimeAsync(productType.LoadedOnUtc, DateTimeKind.Utc);

        // Every specification attribute is offered as a source, ordered by display order and then
        // by name.
        foreach (var attribute in (await _specificationAttributeService.GetAllSpecificationAttributesAsync())
            .OrderBy(item => item.DisplayOrder)
            .ThenBy(item => item.Name))
        {
            model.SpecificationAttributes.Add(new AttributeMapOptionModel(attribute.Id, attribute.Name));
        }

        // The null-conditional leaves the currency empty when no marketplace is found for the
        // account.
        model.CurrencyCode = AmazonAccountService.GetMarketplace(account)?.CurrencyCode;
        var (storeDimensionUnit, _) = await _listingBuilder.GetDimensionUnitAsync();
        // The same "Unit" resource format is filled once with the store's dimension unit and once
        // with its weight unit.
        model.DimensionUnit = string.Format(await GetTextAsync("Unit"), storeDimensionUnit);

        var (storeWeightUnit, _) = await _listingBuilder.GetWeightUnitAsync();
        model.WeightUnit = string.Format(await GetTextAsync("Unit"), storeWeightUnit);
        var savedMaps = await _attributeMapService.GetAttributeMapsAsync(account.Id, model.ProductType);
        // Saved maps are indexed by Amazon attribute name ignoring case; if a name occurs twice,
        // the first map is used.
        var maps = savedMaps
            .GroupBy(item => item.Map.AmazonAttribute, StringComparer.InvariantCultureIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.InvariantCultureIgnoreCase);
        var attributes = _attributeMapService.GetAttributes(productType);

        foreach (var attribute in attributes)
        {
            // Only supported attributes that the plugin fills and that AmazonDefaults lists as
            // overridable may take an admin mapping; only these get the text describing the
            // plugin's own source.
            var overridable = attribute.IsSupported && attribute.IsFilledByPlugin && AmazonDefaults.IsOverridable(attribute.Name);
            var row = new AttributeMapRowModel
            {
                Name = attribute.Name,
                Title = attribute.Title,
                Description = attribute.Description,
                Group = attribute.Group,
                Required = attribute.IsRequired,
                ConditionallyRequired = attribute.IsConditionallyRequired,
                ValueType = attribute.ValueType,
                Supported = attribute.IsSupported,
                Filled = attribute.IsFilledByPlugin,
                Overridable = overridable,
                PluginSource = overridable ? await GetTextAsync("PluginFilled." + GetResourceName(attribute.Name)) : null,
                MeasureParts = attribute.MeasureParts?.ToList() ?? new List<string>(),
                HasCurrency = attribute.HasCurrency,
                UnitObject = attribute.HasUnitObject,
                HasUnit = attribute.HasUnit,
                Units = attribute.Units.Select(unit => new AttributeMapValueModel(unit.Value, unit.Name)).ToList(),
                Allowed = attribute.AllowedValues.Select(value => new AttributeMapValueModel(value.Value, value.Name)).ToList(),
                AllowsOther = attribute.AllowsOtherValues,
                MaxItems = attribute.MaxItems
            };

            // Only the product fields that AmazonListingBuilder allows for this attribute are
            // offered, as "product:" source values labelled by "Field." resources.
            foreach (var field in AmazonListingBuilder.GetProductFields(attribute))
                row.ProductFields.Add(new AttributeMapValueModel(GetProductFieldSource(field), await GetTextAsync("Field." + field)));

            // A saved map is shown only when Save would accept it (supported and either not
            // plugin-filled or overridable), so maps for attributes that no longer qualify are
            // hidden.
            if (attribute.IsSupported && (!attribute.IsFilledByPlugin || overridable) && maps.TryGetValue(attribute.Name, out var savedMap))
            {
                var map = savedMap.Map;
                // The source string is rebuilt in priority order: product field, then a positive
                // specification attribute id as decimal text (e.g. 12 gives "12"), otherwise
                // "fixed".
                row.Source = map.ProductField != AmazonProductField.None ? GetProductFieldSource(map.ProductField) :
                    map.SpecificationAttributeId > 0 ? map.SpecificationAttributeId.ToString() : FixedSourceValue;
                row.FixedValue = map.FixedValue;
                row.Unit = map.Unit;
                row.Values = savedMap.Values;

                // Options are loaded only when a specification attribute feeds an attribute with
                // allowed values, since only then does the page map each option to an Amazon
                // value.
                if (map.SpecificationAttributeId > 0 && attribute.AllowedValues.Any())
                {
                    row.Options = (await _specificationAttributeService.GetSpecificationAttributeOptionsBySpecificationAttributeAsync(map.SpecificationAttributeId))
                        .Select(option => new AttributeMapOptionModel(option.Id, option.Name)).ToList();
                }
            }

            model.Attributes.Add(row);
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the page for an account and Product Type
    /// </summary>
    /// <param name="accountId">Account identifier</param>
    /// <param name="productType">Product Type name</param>
    /// <param name="sku">SKU for the listing preview</param>
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> List(int accountId = 0, string productType = null, string sku = null)
    {
        var model = new AttributeMapPageModel { PreviewSku = sku?.Trim() };
        // Fills the account dropdown and returns the id the page works with, which is then looked
        // up; with no account, the view shows only the selector.
        model.AccountId = await _modelFactory.PrepareAccountsAsync(model.AvailableAccounts, accountId);

        var account = await _accountService.GetAccountByIdAsync(model.AccountId);
        if (account != null)
        {
            model.UpdateListedProducts = account.UpdateListedProducts;
            // Without a valid requested type, the first mapped type in sorted order is chosen; if
            // there is none, ProductType stays null and no attribute rows are built.
            model.ProductType = NormalizeProductType(productType) ?? (await _attributeMapService.GetMappedProductTypesAsync(account.Id)).OrderBy(name => name).FirstOrDefault();
            await PrepareUsedProductTypesAsync(model, account);

            if (!string.IsNullOrEmpty(model.ProductType))
                await PrepareAttributesAsync(model, account);
        }

        return View(AmazonDefaults.AttributeMapViewPath, model);
    }

    /// <summary>
    /// Gets all Product Types available for an account
    /// </summary>
    /// <param name="accountId">Account identifier</param>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> ProductTypes(int accountId)
    {
        var account = await _accountService.GetAccountByIdAsync(accountId);
        if (account is null)
            return Json(new { success = false, message = await GetTextAsync("ProductType.AccountNotFound") });

        // Asks Amazon for every Product Type available to the account; a non-empty error is passed
        // to the client as is.
        var (productTypes, error) = await _amazonManager.GetAllProductTypesAsync(account);
        if (!string.IsNullOrEmpty(error))
            return Json(new { success = false, message = error });

        return Json(new
        {
            success = true,
            productTypes = productTypes.Select(productType => new
            {
                name = productType.Name,
                displayName = string.IsNullOrWhiteSpace(productType.DisplayName) ? productType.Name : productType.DisplayName
            })
        });
    }

    /// <summary>
    /// Downloads the Product Type schema and rebuilds attribute metadata
    /// </summary>
    /// <param name="accountId">Account identifier</param>
    /// <param name="productType">Product Type name</param>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Reload(int accountId, string productType)
    {
        var account = await _accountService.GetAccountByIdAsync(accountId);
        // Normalized before the check, so blank or malformed names are rejected before any call to
        // Amazon.
        productType = NormalizeProductType(productType);
        if (account is null || productType is null)
            return Json(new { success = false, message = await GetTextAsync("Reload.InvalidFilter") });

        // Unlike List, this downloads the schema whatever its stored version; the count it returns
        // fills the "Reload" message.
        var (count, error) = await _amazonManager.LoadProductTypeAttributesAsync(account, productType);
        if (!string.IsNullOrEmpty(error))
            return Json(new { success = false, message = error });

        return Json(new { success = true, message = string.Format(await GetTextAsync("Reload"), count) });
    }

    /// <summary>
    /// Gets the options of a specification attribute
    /// </summary>
    /// <param name="specificationAttributeId">Specification attribute identifier</param>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Options(int specificationAttributeId)
    {
        // Returns id and name pairs so the page can show value mapping after a specification
        // attribute is picked as the source; success is always true here.
        var options = await _specificationAttributeService.GetSpecificationAttributeOptionsBySpecificationAttributeAsync(specificationAttributeId);

        return Json(new
        {
            success = true,
            options = options.Select(option => new { id = option.Id, name = option.Name })
        });
    }

    /// <summary>
    /// Saves mappings for a Product Type
    /// </summary>
    /// <param name="accountId">Account identifier</param>
    /// <param name="productType">Product Type name</param>
    /// <param name="mapsJson">Serialized mapping rows</param>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Save(int accountId, string productType, string mapsJson)
    {
        var account = await _accountService.GetAccountByIdAsync(accountId);
        productType = NormalizeProductType(productType);

        // Save works only against a schema already stored for the account and type; it does not
        // download one.
        var schema = account == null || productType == null ? null : await _attributeMapService.GetProductTypeAsync(account.Id, productType);
        if (schema == null)
            return Json(new { success = false, message = await GetTextAsync("Save.SchemaNotLoaded") });

        List<AttributeMapSaveRow> rows;
        try
        {
            // Newtonsoft returns null for an empty string, so a missing body gives an empty list
            // and the save goes ahead with zero maps; malformed JSON returns the parser message
            // instead.
            rows = JsonConvert.DeserializeObject<List<AttributeMapSaveRow>>(mapsJson ?? string.Empty) ?? new List<AttributeMapSaveRow>();
        }
        catch (JsonException exception)
        {
            return Json(new { success = false, message = exception.Message });
        }

        // Attributes are indexed ignoring case, so a row name matches in any case, while the map
        // stores the schema's own spelling.
        var attributes = _attributeMapService.GetAttributes(schema)
            .GroupBy(attribute => attribute.Name, StringComparer.InvariantCultureIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.InvariantCultureIgnoreCase);
        var errors = new List<string>();
        var maps = new List<(AmazonAttributeMap Map, IDictionary<int, string> Values)>();
        var saved = new List<string>();

        // Rows with a blank source mean "not mapped" and produce no map or error.
        foreach (var row in rows.Where(row => !string.IsNullOrWhiteSpace(row.Source)))
        {
            // Same rule the page uses to decide which rows are editable: unknown, unsupported and
            // plugin-filled non-overridable attributes are rejected.
            if (!attributes.TryGetValue(row.Name ?? string.Empty, out var attribute) || !attribute.IsSupported || (attribute.IsFilledByPlugin && !AmazonDefaults.IsOverridable(attribute.Name)))
            {
                errors.Add(string.Format(await GetTextAsync("Save.InvalidAttribute"), row.Name));
                continue;
            }

            var map = new AmazonAttributeMap { AmazonAttribute = attribute.Name, Unit = row.Unit?.Trim() };
            var values = new Dictionary<int, string>();
            var productField = ParseProductFieldSource(row.Source);
            // A product field must be one AmazonListingBuilder allows for the attribute; the unit
            // is cleared and no values are kept, and continue skips the unit check below.
            if (productField != AmazonProductField.None)
            {
                if (!AmazonListingBuilder.GetProductFields(attribute).Contains(productField))
                    errors.Add(string.Format(await GetTextAsync("Save.InvalidProductField"), attribute.Title + " (" + attribute.Name + ")"));
                else
                {
                    map.ProductField = productField;
                    map.Unit = null;
                    maps.Add((map, values));
                    saved.Add($"{attribute.Name} => {productField}");
                }
                continue;
            }

            string attributeSummary;
            if (string.Equals(row.Source, FixedSourceValue, StringComparison.InvariantCultureIgnoreCase))
            {
                // A fixed value is checked with the same parsers the listing builder uses: measure
                // attributes through ParseMeasures, others through ConvertMappedValue, where a
                // non-empty SkipReason is the error.
                var fixedValueError = attribute.HasMeasures ? AmazonListingBuilder.ParseMeasures(attribute, row.FixedValue).Error :
                    AmazonListingBuilder.ConvertMappedValue(attribute, row.FixedValue).SkipReason;
                // A blank value replaces whatever the parser reported with the dedicated
                // empty-value message.
                if (string.IsNullOrWhiteSpace(row.FixedValue))
                    fixedValueError = await GetTextAsync("Save.EmptyFixedValue");

                if (!string.IsNullOrEmpty(fixedValueError))
                {
                    errors.Add($"{attribute.Title} ({attribute.Name}): {fixedValueError}");
                    continue;
                }

                // The trimmed value is stored; the quoted form is only for the log summary.
                map.FixedValue = row.FixedValue.Trim();
                attributeSummary = "'" + map.FixedValue + "'";
            }
            else
            {
                // Non-numeric sources, and ids with no specification attribute, are reported as an
                // invalid attribute.
                var specificationAttribute = int.TryParse(row.Source, out var specificationAttributeId) ?
                    await _specificationAttributeService.GetSpecificationAttributeByIdAsync(specificationAttributeId) : null;
                if (specificationAttribute == null)
                {
                    errors.Add(string.Format(await GetTextAsync("Save.InvalidAttribute"), attribute.Name));
                    continue;
                }

                map.SpecificationAttributeId = specificationAttribute.Id;
                // The option ids of the chosen specification attribute, used to drop values keyed
                // by options that belong to another attribute.
                var optionIds = (await _specificationAttributeService
                    .GetSpecificationAttributeOptionsBySpecificationAttributeAsync(specificationAttribute.Id))
                    .Select(option => option.Id)
                    .ToHashSet();
                // Pairs that fail a filter are dropped without an error: the key must be one of
                // these options, the value must be non-blank, and for closed-value attributes the
                // trimmed value must equal an allowed value exactly; e.g. {5: " Red ", 9: ""} with
                // allowed "Red" becomes {5: "Red"}.
                values = (row.Values ?? new Dictionary<int, string>())
                    .Where(pair => optionIds.Contains(pair.Key) && !string.IsNullOrWhiteSpace(pair.Value))
                    .Where(pair => !attribute.HasClosedValues || attribute.AllowedValues.Any(value => value.Value == pair.Value.Trim()))
                    .ToDictionary(pair => pair.Key, pair => pair.Value.Trim());
                attributeSummary = $"{specificationAttribute.Name} (#{specificationAttribute.Id})"
                    + (values.Any() ? ": " + string.Join(", ", values.Select(pair => $"{pair.Key} => {pair.Value}")) : string.Empty);
            }

            // A single defined unit is filled in when none was given; after that a unit is
            // required and must be one of the listed units, though any non-empty unit passes when
            // none are listed.
            if (attribute.HasUnit)
            {
                if (string.IsNullOrEmpty(map.Unit) && attribute.Units.Count == 1)
                    map.Unit = attribute.Units[0].Value;

                if (string.IsNullOrEmpty(map.Unit) || (attribute.Units.Any() && attribute.Units.All(unit => unit.Value != map.Unit)))
                {
                    errors.Add(string.Format(await GetTextAsync("Save.InvalidUnit"), attribute.Title + " (" + attribute.Name + ")"));
                    continue;
                }
            }
            else
                map.Unit = null;

            maps.Add((map, values));
            saved.Add(attribute.Name + " <= " + attributeSummary + (string.IsNullOrEmpty(map.Unit) ? string.Empty : " (" + map.Unit + ")"));
        }

        // One failing row aborts the whole save, so nothing is stored and all messages are joined
        // with spaces into one reply.
        if (errors.Any())
            return Json(new { success = false, message = string.Join(" ", errors) });

        // All accepted maps for the type are saved in one call; the log details list one line per
        // map, e.g. "color <= Color (#3)".
        await _attributeMapService.SaveAttributeMapsAsync(account.Id, productType, maps);
        await _logService.LogAsync(account, AmazonLogType.AttributeMap, AmazonLogLevel.Information,
            $"Saved Amazon attribute map for Product Type '{productType}' ({maps.Count} attributes)",
            saved.Any() ? string.Join(Environment.NewLine, saved) : null);

        return Json(new
        {
            success = true,
            message = string.Format(await GetTextAsync("Save"), maps.Count)
        });
    }

    /// <summary>
    /// Builds a listing preview without sending it to Amazon
    /// </summary>
    /// <param name="accountId">Account identifier</param>
    /// <param name="productType">Product Type name</param>
    /// <param name="sku">SKU for the preview</param>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Preview(int accountId, string productType, string sku, bool validate = false)
    {
        var model = new AttributeMapPreviewModel();
        var account = await _accountService.GetAccountByIdAsync(accountId);
        productType = NormalizeProductType(productType);
        // Bad filters and a missing SKU return the partial view with only an error, without
        // calling the manager.
        if (account == null || productType == null)
        {
            model.Error = await GetTextAsync("Preview.InvalidFilter");
            return PartialView(AmazonDefaults.AttributeMapPreviewViewPath, model);
        }

        if (string.IsNullOrWhiteSpace(sku))
        {
            model.Error = await GetTextAsync("Preview.SkuRequired");
            return PartialView(AmazonDefaults.AttributeMapPreviewViewPath, model);
        }

        // The manager builds the request for the trimmed SKU; validate is passed through
        // unchanged.
        var preview = await _amazonManager.PreviewListingAsync(account, productType, sku.Trim(), validate);
        // Fields are copied even when Error is set, so whatever the preview did build still
        // appears.
        model.Error = preview.Error;
        model.ProductType = productType;
        model.Notes = preview.Notes;
        if (preview.Product != null)
        {
            model.ProductId = preview.Product.Id;
            model.ProductName = preview.Product.Name;
            if (preview.Combination != null)
                model.CombinationText = await _productAttributeFormatter.FormatAttributesAsync(preview.Product, preview.Combination.AttributesXml);
        }

        if (preview.Listing != null)
        {
            model.SellerSku = preview.Listing.Sku;
            // Kind is chosen in this order: parent, then combination when CombinationId is
            // positive, otherwise simple.
            var kind = preview.Listing.IsParent ? "Kind.Parent" : preview.Listing.CombinationId > 0 ? "Kind.Combination" : "Kind.Simple";
            model.Kind = await _localizationService.GetResourceAsync(AmazonDefaults.ResourcePrefix + "Product." + kind);
            // A status is shown only when the listing already exists.
            if (preview.ListingExists)
                model.ListingStatus = await _localizationService.GetLocalizedEnumAsync(preview.Listing.Status);
        }

        model.LanguageName = preview.LanguageName;
        model.LanguageTag = preview.Data?.LanguageTag;
        if (preview.Request != null)
        {
            // The schema supplies only titles and required flags here; without it, rows show just
            // names and values.
            var schema = await _attributeMapService.GetProductTypeAsync(account.Id, productType);
            var attributes = (schema != null ? _attributeMapService.GetAttributes(schema) : new List<ProductTypeAttributeInfo>())
                .GroupBy(attribute => attribute.Name, StringComparer.InvariantCultureIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First(), StringComparer.InvariantCultureIgnoreCase);
            // One row per top-level property of the request's attributes; a null attributes object
            // gives no rows.
            var properties = preview.Request.Attributes?.Properties() ?? Enumerable.Empty<JProperty>();

            foreach (var property in properties)
            {
                // Names missing from the schema leave attribute null, so Title stays empty and
                // Required is false.
                attributes.TryGetValue(property.Name, out var attribute);
                var source = preview.Data?.Sources.TryGetValue(property.Name, out var value) == true ? value : null;
                // Mapped is true only when a mapped value exists for the name and deep-equals the
                // value in the final request.
                model.Rows.Add(new AttributeMapPreviewRowModel
                {
                    Name = property.Name,
                    Title = attribute?.Title,
                    Value = AmazonManager.FormatPreviewValue(property.Value),
                    Json = property.Value.ToString(Formatting.Indented),
                    Source = source,
                    Required = attribute?.IsRequired == true,
                    Mapped = preview.Data?.MappedAttributes.TryGetValue(property.Name, out var mapped) == true && JToken.DeepEquals(mapped, property.Value)
                });
            }

            // Uses the serializer settings of AmazonHttpClient so the shown JSON is formatted the
            // same way as that client's requests.
            model.RequestJson = JsonConvert.SerializeObject(preview.Request, Formatting.Indented, AmazonHttpClient.SerializerSettings);
        }

        model.MissingRequired = preview.MissingRequired;
        model.MissingConditional = preview.MissingConditional;
        if (preview.Data != null)
        {
            model.Warnings = preview.Data.Warnings;
            model.MappingNotes = preview.Data.MappingNotes;
        }
        model.Validated = preview.Validated;
        model.ValidationStatus = preview.ValidationStatus;
        model.ValidationError = preview.ValidationError;
        // A null issue list yields no issues; attribute names of an issue are joined with commas.
        foreach (var issue in preview.ValidationIssues ?? new List<ListingsIssue>())
        {
            model.Issues.Add(new AttributeMapPreviewIssueModel
            {
                Severity = issue.Severity,
                Code = issue.Code,
                Message = issue.Message,
                Attributes = issue.AttributeNames == null ? null : string.Join(", ", issue.AttributeNames)
            });
        }

        return PartialView(AmazonDefaults.AttributeMapPreviewViewPath, model);
    }

    #endregion
}
