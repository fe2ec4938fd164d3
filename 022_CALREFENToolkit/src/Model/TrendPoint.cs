/*
 * One trend sample pairing a timestamp with an optional numeric value, serializable both as binary
 * and as a data contract with members X and Y.
 */
using System;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.Model
{
    [Serializable]
    [DataContract(Name = "TrendPoint")]
    public class TrendPoint
    {
        [DataMember(Name = "X")]
        public DateTime X { get; set; }

        [DataMember(Name = "Y")]
        public double? Y { get; set; }

        public TrendPoint(DateTime x, double? y)
        {
            X = x;
            Y = y;
        }
    }
}
