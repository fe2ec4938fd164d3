using System;
using System.Collections.Generic;

namespace Callania.Rendering.Wpf.Util
{
    public static class Resampler1D
    {
        /// <summary>
        /// Re-samples sorted event times to continuous equidistant samples within given range by keeping events with first-event-time-occurence policy. Only used for scatter plot downsampling
        /// </summary>            
        /// <param name="numMaxSamples">Number of max samples</param>
        /// <param name="targetRange">Target double range of samples</param>
        /// <param name="eventTimes">List of events (times)</param>
        /// <param name="sourceRange">Range to use for resampling (probably sourceRange of X Axis)</param>
        /// <param name="xOffsetFactor">Offset of X value from start of sampling interval (0.5 = center of interval)</param>
        /// <returns>Sorted list of resampled event times to be continuously spaced</returns>
        public static List<double> ResampleSortedEventTimesToEquidistant(int numMaxSamples, DoubleRange targetRange, IList<DateTime> eventTimes, TimeRange sourceRange, double xOffsetFactor = 0.49)
        {
            // Null input, empty input and a zero sample count all return null rather than an empty
            // list, so callers must check for null; a negative count is rejected just below.
            if (eventTimes == null || eventTimes.Count == 0 || numMaxSamples == 0)
                return null;
            if (numMaxSamples < 0)
                throw new ArgumentOutOfRangeException(nameof(numMaxSamples), numMaxSamples, @"Must be greater or equal 0");
            // Only the events that fall inside sourceRange are walked; the index range's increment
            // may be +1 or -1, so the loop compares against ToIndex with != rather than <.
            IndexRange sourceIndexRange = eventTimes.GetIndexRange(sourceRange);
            if (sourceIndexRange.IsEmpty)
                return null;
            long xStart = sourceRange.Min.Ticks;
            long xEnd = sourceRange.Max.Ticks;
            // Source ticks per sample bucket. Max(1, ...) keeps a zero-length range from making
            // every bucket width 0, which would divide by zero; e.g. a 1000-tick range with 10
            // samples gives 100 ticks per bucket.
            double xSampleDelta = Math.Max(1, sourceRange.Length.Ticks) / (double)numMaxSamples;
            // Width of one bucket on the target axis; with a target length of 200 and 10 samples
            // each bucket is 20 units wide.
            double xTargetSampleDelta = targetRange.Length / (double)numMaxSamples;
            // The capacity is capped at numMaxSamples because at most one output value is produced
            // per bucket.
            List<double> result = new List<double>(Math.Min(sourceIndexRange.Count, numMaxSamples));
            int srcStart = sourceIndexRange.FromIndex;
            int srcEnd = sourceIndexRange.ToIndex;
            int srcInc = sourceIndexRange.Increment;
            while (srcStart != srcEnd)
            {
                DateTime xValue = eventTimes[srcStart];
                long ticks = xValue.Ticks;
                // Bucket of the current event. The clamp puts an event at exactly Max into the
                // last bucket instead of index numMaxSamples; e.g. ticks - xStart = 1000 with
                // delta 100 gives 10, which is clamped to 9.
                int sampleIndex = Math.Min(numMaxSamples - 1, (int) Math.Floor((ticks - xStart) / xSampleDelta));
                // Output is the bucket start plus xOffsetFactor of a bucket width; with Min 0,
                // width 20, bucket 3 and factor 0.49 this gives 69.8. Only the first event in a
                // bucket produces a value.
                result.Add(targetRange.Min + xTargetSampleDelta * (sampleIndex + xOffsetFactor));
                // End tick of the current bucket, capped at the range end so the last bucket never
                // reaches past Max.
                double nextEventSampleCutOff = Math.Min(xEnd, xStart + xSampleDelta * (sampleIndex + 1));
                // Skips the following events that fall in the same bucket; the loop stops at the
                // element before srcEnd so the step below can still land on srcEnd and end the
                // outer loop.
                while (srcStart + srcInc != srcEnd)
                {
                    xValue = eventTimes[srcStart + srcInc];
                    if (xValue.Ticks >= nextEventSampleCutOff) 
                        break;
                    srcStart += srcInc;
                }
                // Moves to the first event of the next non-empty bucket, or onto srcEnd when no
                // events are left.
                srcStart += srcInc;
            }
            return result;
        }

