namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerMeasurement
{
    /// <summary>
    /// Result data type
    /// </summary>
    public enum MeasResultDataType : byte
    {
        /// <summary>
        /// Spectral
        /// </summary>
        Spectral = 0,
        /// <summary>
        /// Meta
        /// </summary>
        Meta = 1
    }
}
