/*
 * Serializable pair of a timestamp X and a value Y, the entry EnergyTrend stores; the constructor
 * chains to this() so the struct is fully assigned before its properties are set.
 */
using System;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.Process.Referencing
{
    [Serializable]
    [DataContract(Name = "EnergyTrendPoint")]
    public struct EnergyTrendPoint
    {
        [DataMember(Name = "X")]
        public DateTime X { get; set; }

        [DataMember(Name = "Y")]
        public double Y { get; set; }

        public EnergyTrendPoint(DateTime x, double y) : this()
        {
            X = x;
            Y = y;
        }
    }
}
