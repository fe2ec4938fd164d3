/*
 * Holds a comparable value with a Minimum and Maximum, clamping each assignment to Value into that
 * range when DoAutoCoerce is true; changing the bounds later does not re-clamp the stored value.
 */
using System;

namespace CALREFEN.Common
{
    public class ValueWithRange<T> where T : IComparable
    {
        internal T _value;

        public T Minimum {get; set; }

        public T Maximum { get; set; }

        public T Value {
            get
            {
                return _value;
            }
            set
            {
                SetValue(value, DoAutoCoerce);
            }
        }

        public bool DoAutoCoerce { get; set; }

        public ValueWithRange(T minimum, T maxium, T value, bool doCoerce = true)
        {
            Minimum = minimum;
            Maximum = maxium;
            DoAutoCoerce = doCoerce;
            Value = value;
        }

        internal void SetValue(T value, bool doCoerce)
        {
            var intermediateValue = value;

            // With bounds 0 and 10 and coercion on, 15 becomes 10 and -3 becomes 0; if Minimum
            // exceeds Maximum, the later minimum check wins.
            if (intermediateValue.CompareTo(Maximum) > 0 & doCoerce)
            {
                intermediateValue = Maximum;
            }

            if (intermediateValue.CompareTo(Minimum) < 0 & doCoerce)
            {
                intermediateValue = Minimum;
            }

            _value = intermediateValue;
        }
    }
}
