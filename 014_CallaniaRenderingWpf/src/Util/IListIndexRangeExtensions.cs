using System;
using System.Collections.Generic;
using System.Linq;

namespace Callania.Rendering.Wpf.Util;

/// <summary>
/// Finds indices of values in a monotone increasing or decreasing list.
/// </summary>
public static class IListIndexRangeExtensions
{
    /// <summary>
    /// Finds clipping bounds within sorted list.
    /// </summary>
    /// <param name="m">A sorted values list.</param>
    /// <param name="range">Clipping bounds.</param>
    /// <returns>Calculated index range in IList <paramref name="m"/></returns>
    public static IndexRange GetIndexRange(this IList<DateTime> m, TimeRange range)
    {
        if (m == null || m.Count == 0)
            return IndexRange.Empty;

        int fromIndex = 0;
        // The list is assumed monotone. Only the first and last elements are used to choose the
        // direction and to reject lists that lie wholly outside the range.
        int toIndex = m.Count - 1; //to the last value; we cannot leave the index higher than the last element in the list

        DateTime fromValue = m[0]; //first value
        DateTime toValue = m[toIndex]; //last value;

        // A descending list gives a backward IndexRange (to, from]. With m = 5,4,3,2,1 and range
        // [2,4], the result is (3,0), which covers indices 1 to 3.
        if (fromValue > toValue) //backward iteration
        {
            //Clip maximum first indices
            if (toValue > range.Max || fromValue < range.Min)
                return IndexRange.Empty;

            // This finds the first index whose value is <= range.Max. The search runs only when
            // the first value lies past Max.
            if (fromValue > range.Max) //right bound check
            {
                //binary search
                int minIndex = fromIndex;
                int maxIndex = toIndex;
                while (maxIndex > minIndex)
                {
                    // The floor midpoint goes with minIndex = candidate + 1, so the window always
                    // shrinks and the loop ends.
                    int candidateIndex = (minIndex + maxIndex) / 2; // use floor value
                    DateTime candidateValue = m[candidateIndex];

                    if (candidateValue > range.Max)
                    {
                        minIndex = candidateIndex + 1;
                    }

                    else
                        maxIndex = candidateValue >= range.Max ? candidateIndex : candidateIndex - 1;
                }

                // The loop can stop on the last element above Max. In that case the start index
                // steps one past it.
                fromIndex = m[minIndex] <= range.Max ? minIndex : minIndex + 1;
            }

            // This finds the last index whose value is >= range.Min. The search starts at
            // fromIndex because the answer cannot lie before it.
            if (toValue < range.Min) //left bound check
            {
                //binary search
                int minIndex = fromIndex;
                int maxIndex = toIndex;
                while (maxIndex > minIndex)
                {
                    // The ceiling midpoint is needed because one branch sets minIndex = candidate.
                    // With a floor midpoint a two-element window could stop shrinking.
                    int candidateIndex = (minIndex + maxIndex + 1) / 2; // use ceiling value
                    DateTime candidateValue = m[candidateIndex];

                    if (candidateValue > range.Min)
                    {
                        minIndex = candidateIndex + 1;
                    }
                    else if (candidateValue < range.Min) // too low
                    {
                        maxIndex = candidateIndex - 1;
                    }
                    else //found -> Stop iteration
                    {
                        minIndex = candidateIndex;
                    }
                }

                toIndex = m[maxIndex] >= range.Min ? maxIndex : maxIndex - 1;
            }

            // The exclusive end is fromIndex - 1, so MinIndex (ToIndex + 1) gives back fromIndex.
            return new IndexRange(toIndex, fromIndex - 1);
        }

        // Ascending case: the result is empty when every value lies above Max or below Min.
        if (fromValue > range.Max || toValue < range.Min)
            return IndexRange.Empty;

        // This finds the first index whose value is >= range.Min.
        if (fromValue < range.Min) //left bound check
        {
            //binary search
            int minIndex = fromIndex;
            int maxIndex = toIndex;
            while (maxIndex > minIndex)
            {
                // The floor midpoint goes with minIndex = candidate + 1, so the loop always ends.
                int candidateIndex = (minIndex + maxIndex) / 2; //use floor value
                DateTime candidateValue = m[candidateIndex];

                if (candidateValue < range.Min)
                {
                    minIndex = candidateIndex + 1;
                }

                else
                    maxIndex = candidateValue <= range.Min ? candidateIndex : candidateIndex - 1;
            }

            // If the search stops on a value below Min, the start index moves one past it.
            fromIndex = m[minIndex] >= range.Min ? minIndex : minIndex + 1;
        }

        // This finds the last index whose value is <= range.Max, searching only from fromIndex
        // onward.
        if (toValue > range.Max) //right bound check
        {
            //binary search
            int minIndex = fromIndex;
            int maxIndex = toIndex;
            while (maxIndex > minIndex)
            {
                // The ceiling midpoint is needed because of minIndex = candidate. A floor midpoint
                // would repeat a two-element window forever.
                int candidateIndex = (minIndex + maxIndex + 1) / 2; //use ceiling value
                DateTime candidateValue = m[candidateIndex];

                if (candidateValue < range.Max) //Too low
                {
                    minIndex = candidateIndex + 1;
                }
                else if (candidateValue > range.Max) //too high
                {
                    maxIndex = candidateIndex - 1;
                }
                else
                {
                    minIndex = candidateIndex;
                }
            }

            toIndex = m[maxIndex] <= range.Max ? maxIndex : maxIndex - 1;
        }

        // The end is exclusive. With m = 1,2,3,4,5 and range [2,4], the result is (1,4), which
        // covers indices 1 to 3.
        return new IndexRange(fromIndex, toIndex + 1);
    }

