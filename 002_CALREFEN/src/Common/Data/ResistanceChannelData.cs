using System;
using CALREFEN.Common.Constants;
using CALREFEN.Driver.Constants;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// A channel data object that holds resistance information.
    /// </summary>
    public class ResistanceChannelData : NumericalChannelData
    {
        /// <summary>
        /// Constructs a new instance with custom initial configuration.
        /// </summary>
        /// <param name="sourceId"></param>
        /// <param name="sourceName"></param>
        /// <param name="type"></param>
        /// <param name="timeStamp"></param>
        /// <param name="value"></param>
        /// <param name="operationBehavior"></param>
        /// <param name="statusFlags"></param>
        public ResistanceChannelData(Guid sourceId, string sourceName, 
            NumericalMeasurementType type, 
            DateTime timeStamp, 
            double value,
            ResistanceOperationBehavior operationBehavior,
            ResistanceStatusFlags statusFlags)
            : base(sourceId, sourceName, type, timeStamp, value)
        {
            // Both values are fixed here and only derived classes can change them later.
            StatusFlags = statusFlags;
            OperationBehavior = operationBehavior;
        }
        /// <summary>
        /// The resistance operation behavior.
        /// </summary>
        public ResistanceOperationBehavior OperationBehavior { get; protected set; }
        /// <summary>
        /// The resistance status flags.
        /// </summary>
        public ResistanceStatusFlags StatusFlags { get; protected set; }

        /// <summary>
        /// Sets the resistance value. NOTE: This method does not update the TimeStamp information.
        /// </summary>
        /// <param name="value"></param>
        public void SetResistanceValue(double value)
        {
            // The timestamp keeps its old value, so it may no longer match the reading.
            Data = value;
        }

        /// <summary>
        /// Creates a clone instance. The timestamp attribute can be specified externally for the clone object.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public ResistanceChannelData Clone(double value, DateTime timestamp)
        {
            // The copy takes source, type, behavior and status flags from this instance, with the
            // given value and timestamp in their place.
            return new ResistanceChannelData(SourceID, SourceName, NumericalMeasurementType, timestamp, value, OperationBehavior, StatusFlags);
        }
    }
}
