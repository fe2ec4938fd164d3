/*
 * Plain holder for one slot's measurement state: two arrays of module values with their
 * measurement time, plus the last measure count, burst delay, burst count and the nullable
 * sequence count and period.
 */
using System;


namespace CALREFEN.Driver.MCS600
{
    internal class Mcs600ModuleSlot
    {
        internal double[] Module1Values;
        internal double[] Module2Values;
        internal DateTime MeasTime;

        internal int LastMeasureCount;
        internal uint LastBurstDelay;
        internal uint LastBurstCount;
        internal uint? LastSequenceCount;
        internal uint? LastPeriod;
    }
}
