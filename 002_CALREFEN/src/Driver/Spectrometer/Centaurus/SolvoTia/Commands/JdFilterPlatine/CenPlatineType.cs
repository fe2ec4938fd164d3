namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    /// <summary>
    /// Device ids of the platine boards the JD filter commands address.
    /// </summary>
    public enum CenPlatineType : byte
    {
        /// <summary>
        /// The JD filter platine, device 1.
        /// </summary>
        FilterPlatine = 1,
    }
}
