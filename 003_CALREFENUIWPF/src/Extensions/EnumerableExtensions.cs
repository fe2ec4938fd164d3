using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.UI.WPF.Extensions;

/// <summary>
/// Extensions for <see cref="IEnumerable{T}"/>
/// </summary>
internal static class EnumerableExtensions
{
    internal static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
    {
        // Null counts as empty; Any stops at the first element rather than walking the whole
        // sequence.
        return enumerable == null || !enumerable.Any();
    }

    /// <summary>
    /// The sequence followed by one more item, e.g. a change path extended by one segment.
    /// </summary>
    internal static IEnumerable<T> Concat<T>(this IEnumerable<T> enumerable, T item)
    {
        return enumerable.Append(item);
    }

    internal static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> enumerable) where T : class
    {
        return enumerable.Where(x => x != null);
    }
}
