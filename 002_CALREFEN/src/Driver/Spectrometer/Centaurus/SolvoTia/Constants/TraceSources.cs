namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants
{
    /// <summary>
    /// Provides a list of commonly used trace sources that can be used to retrieve
    /// system trace outputs.
    /// </summary>
    internal class TraceSources
    {
        /// <summary>
        /// Catches out- and incoming serial bytes, logged as bytes.
        /// </summary>
        public const string DeviceComTrace = "CalraLin.Communication.SolvoTia";

        /// <summary>
        /// Prevents a default instance of the <see cref="TraceSources"/> class from being created.
        /// </summary>
        private TraceSources()
        {
            // nothing to do
        }
    }
}
