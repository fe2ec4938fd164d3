namespace CALREFEN.Driver.Data
{
    /// <summary>
    /// Combines the positioning unit, its spectral properties and spectral measurement.
    /// </summary>
    public interface IGarmerioSpectralMeasurementUnit : IGarmerioMeasurementUnit, IGarmerioSpectralUnitProperties,
        ISpectralMeasurementUnit
    {
        /// <summary>
        ///     Resets the defined counter by index
        /// </summary>
        /// <param name="counterIndex"><see cref="NumericalChannelData"/></param>
        void ResetCounter(uint counterIndex);
    }
}