    /// <summary>
    /// Finds clipping bounds within sorted list.
    /// </summary>
    /// <param name="m">A sorted values list.</param>
    /// <param name="range">Clipping bounds.</param>
    /// <returns>Calculated index range in IList <paramref name="m"/></returns>
    public static IndexRange GetIndexRange(this IList<double> m, DoubleRange range)
    {
        if (m == null || m.Count == 0)
            return IndexRange.Empty;

        int fromIndex = 0;
        int toIndex = m.Count - 1; //to the last value; we cannot leave the index higher than the last element in the list

        double fromValue = m[0]; //first value
        double toValue = m[toIndex]; //last value;

        // A descending list gives a backward IndexRange (to, from]. With m = 5,4,3,2,1 and range
        // [2,4], the result is (3,0).
        if (fromValue > toValue) //backward iteration
        {
            //Clip maximum first indices
            if (toValue > range.Max || fromValue < range.Min)
                return IndexRange.Empty;

            // This finds the first index whose value is <= range.Max. The search runs only when
            // the first value lies past Max.
            if (fromValue > range.Max) //right bound check
            {
                //binary search
                int minIndex = fromIndex;
                int maxIndex = toIndex;
                while (maxIndex > minIndex)
                {
                    // The floor midpoint goes with minIndex = candidate + 1, so the loop always
                    // ends.
                    int candidateIndex = (minIndex + maxIndex) / 2; // use floor value
                    double candidateValue = m[candidateIndex];

                    if (candidateValue > range.Max)
                    {
                        minIndex = candidateIndex + 1;
                    }

                    else
                        maxIndex = candidateValue >= range.Max ? candidateIndex : candidateIndex - 1;
                }

                fromIndex = m[minIndex] <= range.Max ? minIndex : minIndex + 1;
            }

            // This finds the last index whose value is >= range.Min, starting from fromIndex.
            if (toValue < range.Min) //left bound check
            {
                //binary search
                int minIndex = fromIndex;
                int maxIndex = toIndex;
                while (maxIndex > minIndex)
                {
                    // The ceiling midpoint is needed because one branch sets minIndex = candidate.
                    // A floor midpoint could loop forever.
                    int candidateIndex = (minIndex + maxIndex + 1) / 2; // use ceiling value
                    double candidateValue = m[candidateIndex];

                    if (candidateValue > range.Min)
                    {
                        minIndex = candidateIndex + 1;
                    }
                    else if (candidateValue < range.Min) // too low
                    {
                        maxIndex = candidateIndex - 1;
                    }
                    else //found -> Stop iteration
                    {
                        minIndex = candidateIndex;
                    }
                }

                toIndex = m[maxIndex] >= range.Min ? maxIndex : maxIndex - 1;
            }

            // The backward range excludes fromIndex - 1, so MinIndex gives back fromIndex.
            return new IndexRange(toIndex, fromIndex - 1);
        }

        // The result is empty when the whole ascending list lies above Max or below Min.
        if (fromValue > range.Max || toValue < range.Min)
            return IndexRange.Empty;

        if (fromValue < range.Min) //left bound check
        {
            //binary search
            int minIndex = fromIndex;
            int maxIndex = toIndex;
            while (maxIndex > minIndex)
            {
                // The floor midpoint pairs with the +1 step, so the loop always ends.
                int candidateIndex = (minIndex + maxIndex) / 2; //use floor value
                double candidateValue = m[candidateIndex];

                if (candidateValue < range.Min)
                {
                    minIndex = candidateIndex + 1;
                }

                else
                    maxIndex = candidateValue <= range.Min ? candidateIndex : candidateIndex - 1;
            }

            // If the search stops on a value below Min, the start index moves one past it.
            fromIndex = m[minIndex] >= range.Min ? minIndex : minIndex + 1;
        }

        if (toValue > range.Max) //right bound check
        {
            //binary search
            int minIndex = fromIndex;
            int maxIndex = toIndex;
            while (maxIndex > minIndex)
            {
                // The ceiling midpoint pairs with minIndex = candidate.
                int candidateIndex = (minIndex + maxIndex + 1) / 2; //use ceiling value
                double candidateValue = m[candidateIndex];

                if (candidateValue < range.Max) //Too low
                {
                    minIndex = candidateIndex + 1;
                }
                else if (candidateValue > range.Max) //too high
                {
                    maxIndex = candidateIndex - 1;
                }
                else
                {
                    minIndex = candidateIndex;
                }
            }

            toIndex = m[maxIndex] <= range.Max ? maxIndex : maxIndex - 1;
        }

        // The end is exclusive, so the pair covers indices fromIndex through toIndex.
        return new IndexRange(fromIndex, toIndex + 1);
    }

