/*
 * Immutable pairing of a result's source ID, the ID of the trend that source feeds, and the trend
 * holding its values; all three are set only in the constructor.
 */
using System;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{
    public class TrendInformation
    {
        public TrendInformation(Guid sourceID, Guid trendID, Trend trend)
        {
            SourceID = sourceID;
            TrendID = trendID;
            Trend = trend;
        }

        public Guid SourceID { get; private set; }

        public Guid TrendID { get; private set; }

        public Trend Trend { get; private set; }
    }
}
