// Stand-in for nopCommerce Nop.Web.Framework.Validators (BaseNopValidator and the rule extensions).
using FluentValidation;

namespace Nop.Web.Framework.Validators;

/// <summary>
/// Base validator
/// </summary>
public abstract partial class BaseNopValidator<TModel> : AbstractValidator<TModel>
{
}

/// <summary>
/// Validator rule extensions
/// </summary>
public static partial class ValidatorExtensions
{
    /// <summary>
    /// Set the message from a locale resource lookup
    /// </summary>
    public static IRuleBuilderOptions<T, TProperty> WithMessageAwait<T, TProperty>(this IRuleBuilderOptions<T, TProperty> rule, Task<string> errorMessage)
    {
        return rule.WithMessage(errorMessage.GetAwaiter().GetResult());
    }

    /// <summary>
    /// Check an email address
    /// </summary>
    public static IRuleBuilderOptions<TModel, string> IsEmailAddress<TModel>(this IRuleBuilder<TModel, string> ruleBuilder)
    {
        return ruleBuilder.EmailAddress();
    }
}