        /// <summary>
        /// Re-samples sorted event times to continuous equidistant samples within given range by keeping events with first-event-time-occurence policy. Only used for scatter plot downsampling
        /// </summary>            
        /// <param name="numMaxSamples">Number of max samples</param>
        /// <param name="targetRange">Target float range of samples</param>
        /// <param name="eventTimes">List of events (times)</param>
        /// <param name="sourceRange">Range to use for resampling (probably sourceRange of X Axis)</param>
        /// <param name="xOffsetFactor">Offset of X value from start of sampling interval (0.5 = center of interval)</param>
        /// <returns>Sorted list of resampled event times to be continuously spaced</returns>
        public static List<float> ResampleSortedEventTimesToEquidistant(int numMaxSamples, FloatRange targetRange, IList<DateTime> eventTimes, TimeRange sourceRange, float xOffsetFactor = 0.49f)
        {            
            // Same behavior as the double overload: null, empty or zero-sample input returns null,
            // not an empty list.
            if (eventTimes == null || eventTimes.Count == 0 || numMaxSamples == 0)
                return null;
            if (numMaxSamples < 0)
                throw new ArgumentOutOfRangeException(nameof(numMaxSamples), numMaxSamples, @"Must be greater or equal 0");
            IndexRange sourceIndexRange = eventTimes.GetIndexRange(sourceRange);
            if (sourceIndexRange.IsEmpty)
                return null;
            long xStart = sourceRange.Min.Ticks;
            long xEnd = sourceRange.Max.Ticks;
            // The bucket width stays in double even in this float overload, because tick counts
            // are too large for float precision.
            double xSampleDelta = Math.Max(1, sourceRange.Length.Ticks) / (double)numMaxSamples;
            float xTargetSampleDelta = targetRange.Length / numMaxSamples;
            List<float> result = new List<float>(Math.Min(sourceIndexRange.Count, numMaxSamples));
            int srcStart = sourceIndexRange.FromIndex;
            int srcEnd = sourceIndexRange.ToIndex;
            int srcInc = sourceIndexRange.Increment;
            while (srcStart != srcEnd)
            {
                DateTime xValue = eventTimes[srcStart];
                long ticks = xValue.Ticks;
                // Clamps an event at exactly Max into the last bucket, as in the double overload.
                int sampleIndex = Math.Min(numMaxSamples - 1, (int) Math.Floor((ticks - xStart) / xSampleDelta));
                result.Add(targetRange.Min + xTargetSampleDelta * (sampleIndex + xOffsetFactor));
                double nextEventSampleCutOff = Math.Min(xEnd, xStart + xSampleDelta * (sampleIndex + 1));
                while (srcStart + srcInc != srcEnd)
                {
                    xValue = eventTimes[srcStart + srcInc];
                    if (xValue.Ticks >= nextEventSampleCutOff) 
                        break;                    
                    srcStart += srcInc;
                }
                srcStart += srcInc;
            }
            return result;
        }

