using System.Collections.Generic;

namespace CALREFEN.Common
{
    /// <summary>
    ///     Extension methods for an IEnumerable&lt;AnnotatedValue&gt;
    /// </summary>
    public static class AnnotatedValueExtensions
    {
        /// <summary>
        ///     Prepend a value to the AnnotatedValue collection.
        /// </summary>
        /// <param name="annotatedValues">AnnotatedValue collection we're working on.</param>
        /// <param name="nullValueDisplayName">The string to be shown as first item in the list.</param>
        /// <returns>IEnumerable&lt;T&gt; with null value prepended.</returns>
        public static IEnumerable<AnnotatedValue> PrependNullValue(
            this IEnumerable<AnnotatedValue> annotatedValues, string nullValueDisplayName = null)
        {
            // Runs lazily, so nothing happens until enumeration. The null entry always comes
            // first, so the result never has fewer than one item.
            yield return new AnnotatedValue(null, nullValueDisplayName);
            // A null source yields only the null entry instead of throwing.
            if (annotatedValues != null)
            {
                foreach (var entry in annotatedValues)
                {
                    yield return entry;
                }
            }
        }
    }
}
