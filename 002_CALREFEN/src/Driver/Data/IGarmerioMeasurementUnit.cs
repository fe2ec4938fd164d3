namespace CALREFEN.Driver.Data
{
    using CALREFEN.Driver.Core;

    /// <summary>
    ///     Basic GarmeRio measurement unit with positioning system
    /// </summary>
    public interface IGarmerioMeasurementUnit : IBasicGarmerioUnitProperties,
        IUnitParameter,
        IMeasurementUnit, IBasicExternalReferenceMeasurementSettings
    {
        /// <summary>
        ///     Raised whenever a glass edge has been detected. This event will happen synchronously with
        ///     the result of the <see cref="NumericalChannelData" />, and may be triggered quite late
        ///     in case the transport is stopped, because the glass detector is not reached in time
        /// </summary>
        event OnGlassOrGapDetectedEventHandler GlassDetected;

        /// <summary>
        ///     Raised whenever a glass gap has been detected. This event will happen synchronously with
        ///     the result of the <see cref="NumericalChannelData" />, and may be triggered quite late
        ///     in case the transport is stopped, because the glass detector is not reached in time
        /// </summary>
        event OnGlassOrGapDetectedEventHandler GapDetected;
    }

    /// <summary>
    /// The sender is the unit that raised the event, so one handler can serve several units.
    /// </summary>
    public delegate void OnGlassOrGapDetectedEventHandler(IGarmerioMeasurementUnit sender,
        GlassOrGapDetectedEventArgs eventArgs);
}
