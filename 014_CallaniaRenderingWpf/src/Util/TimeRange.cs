using System;

namespace Callania.Rendering.Wpf.Util
{
    /// <summary>
    /// Value type describing a closed interval [Min, Max] of DateTime values. Because it is a
    /// struct, the mutating members change only the copy they are called on.
    /// </summary>
    public struct TimeRange : IEquatable<TimeRange>
    {                
        /// <summary>
        /// Empty TimeRange
        /// </summary>
        public static readonly TimeRange Empty = new TimeRange
        {
            Max = DateTime.MinValue, 
            Min = DateTime.MaxValue,
        };

        /// <summary>
        /// Min value of range
        /// </summary>
        public DateTime Min { get; set; }               

        /// <summary>
        /// Max value of range
        /// </summary>
        public DateTime Max { get; set; }

        /// <summary>
        /// True when time range is valid, that means min max defines a valid range
        /// </summary>
        public bool IsValid => IsEmpty || (Min <= Max);

        /// <summary>
        /// True when time range equals <see cref="Empty"/>
        /// </summary>
        public bool IsEmpty => Equals(Empty);

        /// <summary>
        /// Length of range
        /// </summary>
        public TimeSpan Length => Max - Min;

        /// <summary>
        /// Checks if given time is in time range
        /// </summary>
        /// <param name="t">Time to check</param>
        /// <returns>True when inside, false otherwise</returns>
        public bool Contains(DateTime t)
        {
            // Both ends are inclusive. The Empty range has Min greater than Max, so it contains no
            // time at all.
            return (Min <= t) && (Max >= t);
        }

        /// <summary>
        /// Checks if given time range is fully inside this time range
        /// </summary>
        /// <param name="other">Time range to check</param>
        /// <returns>True when inside, false otherwise</returns>
        public bool Contains(TimeRange other)
        {
            return (Min <= other.Min) && (Max >= other.Max);
        }

        /// <summary>
        /// Checks if given time range intersects with this range (there is a common interval together)
        /// </summary>
        /// <param name="other">Time range to check</param>
        /// <returns>True when intersects, false otherwise</returns>
        public bool Intersects(TimeRange other)
        {
            // Ranges that only touch at one end point still count as intersecting.
            return (Min <= other.Max) && (Max >= other.Min);
        }

        /// <summary>
        /// Makes time range to intersection (smallest common interval) of this and other time range. Like Cut operation.
        /// If time range do not intersect, empty time range is assigned.
        /// </summary>
        /// <param name="other">Other range to use for finding intersection</param>
        public void Intersect(TimeRange other)
        {
            // Ranges with no overlap collapse to Empty rather than becoming an inverted range.
            if (!Intersects(other))
            {
                this = Empty;
                return;
            }
            if (other.Min > Min) Min = other.Min;
            if (other.Max < Max) Max = other.Max;
        }

        /// <summary>
        /// Returns non modified range that is intersection between given range and other range. Like Cut operation.
        /// If ranges do not intersect, empty time range is returned.
        /// </summary>
        /// <param name="range">Range this will cut</param>
        /// <param name="other">Other range to use for finding intersection</param>
        /// <returns>Time range containing of smallest common interval</returns>
        public static TimeRange Intersect(TimeRange range, TimeRange other)
        {
            // Works on a copy so the range passed in is left as it was.
            TimeRange tmp = range;
            tmp.Intersect(other);
            return tmp;
        }

        /// <summary>
        /// Add time to this time range (so this time range will contain given time)
        /// </summary>
        /// <param name="t">Time to add</param>
        public void Union(DateTime t)
        {
            // Starting from Empty (Min = MaxValue, Max = MinValue), the first time added sets both
            // ends to that time.
            if (t < Min) Min = t;
            if (t > Max) Max = t;
        }

