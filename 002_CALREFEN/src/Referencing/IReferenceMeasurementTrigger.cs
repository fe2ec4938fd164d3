namespace CALREFEN.Referencing
{
    /// <summary>
    /// Triggers reference measurements.
    /// </summary>
    public interface IReferenceMeasurementTrigger
    {
        /// <summary>
        /// Gets a value indicating whether the reference is valid.
        /// </summary>
        bool IsReferenceValid { get; }

        /// <summary>
        /// Reset clears a pending request; IsReferenceValid reports the current state.
        /// </summary>
        void Reset();

        /// <summary>
        /// Only asks for a measurement; the measurement is done elsewhere.
        /// </summary>
        void RequestReferenceMeasurement();
    }
}
