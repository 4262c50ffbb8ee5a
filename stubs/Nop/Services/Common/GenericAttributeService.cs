// Stand-in for nopCommerce's Nop.Services.Common.IGenericAttributeService / GenericAttributeService (in memory, over IRepository).
using System.ComponentModel;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Data;

namespace Nop.Services.Common;

/// <summary>
/// Generic attribute service
/// </summary>
public partial interface IGenericAttributeService
{
    Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default);
    Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0);
}

/// <summary>
/// Keeps attributes as GenericAttribute rows keyed by the entity's type name and Id
/// </summary>
public partial class GenericAttributeService : IGenericAttributeService
{
    protected readonly IRepository<GenericAttribute> _genericAttributeRepository;

    public GenericAttributeService(IRepository<GenericAttribute> genericAttributeRepository)
    {
        _genericAttributeRepository = genericAttributeRepository;
    }

    /// <summary>
    /// A null entity fails here with a NullReferenceException, unlike nopCommerce's
    /// GenericAttributeService, which throws ArgumentNullException before any lookup.
    /// </summary>
    protected virtual GenericAttribute GetRow(BaseEntity entity, string key, int storeId)
    {
        var keyGroup = entity.GetType().Name;
        return _genericAttributeRepository.Table.FirstOrDefault(ga => ga.EntityId == entity.Id && ga.KeyGroup == keyGroup
            && ga.StoreId == storeId && string.Equals(ga.Key, key, StringComparison.InvariantCultureIgnoreCase));
    }

    public virtual Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default)
    {
        var row = GetRow(entity, key, storeId);
        return Task.FromResult(string.IsNullOrEmpty(row?.Value) ? defaultValue
            : (TPropType)TypeDescriptor.GetConverter(typeof(TPropType)).ConvertFromInvariantString(row.Value));
    }

    /// <summary>
    /// Saves the value; an empty value deletes the attribute
    /// </summary>
    public virtual async Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0)
    {
        var text = value == null ? null : TypeDescriptor.GetConverter(typeof(TPropType)).ConvertToInvariantString(value);
        var row = GetRow(entity, key, storeId);
        if (row != null && string.IsNullOrWhiteSpace(text))
            await _genericAttributeRepository.DeleteAsync(row);
        else if (row != null)
        {
            row.Value = text;
            row.CreatedOrUpdatedDateUTC = DateTime.UtcNow;
            await _genericAttributeRepository.UpdateAsync(row);
        }
        else if (!string.IsNullOrWhiteSpace(text))
            await _genericAttributeRepository.InsertAsync(new GenericAttribute
            {
                EntityId = entity.Id,
                KeyGroup = entity.GetType().Name,
                Key = key,
                Value = text,
                StoreId = storeId,
                CreatedOrUpdatedDateUTC = DateTime.UtcNow
            });
    }
}
