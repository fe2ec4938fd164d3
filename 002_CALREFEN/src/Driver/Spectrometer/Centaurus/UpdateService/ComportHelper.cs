/*
 * Forwards COM port queries to a platform-specific IComportHelper fetched from the registry at
 * construction. If none is registered, both methods return null rather than an empty array.
 */
namespace CALREFEN.Driver.Spectrometer.Centaurus.UpdateService
{
    /// <inheritdoc/>
    public class ComportHelper : IComportHelper
    {
        private IComportHelper _proxy;

        /// <inheritdoc/>
        public ComportHelper()
        {
            this._proxy = PlatformSpecificImplementationRegistry.Get<IComportHelper>();
        }

        /// <inheritdoc/>
        public string[] GetCOMPortNames(string VID, string PID)
        {
            return this._proxy?.GetCOMPortNames(VID, PID);
        }

        /// <inheritdoc/>
        public string[] GetAvailableCOMPortNames()
        {
            return this._proxy?.GetAvailableCOMPortNames();
        }
    }
}
