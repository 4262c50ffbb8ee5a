// Stand-in for nopCommerce Nop.Web.Framework.Mvc.ModelBinding NopResourceDisplayNameAttribute and NoTrimAttribute.
using System.ComponentModel;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace Nop.Web.Framework.Mvc.ModelBinding;

/// <summary>
/// Display name taken from a locale resource
/// </summary>
public partial class NopResourceDisplayNameAttribute : DisplayNameAttribute
{
    public NopResourceDisplayNameAttribute(string resourceKey) : base(resourceKey)
    {
        ResourceKey = resourceKey;
    }

    public string ResourceKey { get; }

    public override string DisplayName =>
        EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync(ResourceKey).GetAwaiter().GetResult();
}

/// <summary>
/// Marks a property whose value the binder must not trim
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public partial class NoTrimAttribute : Attribute
{
}
