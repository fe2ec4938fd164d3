/*
 * Forwards USB and RS232 connection queries to a platform-specific ICenServerHelper taken from the
 * registry at construction. If none is registered, the listing methods return empty lists and the
 * connection getters return null.
 */
namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia
{
    using System.Collections.Generic;
    /// <inheritdoc/>
    public class CenServerHelper : ICenServerHelper
    {
        private ICenServerHelper _proxy;

        /// <inheritdoc/>
        public CenServerHelper()
        {
            // Looked up once, so a registration made after construction is not seen by this
            // instance.
            _proxy = PlatformSpecificImplementationRegistry.Get<ICenServerHelper>();
        }

        /// <inheritdoc/>
        public List<string> UsbConnections()
        {
            if (_proxy != null)
                return _proxy.UsbConnections();
            return new List<string>();
        }

        /// <inheritdoc/>
        public IDeviceComService GetUsbConnection()
        {
            return _proxy?.GetUsbConnection();
        }

        /// <inheritdoc/>
        public List<string> Rs232Connections()
        {
            if (_proxy != null)
                return _proxy.Rs232Connections();
            return new List<string>();
        }

        /// <inheritdoc/>
        public IDeviceComService GetRs232Connection()
        {
            return _proxy?.GetRs232Connection();
        }
    }
}
