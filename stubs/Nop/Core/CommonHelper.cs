// Stand-in for nopCommerce's Nop.Core.CommonHelper (the helpers the plugin calls).
namespace Nop.Core;

/// <summary>
/// Common helper
/// </summary>
public partial class CommonHelper
{
    /// <summary>
    /// Cuts a string to the maximum length, ending it with the postfix when cut
    /// </summary>
    public static string EnsureMaximumLength(string str, int maxLength, string postfix = null)
    {
        if (string.IsNullOrEmpty(str) || str.Length <= maxLength)
            return str;

        var pLen = postfix?.Length ?? 0;
        var result = str[..(maxLength - pLen)];
        return string.IsNullOrEmpty(postfix) ? result : result + postfix;
    }

    /// <summary>
    /// Generates a random digit code of the given length
    /// </summary>
    public static string GenerateRandomDigitCode(int length)
    {
        return string.Concat(Enumerable.Range(0, length).Select(_ => Random.Shared.Next(10).ToString()));
    }
}