        /// <summary>
        /// Re-samples unsorted event times to continuous equidistant samples within given range by keeping events with first-event-time-occurence policy. Only used for scatter plot downsampling
        /// </summary>
        /// <param name="numMaxSamples">Number of max samples</param>
        /// <param name="targetRange">Target double range of samples</param>
        /// <param name="eventTimes">List of events (times)</param>
        /// <param name="sourceRange">Range to use for resampling (probably sourceRange of X Axis)</param>
        /// <param name="xOffsetFactor">Offset of X value from start of sampling interval (0.5 = center of interval)</param>
        /// <returns>Sorted list of resampled event times to be continuously spaced</returns>
        public static List<double> ResampleUnsortedEventTimesToEquidistant(int numMaxSamples, DoubleRange targetRange, IList<DateTime> eventTimes, TimeRange sourceRange, double xOffsetFactor = 0.49)
        {
            // Null, empty or zero-sample input returns null; the input order does not matter here.
            if (eventTimes == null || eventTimes.Count == 0 || numMaxSamples == 0)
                return null;
            if (numMaxSamples < 0)
                throw new ArgumentOutOfRangeException(nameof(numMaxSamples), numMaxSamples, @"Must be greater or equal 0");
            long xMin = sourceRange.Min.Ticks;
            double xSampleDelta = Math.Max(1, sourceRange.Length.Ticks) / (double)numMaxSamples;
            int samplesCount = 0;
            // One flag per bucket marks whether any event fell into it, so the output comes out
            // sorted no matter what order the input is in.
            bool[] sampleMask = new bool[numMaxSamples];
            for (int dataIndex = 0, n = eventTimes.Count; dataIndex < n; dataIndex++)
            {
                DateTime xValue = eventTimes[dataIndex];
                // Each event is checked on its own because unsorted input cannot be cut down to an
                // index range.
                if (!sourceRange.Contains(xValue)) continue;
                // Clamps an event at exactly Max into the last bucket rather than one past the end
                // of the array.
                int sampleIndex = Math.Min(numMaxSamples - 1, (int) Math.Floor((xValue.Ticks - xMin) / xSampleDelta));
                if (!sampleMask[sampleIndex])
                {
                    sampleMask[sampleIndex] = true;
                    samplesCount++;
                }
            }
            // Returns null when no event fell inside sourceRange, matching the null returns above.
            if (samplesCount == 0) return null;
            double xTargetSampleDelta = targetRange.Length / (double) numMaxSamples;
            List<double> result = new List<double>(samplesCount);
            // Walking the buckets in order gives ascending output values.
            for (int i = 0; i < numMaxSamples; i++)
            {
                if (!sampleMask[i]) continue;
                result.Add(targetRange.Min + xTargetSampleDelta * (i + xOffsetFactor));
            }
            return result;
        }

        /// <summary>
        /// Re-samples unsorted event times to continuous equidistant samples within given range by keeping events with first-event-time-occurence policy. Only used for scatter plot downsampling
        /// </summary>
        /// <param name="numMaxSamples">Number of max samples</param>
        /// <param name="targetRange">Target float range of samples</param>
        /// <param name="eventTimes">List of events (times)</param>
        /// <param name="sourceRange">Range to use for resampling (probably sourceRange of X Axis)</param>
        /// <param name="xOffsetFactor">Offset of X value from start of sampling interval (0.5 = center of interval)</param>
        /// <returns>Sorted list of resampled event times to be continuously spaced</returns>
        public static List<float> ResampleUnsortedEventTimesToEquidistant(int numMaxSamples, FloatRange targetRange, IList<DateTime> eventTimes, TimeRange sourceRange, float xOffsetFactor = 0.49f)
        {
            // Null, empty or zero-sample input returns null.
            if (eventTimes == null || eventTimes.Count == 0 || numMaxSamples == 0)
                return null;
            if (numMaxSamples < 0)
                throw new ArgumentOutOfRangeException(nameof(numMaxSamples), numMaxSamples, @"Must be greater or equal 0");
            long xMin = sourceRange.Min.Ticks;
            double xSampleDelta = Math.Max(1, sourceRange.Length.Ticks) / (double)numMaxSamples;
            int samplesCount = 0;
            // One flag per bucket, so the output comes out sorted whatever the input order.
            bool[] sampleMask = new bool[numMaxSamples];
            for (int dataIndex = 0, n = eventTimes.Count; dataIndex < n; dataIndex++)
            {
                DateTime xValue = eventTimes[dataIndex];
                if (!sourceRange.Contains(xValue)) continue;
                // Clamps an event at exactly Max into the last bucket.
                int sampleIndex = Math.Min(numMaxSamples - 1, (int) Math.Floor((xValue.Ticks - xMin) / xSampleDelta));
                if (!sampleMask[sampleIndex])
                {
                    sampleMask[sampleIndex] = true;
                    samplesCount++;
                }
            }
            // Returns null when no event fell inside sourceRange.
            if (samplesCount == 0) return null;
            float xTargetSampleDelta = targetRange.Length / numMaxSamples;
            List<float> result = new List<float>(samplesCount);
            for (int i = 0; i < numMaxSamples; i++)
            {
                if (!sampleMask[i]) continue;
                result.Add(targetRange.Min + xTargetSampleDelta * (i + xOffsetFactor));
            }
            return result;
        }
    }
}
