namespace CALREFEN.Driver.Spectrometer.Compensation.ReferenceCache
{
    /// <summary>
    /// One cache per input and signal type. Set and Sync accept a null measurement type; Get does
    /// not.
    /// </summary>
    public interface IInputReferenceCache
    {
        /// <summary>
        /// Returns the cached data for input.
        /// </summary>
        ICompensationCascadeInput Input
        {
            get;
        }

        /// <summary>
        /// Returns the cached data for type.
        /// </summary>
        SignalType Type
        {
            get;
        }

        /// <summary>
        /// Sets specific data for measurement type.
        /// </summary>
        void Set(ICompensationCascadeSpectrum spectrum, MeasurementType? measurementType);

        /// <summary>
        /// Gets specific data for measurement type.
        /// </summary>
        ICompensationCascadeSpectrum Get(MeasurementType measurementType);

        /// <summary>
        /// Synchronize data for measurement type.
        /// </summary>
        void Sync(MeasurementType? measurementType);
    }
}
