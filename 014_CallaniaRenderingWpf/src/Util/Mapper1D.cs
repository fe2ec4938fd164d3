using System;
using System.Collections.Generic;
using System.Linq;

namespace Callania.Rendering.Wpf.Util;

/// <summary>
/// Maps a value from a 1D time range into a 1D value range.
/// Useful when drawing charts with two axes: Time x and Value y.
/// </summary>
public static class Mapper1D
{
    /// <summary>
    /// Maps an input value from a given source range into a target range.
    /// </summary>
    public static double Map(DateTime t, DoubleRange targetRange, TimeRange sourceRange) =>
        targetRange.Min + (((t.Ticks - sourceRange.Min.Ticks) * targetRange.Length) / sourceRange.Length.Ticks);

    /// <summary>
    /// Maps an input value from a given source range into a target range.
    /// </summary>
    public static float Map(DateTime t, FloatRange targetRange, TimeRange sourceRange) =>
        targetRange.Min + (((t.Ticks - sourceRange.Min.Ticks) * targetRange.Length) / sourceRange.Length.Ticks);

    /// <summary>
    /// Maps an input value from a given source range into a target range.
    /// </summary>
    /// <remarks>
    /// This function clips the given input range. Y value of two crossing points is returned to prevent unnecessary deformations.
    /// </remarks>
    public static double MapAndClip(DateTime t, DoubleRange targetRange, TimeRange sourceRange)
    {
        // Clamps to the target bounds. Values at or before Min map to targetRange.Min, and values
        // at or after Max map to targetRange.Max.
        if (t <= sourceRange.Min)
            return targetRange.Min;

        return t >= sourceRange.Max ? targetRange.Max : Map(t, targetRange, sourceRange);
    }

    /// <summary>
    /// Maps an input value from a given source range into a target range.
    /// </summary>
    /// <remarks>
    /// This function clips the given input range. Y value of two crossing points is returned to prevent unnecessary deformations.
    /// </remarks>
    public static float MapAndClip(DateTime t, FloatRange targetRange, TimeRange sourceRange)
    {
        // Clamps to the target bounds, the same as the double overload.
        if (t <= sourceRange.Min)
            return targetRange.Min;

        return t >= sourceRange.Max ? targetRange.Max : Map(t, targetRange, sourceRange);
    }

    /// <summary>
    /// Maps a list of values from a given source range into a target range.
    /// </summary>
    /// <remarks>
    /// This is useful when working with time ranges.
    /// </remarks>
    public static List<double>? MapAndClipRanges(IList<DateTime>? ranges, DoubleRange targetRange, TimeRange sourceRange, bool clipCompleteRangesOnly = true)
    {
        // Empty or null input returns null, not an empty list. Callers must handle null.
        if (ranges == null || ranges.Count == 0)
            return null;

        List<double> r = new();

        // ranges is read as consecutive (start, end) pairs, so an even count is expected. A pair
        // is mapped only if it overlaps sourceRange.
        if (clipCompleteRangesOnly)
        {
            // With clipping off, endpoints outside sourceRange map outside the target range.
            // Example: source 0 to 100 ticks, target [10,20], t = 25 gives 12.5.
            for (int i = 0, count = ranges.Count; i < count; i += 2)
                if (sourceRange.Intersects(new TimeRange(ranges[i], ranges[i + 1])))
                {
                    r.Add(Map(ranges[i], targetRange, sourceRange));
                    r.Add(Map(ranges[i + 1], targetRange, sourceRange));
                }
        }
        else
        {
            // Each endpoint is clamped into the target range, so a partly visible pair is cut at
            // the edge.
            for (int i = 0, count = ranges.Count; i < count; i += 2)
                if (sourceRange.Intersects(new TimeRange(ranges[i], ranges[i + 1])))
                {
                    r.Add(MapAndClip(ranges[i], targetRange, sourceRange));
                    r.Add(MapAndClip(ranges[i + 1], targetRange, sourceRange));
                }
        }

        // Null also signals that no pair overlapped sourceRange.
        return r.Count > 0 ? r : null;
    }

    /// <summary>
    /// Maps a list of values from a given source range into a target range.
    /// </summary>
    /// <remarks>
    /// This is useful when working with time ranges.
    /// </remarks>
    public static List<float>? MapAndClipRanges(IList<DateTime>? ranges, FloatRange targetRange, TimeRange sourceRange, bool clipCompleteRangesOnly = true)
    {
        // Empty or null input returns null, not an empty list.
        if (ranges == null || ranges.Count == 0)
            return null;

        List<float> r = new();

        // ranges is read as consecutive (start, end) pairs. A pair is mapped only if it overlaps
        // sourceRange.
        if (clipCompleteRangesOnly)
        {
            for (int i = 0, count = ranges.Count; i < count; i += 2)
                if (sourceRange.Intersects(new TimeRange(ranges[i], ranges[i + 1])))
                {
                    r.Add(Map(ranges[i], targetRange, sourceRange));
                    r.Add(Map(ranges[i + 1], targetRange, sourceRange));
                }
        }
        else
        {
            for (int i = 0, count = ranges.Count; i < count; i += 2)
                if (sourceRange.Intersects(new TimeRange(ranges[i], ranges[i + 1])))
                {
                    r.Add(MapAndClip(ranges[i], targetRange, sourceRange));
                    r.Add(MapAndClip(ranges[i + 1], targetRange, sourceRange));
                }
        }

        // Null also signals that no pair overlapped sourceRange.
        return r.Count > 0 ? r : null;
    }