        /// <summary>
        /// Add other time range to this time range (so this time range will contain given other time range)
        /// </summary>
        /// <param name="other">Other time range to add</param>
        public void Union(TimeRange other)
        {
            // Union with an Empty this takes the other range as it is, so the inverted Empty
            // bounds never leak into the result.
            if (IsEmpty)
            {
                this = other;
                return;
            }
            if (other.Min < Min) Min = other.Min;
            if (other.Max > Max) Max = other.Max;
        }

        /// <summary>
        /// Returns non-modified time range that will contain given range and time
        /// </summary>
        /// <param name="range">Start range</param>
        /// <param name="t">Range will contain this time</param>
        /// <returns>Modified time range, contains time </returns>
        public static TimeRange Union(TimeRange range, DateTime t)
        {
            TimeRange tmp = range;
            tmp.Union(t);
            return tmp;
        }

        /// <summary>
        /// Returns non-modified time range that will contain given range and other time range
        /// </summary>
        /// <param name="range">Start range</param>
        /// <param name="other">Range  will contain this time range</param>
        /// <returns>Modified time range, contains time </returns>
        public static TimeRange Union(TimeRange range, TimeRange other)
        {
            TimeRange tmp = range;
            tmp.Union(other);
            return tmp;
        }

        /// <summary>
        /// Creates time range from two times. Order of input date times is not important.
        /// </summary>
        /// <param name="t1">Range will contain this time</param>
        /// <param name="t2">Range will contain this time</param>
        public TimeRange(DateTime t1, DateTime t2)
            : this()
        {
            // The arguments may come in either order; the smaller one becomes Min.
            if (t1 <= t2)
            {
                Min = t1;
                Max = t2;
            }
            else
            {
                Min = t2;
                Max = t1; 
            }
        }

        /// <summary>
        /// Creates time range from two date times that specify ordering,
        /// Eq. if t1 <= t2, then ascending order defines min=t1, max=t2,
        /// descending order defines min=t2, max=t1 and if min and max 
        /// do not correspond to intended order then <see cref="Empty"/> is returned
        /// </summary>
        /// <param name="t1">Range will contain this time</param>
        /// <param name="t2">Range will contain this time</param>
        /// <param name="sortOrder">Order that specifies which order of t1 t2 corresponds to min/max</param>
        public TimeRange(DateTime t1, DateTime t2, SortOrder sortOrder)
            : this()
        {
            switch (sortOrder)
            {
                case SortOrder.Ascending:
                    if (t1 <= t2)
                    {
                        Min = t1;
                        Max = t2;
                    }
                    else
                    {
                        // Times that go against the requested ascending order give Empty instead
                        // of a swapped range.
                        this = Empty;
                    }
                    break;
                case SortOrder.Descending:
                    if (t2 <= t1)
                    {
                        Min = t2;
                        Max = t1;
                    }
                    else
                    {
                        // Times that go against the requested descending order give Empty.
                        this = Empty;
                    }                        
                    break;
                // Any other sort order takes the two times in whichever order they come, just like
                // the two-argument constructor.
                default:
                    if (t1 < t2)
                    {
                        Min = t1;
                        Max = t2;
                    }
                    else
                    {
                        Min = t2;
                        Max = t1;
                    }                                            
                    break;
            }
        }

        /// <summary>
        /// Simple string representation of range
        /// </summary>
        /// <returns>Range as string</returns>
        public override string ToString()
        {
            return $"TimeRange = [{Min},{Max}]";
        }

        public bool Equals(TimeRange other)
        {
            return Min == other.Min && Max == other.Max;
        }

        public override bool Equals(object obj)
        {
            // A null object or an object of another type is never equal to a TimeRange.
            return obj != null && obj is TimeRange range && Equals(range);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 keeps [a,b] and [b,a] from always having the same hash. The
                // unchecked block lets the multiplication wrap around instead of throwing on
                // overflow.
                return (Min.GetHashCode() * 397) ^ Max.GetHashCode();
            }
        }

        public static bool operator ==(TimeRange left, TimeRange right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TimeRange left, TimeRange right)
        {
            return !left.Equals(right);
        }
    }
}
