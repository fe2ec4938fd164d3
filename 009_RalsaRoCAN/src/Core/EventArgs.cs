/*
 * Event-argument carriers holding one or two typed values that are set at construction and
 * read-only afterwards, so events such as the controller interface's can pass data without a
 * dedicated class.
 */
using System;

namespace RalsaRo.CAN.Core
{
    public class EventArgs<TValue> : EventArgs
    {
        public EventArgs(TValue value)
        {
            Value = value;
        }

        public TValue Value { get; private set; }
    }

    public class EventArgs<TValue1, TValue2> : EventArgs
    {
        public EventArgs(TValue1 value1, TValue2 value2)
        {
            Value1 = value1;
            Value2 = value2;
        }

        public TValue1 Value1 { get; private set; }
        public TValue2 Value2 { get; private set; }
    }
}
