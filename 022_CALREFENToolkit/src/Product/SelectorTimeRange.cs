/*
 * Describes the time window for a selector as a mode plus optional custom start and end values.
 * Start and end are resolved against defaults that the caller supplies. Preset modes measure
 * backwards from the end time and use the default end. All uses both defaults. Custom uses its own
 * values where set and the defaults otherwise. The type has value equality over the mode and both
 * custom times, a matching hash, and cloning through both the generic interface and
 * System.ICloneable.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    public class SelectorTimeRange : ICloneable<SelectorTimeRange>, System.ICloneable
    {
        /// <summary>
        /// The parameterless constructor applies this mode, so new or default-constructed ranges
        /// cover one day.
        /// </summary>
        public const SelectorTimeRangeMode DefaultTimeRangeMode = SelectorTimeRangeMode.OneDay;

        [DataMember]
        public SelectorTimeRangeMode SelectorTimeRangeMode { get; set; }

        [DataMember]
        public DateTime? CustomStart { get; set; }

        [DataMember]
        public DateTime? CustomEnd { get; set; }

        /// <summary>
        /// Custom defines a start only with CustomStart set; All reports no start.
        /// </summary>
        public bool IsStartTimeDefined
        {
            get
            {
                if (SelectorTimeRangeMode == SelectorTimeRangeMode.Custom)
                    return CustomStart.HasValue;
                if (SelectorTimeRangeMode == SelectorTimeRangeMode.All)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// endTime must already be resolved, normally via EffectiveEnd, because presets subtract
        /// from it. For example, OneWeek with an end of 12:00 gives 12:00 seven days earlier.
        /// OneMonth and OneYear use calendar arithmetic, so an end on the 31st maps to the last
        /// valid day of a shorter month.
        /// </summary>
        public DateTime EffectiveStart(DateTime defaultStartTime, DateTime endTime)
        {
            switch (SelectorTimeRangeMode)
            {
                case SelectorTimeRangeMode.OneHour:
                    return endTime.AddHours(-1);
                case SelectorTimeRangeMode.EightHours:
                    return endTime.AddHours(-8);
                case SelectorTimeRangeMode.OneDay:
                    return endTime.AddDays(-1);
                case SelectorTimeRangeMode.OneWeek:
                    return endTime.AddDays(-7);
                case SelectorTimeRangeMode.OneMonth:
                    return endTime.AddMonths(-1);
                case SelectorTimeRangeMode.OneYear:
                    return endTime.AddYears(-1);
                case SelectorTimeRangeMode.All:
                    return defaultStartTime;
                case SelectorTimeRangeMode.Custom:
                    // A Custom range without a start falls back to the caller's default, which is
                    // the same result All gives.
                    return CustomStart ?? defaultStartTime;
                default:
                    throw new NotSupportedException($"Unsupported mode {SelectorTimeRangeMode}");
            }
        }

        /// <summary>
        /// Only Custom mode with CustomEnd set has its own end; every other mode ends at the
        /// caller's default end time.
        /// </summary>
        public bool IsEndTimeDefined =>
            SelectorTimeRangeMode == SelectorTimeRangeMode.Custom && CustomEnd != null;

        /// <summary>
        /// Only Custom can override the end; for all preset modes the window ends at
        /// defaultEndTime.
        /// </summary>
        public DateTime EffectiveEnd(DateTime defaultEndTime)
        {
            switch (SelectorTimeRangeMode)
            {
                case SelectorTimeRangeMode.OneHour:
                case SelectorTimeRangeMode.EightHours:
                case SelectorTimeRangeMode.OneDay:
                case SelectorTimeRangeMode.OneWeek:
                case SelectorTimeRangeMode.OneMonth:
                case SelectorTimeRangeMode.OneYear:
                case SelectorTimeRangeMode.All:
                    return defaultEndTime;
                case SelectorTimeRangeMode.Custom:
                    return CustomEnd ?? defaultEndTime;
                default:
                    throw new NotSupportedException($"Unsupported mode {SelectorTimeRangeMode}");
            }
        }

        public SelectorTimeRange()
        {
            SelectorTimeRangeMode = DefaultTimeRangeMode;
        }

        /// <summary>
        /// Stores the values as given without checking them, so a custom start later than the
        /// custom end is accepted.
        /// </summary>
        public SelectorTimeRange(SelectorTimeRangeMode selectorTimeRangeMode, DateTime? customStart, DateTime? customEnd)
        {
            SelectorTimeRangeMode = selectorTimeRangeMode;
            CustomStart = customStart;
            CustomEnd = customEnd;
        }

        /// <summary>
        /// Nullable DateTime comparison treats two nulls as equal and a null as unequal to any
        /// value. The DateTime comparison uses ticks and ignores Kind.
        /// </summary>
        protected bool Equals(SelectorTimeRange other)
        {
            return SelectorTimeRangeMode == other.SelectorTimeRangeMode && CustomStart == other.CustomStart && CustomEnd == other.CustomEnd;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so a derived instance never equals a base
            // instance even when all fields agree.
            return obj.GetType() == GetType() && Equals((SelectorTimeRange)obj);
        }

        public override int GetHashCode()
        {
            // Overflow from the multiplication is allowed to wrap. Every field compared in Equals
            // feeds the hash, so equal ranges hash alike.
            unchecked
            {
                var hashCode = (int)SelectorTimeRangeMode;
                hashCode = (hashCode * 397) ^ CustomStart.GetHashCode();
                hashCode = (hashCode * 397) ^ CustomEnd.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// A shallow field copy is enough, because the mode and the nullable DateTimes are value
        /// types.
        /// </summary>
        public SelectorTimeRange Clone()
        {
            return new SelectorTimeRange(SelectorTimeRangeMode, CustomStart, CustomEnd);
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }
    }
}
