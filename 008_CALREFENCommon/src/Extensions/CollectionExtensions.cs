using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Common.Extensions
{
    /// <summary>
    /// Extension methods for collections.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds every item of items to the collection.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }

        /// <summary>
        /// Removes every item of items from the collection.
        /// </summary>
        public static void RemoveRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Remove(item);
        }

        /// <summary>
        /// Runs action on every item, in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        /// <summary>
        /// True when the sequence is null or holds no item.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        /// <summary>
        /// The items in ascending order of their default comparer.
        /// </summary>
        public static IEnumerable<T> Sort<T>(this IEnumerable<T> items)
        {
            return items.OrderBy(item => item);
        }

        /// <summary>
        /// Sets every element of the array, of any rank, back to its default value (null, 0).
        /// </summary>
        public static void InitArray(this Array array)
        {
            Array.Clear(array, 0, array.Length);
        }
    }
}
