/*
 * Reports that a measurement position was reached, with the measured trigger, actual and end
 * positions, digital readings and a timestamp. Each public constructor chains through the
 * target-only one to the protected one, which sets every numeric reading to -1. Any reading that a
 * constructor does not supply therefore stays -1.
 */
using System;

namespace CALREFEN.Driver.Data.PositioningSystem
{
    public class MeasurementPositionReachEventArgs
    {
        public MeasurementPosition MeasurementPositionTarget { get; set; }

        public double ActualTriggerPosition { get; protected set; }
        public double ActualEndPosition { get; protected set; }
        public double ActualPosition { get; protected set; }
        public double DigitalInBeforeMeasurement { get; protected set; }
        public int DigitalInAfterMeasurement { get; protected set; }
        public int DigitalDuringMeasurement { get; protected set; }

        public DateTime Timestamp { get; set; }

        protected MeasurementPositionReachEventArgs()
        {
            ActualTriggerPosition = -1;
            ActualEndPosition = -1;
            ActualPosition = -1;
            DigitalInBeforeMeasurement = -1;
            DigitalInAfterMeasurement = -1;
            DigitalDuringMeasurement = -1;
        }

        /// <summary>
        /// Timestamp is not set here and keeps the default DateTime.
        /// </summary>
        public MeasurementPositionReachEventArgs(MeasurementPosition measurementPositionTarget) : this()
        {
            MeasurementPositionTarget = measurementPositionTarget;
        }

        /// <summary>
        /// Sets only the trigger position and the timestamp; the actual and end positions stay -1.
        /// </summary>
        public MeasurementPositionReachEventArgs(MeasurementPosition measurementPosition, double actualTriggerPosition,
                                                 DateTime timestamp) : this(measurementPosition)
        {
            ActualTriggerPosition = actualTriggerPosition;
            Timestamp = timestamp;
        }

        /// <summary>
        /// The digital readings have protected setters and no constructor sets them, so they remain
        /// -1 unless a derived class assigns them.
        /// </summary>
        public MeasurementPositionReachEventArgs(MeasurementPosition measurementPosition, double actualTriggerPosition,
                                                 double actualPosition, double actualEndPosition,
                                                 DateTime timestamp) : this(measurementPosition)
        {
            ActualTriggerPosition = actualTriggerPosition;
            ActualPosition = actualPosition;
            ActualEndPosition = actualEndPosition;
            Timestamp = timestamp;
        }
    }
}
