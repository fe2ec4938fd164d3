/*
 * Builds new arrays with one element appended, one element inserted at an index, or several
 * elements removed by index, leaving the input array unchanged.
 */
using System;
using System.Collections.Generic;

namespace CALREFEN.Common.Utility
{
    public static class ArrayModifier
    {
        public static TElement[] AddElement<TElement>(TElement[] target, TElement element)
        {
            var result = new TElement[target.Length + 1];
            target.CopyTo(result, 0);
            result.SetValue(element, target.Length);
            return result;
        }

        public static TElement[] InsertElement<TElement>(TElement[] target, TElement element, int idx)
        {
            var result = new TElement[target.Length + 1];

            var iResult = 0;

            for (var i = 0; i < target.Length; i++)
            {
                // At the insert position the element takes slot i and the original shifts one
                // place right: target [a,b,c] with idx 1 gives [a,x,b,c].
                if (i == idx)
                {
                    iResult++;
                    result[i] = element;
                }
                result[iResult] = target[i];
                iResult++;
            }

            // Inserting at the end never meets i == idx inside the loop, so the last slot is
            // filled here.
            if (idx == target.Length)
            {
                result[idx] = element;
            }

            return result;
        }

        public static TElement[] RemoveElements<TElement>(TElement[] target, int[] indexes)
        {
            // The size drops by one for each entry in indexes, and their order does not matter:
            // [a,b,c,d] with indexes [3,0] gives [b,c].
            var result = new TElement[target.Length - indexes.Length];

            int iResult = 0;
            var removedIndexes = new List<int>();
            for (int i = 0; i < target.Length; i++)
            {
                if (IsRemove(indexes, i, removedIndexes))
                {
                    removedIndexes.Add(i);
                }
                else
                {
                    result.SetValue(target.GetValue(i), iResult++);
                }
            }
            return result;
        }

        private static bool IsRemove(IEnumerable<int> indexes, int i, ICollection <int> removedList)
        {
            foreach (var iRemove in indexes)
            {
                if (i == iRemove && !removedList.Contains(i))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