    /// <summary>
    /// Alters the passed list of values by increasing or decreasing them by a given magnitude.
    /// </summary>
    /// <param name="ranges">Values to be inflated.</param>
    /// <param name="size">Magnitude of value alteration (inflation or deflation).</param>
    /// <param name="minLength">Minimal length the two values should keep after the alteration.</param>
    /// <returns>Values from <paramref name="ranges"/> input list.</returns>
    public static IList<double>? InflateRangesInplace(IList<double>? ranges, double size, double minLength = 0d)
    {
        if (ranges is null)
            return null;

        if (minLength < 0d)
            throw new ArgumentOutOfRangeException(nameof(minLength), minLength, "Must be greater or equal 0");

        // Each pair grows by size on both ends unless its length is below minLength - 2*size.
        // Example: size 2, minLength 10 gives 6, so 0..8 becomes -2..10, while 0..4 is centred to
        // -3..7.
        double minLengthSize = (size * -2d) + minLength;
        double halfMinLength = minLength / 2d;

        for (int i = 0, count = ranges.Count; i < count; i += 2)
        {
            double rangeMin = ranges[i];
            double rangeMax = ranges[i + 1];

            double newMin;
            double newMax;

            // Pairs are (start, end) and may run in either direction. The direction is preserved.
            if (rangeMin < rangeMax)
            {
                if (rangeMax - rangeMin >= minLengthSize)
                {
                    newMin = rangeMin - size;
                    newMax = rangeMax + size;
                }
                else
                {
                    double mid = (rangeMin + rangeMax) / 2.0;
                    newMin = mid - halfMinLength;
                    newMax = mid + halfMinLength;
                }
            }
            else if (rangeMax < rangeMin) //Backward
            {
                // For backward pairs, start grows upward and end grows downward, so the pair
                // widens without flipping.
                if (rangeMin - rangeMax >= minLengthSize)
                {
                    newMax = rangeMax - size;
                    newMin = rangeMin + size;
                }
                else
                {
                    double mid = (rangeMin + rangeMax) / 2.0;
                    newMax = mid - halfMinLength;
                    newMin = mid + halfMinLength;
                }
            }
            else
            {
                // Pairs with equal values are left unchanged. They have no direction to inflate
                // along.
                continue;
            }

            // The list is modified in place and the same instance is returned.
            ranges[i] = newMin;
            ranges[i + 1] = newMax;
        }

        return ranges;
    }

    /// <summary>
    /// Alters the passed list of values by increasing or decreasing them by a given magnitude.
    /// </summary>
    /// <param name="ranges">Values to be inflated.</param>
    /// <param name="size">Magnitude of value alteration (inflation or deflation).</param>
    /// <param name="minLength">Minimal length the two values should keep after the alteration.</param>
    public static IList<float>? InflateRangesInplace(IList<float>? ranges, float size, float minLength = 0)
    {
        if (ranges is null)
            return null;

        if (minLength < 0)
            throw new ArgumentOutOfRangeException(nameof(minLength), minLength, "Must be greater or equal 0");

        // This is the float twin of the double overload, using the same threshold minLength -
        // 2*size.
        float minLengthSize = (size * -2) + minLength;
        float halfMinLength = minLength / 2f;

        for (int i = 0, count = ranges.Count; i < count; i += 2)
        {
            float rangeMin = ranges[i];
            float rangeMax = ranges[i + 1];

            float newMin;
            float newMax;

            if (rangeMin < rangeMax) //Forward
            {
                if (rangeMax - rangeMin >= minLengthSize)
                {
                    newMin = rangeMin - size;
                    newMax = rangeMax + size;
                }
                else
                {
                    // The midpoint is computed in double so that adding two floats does not round
                    // before halving.
                    double mid = (rangeMin + rangeMax) / 2.0;
                    newMin = (float)mid - halfMinLength;
                    newMax = (float)mid + halfMinLength;
                }
            }
            else if (rangeMax < rangeMin) //Backward
            {
                if (rangeMin - rangeMax >= minLengthSize)
                {
                    newMax = rangeMax - size;
                    newMin = rangeMin + size;
                }
                else
                {
                    double mid = (rangeMin + rangeMax) / 2.0;
                    newMax = (float)mid - halfMinLength;
                    newMin = (float)mid + halfMinLength;
                }
            }
            else
            {
                // Pairs with equal values are left unchanged.
                continue;
            }

            // The list is modified in place.
            ranges[i] = newMin;
            ranges[i + 1] = newMax;
        }

        return ranges;
    }
}
