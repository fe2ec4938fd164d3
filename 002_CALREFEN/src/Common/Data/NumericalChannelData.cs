using System;
using CALREFEN.Driver.Constants;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// A channel data object that holds numerical information.
    /// </summary>
    public class NumericalChannelData: ChannelDataBase<double>
    {
        /// <summary>
        /// Constructs a new instance with custom initial configuration.
        /// </summary>
        /// <param name="sourceId"></param>
        /// <param name="sourceName"></param>
        /// <param name="type"></param>
        /// <param name="timeStamp"></param>
        /// <param name="value"></param>
        public NumericalChannelData(Guid sourceId, string sourceName, NumericalMeasurementType type, DateTime timeStamp, double value)
            : base(sourceId, sourceName, timeStamp, value)
        {
            // Fixed at construction; only derived classes can reassign it.
            NumericalMeasurementType = type;
        }

        /// <summary>
        /// Returns the numerical measurement type
        /// </summary>
        public NumericalMeasurementType NumericalMeasurementType { get; protected set; } // enforce read only access
    }
}
