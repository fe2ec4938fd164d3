using System;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.Model
{
    /// <summary>
    /// Trend point that atop TX-Values.
    /// </summary>
   [DataContract(Name = "TrendPoint")]
    [Serializable]
    public class TrendPoint
    {
        /// <summary>
        /// Y may be null. The DataMember names X and Y form the serialized contract and stay the
        /// same if the properties are renamed.
        /// </summary>
        public TrendPoint(DateTime x, double? y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// Gets the X coordinate - the TX-Time
        /// </summary>
       [ DataMember( Name = "X" ) ]
        public DateTime X { get; set; }

        /// <summary>
        /// Gets the Y coordinate - the TX-Value
        /// </summary>
        [DataMember(Name = "Y")]
        public double? Y { get; set; }
    }
}
