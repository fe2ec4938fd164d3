using System;
using System.Runtime.Serialization;

namespace CALREFEN.Math
{
    /// <summary>
    /// A time range from Min to Max.
    /// </summary>
    [Serializable]
    [DataContract]
    public struct DateTimeRange
    {
        public DateTimeRange(DateTime min, DateTime max)
        {
            Min = min;
            Max = max;
        }

        [DataMember]
        public DateTime Min { get; set; }

        [DataMember]
        public DateTime Max { get; set; }

        /// <summary>
        /// The length of the range in ticks.
        /// </summary>
        public long Ticks => (Max - Min).Ticks;
    }
}