    /// <summary>
    /// Finds clipping bounds within sorted list.
    /// </summary>
    /// <param name="m">A sorted values list.</param>
    /// <param name="range">Clipping bounds.</param>
    /// <returns>Calculated index range in IList <paramref name="m"/></returns>
    public static IndexRange GetIndexRange(this IList<float> m, FloatRange range)
    {
        if (m == null || m.Count == 0)
            return IndexRange.Empty;

        int fromIndex = 0;
        int toIndex = m.Count - 1; //to the last value; we cannot leave the index higher than the last element in the list

        float fromValue = m[0]; //first value
        float toValue = m[toIndex]; //last value;

        // A descending list gives a backward IndexRange, with the same rules as the DateTime
        // overload.
        if (fromValue > toValue) //backward iteration
        {
            //Clip maximum first indices
            if (toValue > range.Max || fromValue < range.Min)
                return IndexRange.Empty;

            if (fromValue > range.Max) //right bound check
            {
                //binary search
                int minIndex = fromIndex;
                int maxIndex = toIndex;
                while (maxIndex > minIndex)
                {
                    // The floor midpoint pairs with the +1 step, so the loop always ends.
                    int candidateIndex = (minIndex + maxIndex) / 2; // use floor value
                    float candidateValue = m[candidateIndex];

                    if (candidateValue > range.Max)
                    {
                        minIndex = candidateIndex + 1;
                    }

                    else
                        maxIndex = candidateValue >= range.Max ? candidateIndex : candidateIndex - 1;
                }

                fromIndex = m[minIndex] <= range.Max ? minIndex : minIndex + 1;
            }

            if (toValue < range.Min) //left bound check
            {
                //binary search
                int minIndex = fromIndex;
                int maxIndex = toIndex;
                while (maxIndex > minIndex)
                {
                    // The ceiling midpoint pairs with minIndex = candidate.
                    int candidateIndex = (minIndex + maxIndex + 1) / 2; // use ceiling value
                    float candidateValue = m[candidateIndex];

                    if (candidateValue > range.Min)
                    {
                        minIndex = candidateIndex + 1;
                    }
                    else if (candidateValue < range.Min) // too low
                    {
                        maxIndex = candidateIndex - 1;
                    }
                    else //found -> Stop iteration
                    {
                        minIndex = candidateIndex;
                    }
                }

                toIndex = m[maxIndex] >= range.Min ? maxIndex : maxIndex - 1;
            }

            // The backward range excludes fromIndex - 1.
            return new IndexRange(toIndex, fromIndex - 1);
        }

        if (fromValue > range.Max || toValue < range.Min)
            return IndexRange.Empty;

        if (fromValue < range.Min) //left bound check
        {
            //binary search
            int minIndex = fromIndex;
            int maxIndex = toIndex;
            while (maxIndex > minIndex)
            {
                // The floor midpoint pairs with the +1 step, so the loop always ends.
                int candidateIndex = (minIndex + maxIndex) / 2; //use floor value
                float candidateValue = m[candidateIndex];

                if (candidateValue < range.Min)
                {
                    minIndex = candidateIndex + 1;
                }

                else
                    maxIndex = candidateValue <= range.Min ? candidateIndex : candidateIndex - 1;
            }

            fromIndex = m[minIndex] >= range.Min ? minIndex : minIndex + 1;
        }

        if (toValue > range.Max) //right bound check
        {
            //binary search
            int minIndex = fromIndex;
            int maxIndex = toIndex;
            while (maxIndex > minIndex)
            {
                // The ceiling midpoint pairs with minIndex = candidate.
                int candidateIndex = (minIndex + maxIndex + 1) / 2; //use ceiling value
                float candidateValue = m[candidateIndex];

                if (candidateValue < range.Max) //Too low
                {
                    minIndex = candidateIndex + 1;
                }
                else if (candidateValue > range.Max) //too high
                {
                    maxIndex = candidateIndex - 1;
                }
                else
                {
                    minIndex = candidateIndex;
                }
            }

            toIndex = m[maxIndex] <= range.Max ? maxIndex : maxIndex - 1;
        }

        // The end is exclusive, so the pair covers indices fromIndex through toIndex.
        return new IndexRange(fromIndex, toIndex + 1);
    }
}
