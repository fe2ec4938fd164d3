using System.Collections.Generic;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia
{
    /// <summary>
    /// Provides the functionallity to resolve Centaurus device connections.
    /// </summary>
    public interface ICenServerHelper
    {
        /// <summary>
        /// Gets available USB connections.
        /// </summary>
        List<string> UsbConnections();

        /// <summary>
        /// Gets available RS232 connections.
        /// </summary>
        List<string> Rs232Connections();

        /// <summary>
        /// Gets USB connection.
        /// </summary>
        IDeviceComService GetUsbConnection();

        /// <summary>
        /// Gets RS232 connection.
        /// </summary>
        IDeviceComService GetRs232Connection();
    }
}
