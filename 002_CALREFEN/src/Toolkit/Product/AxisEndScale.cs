/*
 * Holds how an axis end is scaled: a mode plus a fixed value, compared by value.
 */
using System;

namespace CALREFEN.Toolkit.Product
{
    public class AxisEndScale
    {
        public AxisEndScaleMode AxisEndScaleMode { get; set; }

        public double FixedValue { get; set; }

        public double? ToOptionalDouble()
        {
            // AlwaysFullRange yields null; any other mode yields FixedValue, e.g. 5.0 gives 5.0.
            return AxisEndScaleMode == AxisEndScaleMode.AlwaysFullRange ? null : (double?) FixedValue;
        }

        public AxisEndScale(AxisEndScaleMode axisEndScaleMode, double fixedValue)
        {
            AxisEndScaleMode = axisEndScaleMode;
            FixedValue = fixedValue;
        }

        protected bool Equals(AxisEndScale other)
        {
            // double.Equals treats two NaN values as equal, which == would not.
            return AxisEndScaleMode == other.AxisEndScaleMode && FixedValue.Equals(other.FixedValue);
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

            // Exact type match is required, so derived instances never compare equal to this
            // class.
            return obj.GetType() == GetType() && Equals((AxisEndScale) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((int) AxisEndScaleMode * 397) ^ FixedValue.GetHashCode();
            }
        }
    }
}
