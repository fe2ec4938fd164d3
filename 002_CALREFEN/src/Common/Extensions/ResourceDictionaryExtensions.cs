using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace CALREFEN.Common.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="ResourceDictionary"/>.
    /// </summary>
    public static class ResourceDictionaryExtensions
    {
        /// <summary>
        /// The entries in the order a resource lookup sees them: the dictionary's own entries first,
        /// then those of its merged dictionaries from the last merged to the first, each in the same order.
        /// A key may come more than once; its first occurrence is the one that wins.
        /// </summary>
        public static IEnumerable<DictionaryEntry> EnumerateInDescendingPriority(this ResourceDictionary dictionary)
        {
            foreach (DictionaryEntry entry in dictionary)
            {
                yield return entry;
            }

            foreach (var merged in dictionary.MergedDictionaries.Reverse())
            {
                foreach (var entry in merged.EnumerateInDescendingPriority())
                {
                    yield return entry;
                }
            }
        }
    }
}
