using System;
using System.Linq;

namespace CALREFEN.Common.Utility
{
    /// <summary>
    /// Helpers on arrays that callers use as static methods.
    /// </summary>
    public static class ArrayExtensions
    {
        /// <summary>
        /// Reverses the elements of every inner array in place; the order of the inner arrays stays.
        /// </summary>
        public static void Reverse(double[][] arrays)
        {
            if (arrays == null)
            {
                return;
            }

            foreach (var array in arrays)
            {
                if (array != null)
                {
                    System.Array.Reverse(array);
                }
            }
        }

        /// <summary>
        /// A jagged array of rows arrays, each holding columns default elements.
        /// </summary>
        public static T[][] CreateArray<T>(int rows, int columns)
        {
            var result = new T[rows][];
            for (int i = 0; i < rows; i++)
            {
                result[i] = new T[columns];
            }

            return result;
        }

        /// <summary>
        /// A new array of the elements that match the predicate, in their order.
        /// </summary>
        public static T[] Where<T>(T[] array, Func<T, bool> predicate)
        {
            return array.Where(predicate).ToArray();
        }
    }
}
