/*
 * Serializable pair of an auto-update mode and an interval in milliseconds, with value equality
 * and copying.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    public class AutoUpdateBehavior : ICloneable<AutoUpdateBehavior>, ICloneable
    {
        [DataMember]
        public AutoUpdateBehaviorMode Mode { get; set; }

        [DataMember]
        public long IntervalMs { get; set; }

        public AutoUpdateBehavior()
        {
            Mode = AutoUpdateBehaviorMode.Off;
            // Defaults are mode Off with a 60000 ms, that is one minute, interval.
            IntervalMs = 60000;
        }

        public AutoUpdateBehavior(AutoUpdateBehaviorMode mode, long intervalMs)
        {
            Mode = mode;
            IntervalMs = intervalMs;
        }

        protected bool Equals(AutoUpdateBehavior other)
        {
            return Mode == other.Mode && IntervalMs == other.IntervalMs;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact same runtime type, so an instance of a derived class never equals
            // a base instance.
            return obj.GetType() == GetType() && Equals((AutoUpdateBehavior) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines both fields; unchecked lets the multiplication by 397 wrap on overflow
                // instead of throwing.
                return ((int) Mode * 397) ^ IntervalMs.GetHashCode();
            }
        }

        public AutoUpdateBehavior Clone()
        {
            // Both fields are value types, so the copy shares no state with the original.
            return new AutoUpdateBehavior(Mode, IntervalMs);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
