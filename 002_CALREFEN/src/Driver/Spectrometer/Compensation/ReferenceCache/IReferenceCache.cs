namespace CALREFEN.Driver.Spectrometer.Compensation.ReferenceCache
{
    /// <summary>
    /// Keyed by MeasurementType only. The signal type is chosen when the cache is obtained.
    /// </summary>
    public interface IReferenceCache
    {
        /// <summary>
        /// Gets a spectrum by type.
        /// </summary>
        ICompensationCascadeSpectrum Get(MeasurementType type);

        /// <summary>
        /// Sets a spectrum by type.
        /// </summary>
        void Set(MeasurementType type, ICompensationCascadeSpectrum spectrum);
    }
}
