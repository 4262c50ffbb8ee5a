// Stand-in for the SelectAwait extension nopCommerce code calls on lists (System.Linq).
namespace System.Linq;

/// <summary>
/// Async projection of a sequence
/// </summary>
public static partial class AsyncIEnumerableExtensions
{
    public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, ValueTask<TResult>> selector)
    {
        foreach (var item in source)
            yield return await selector(item);
    }
}
