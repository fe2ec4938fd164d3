/*
 * Generic EventArgs subclasses carry one or two typed values, set once in the constructor and
 * read-only afterwards, so events need no custom argument class.
 */
using System;

namespace CALREFEN.Common.Utility
{
    public class EventArgs<TValue> : EventArgs
    {
        public EventArgs(TValue value) { Value = value; }
        public TValue Value {get; }
    }

    public class EventArgs<TValue1, TValue2> : EventArgs
    {
        public EventArgs(TValue1 value1, TValue2 value2)
        {
            Value1 = value1;
            Value2 = value2;
        }

        public TValue1 Value1 {get; }
        public TValue2 Value2 {get; }
    }
}
