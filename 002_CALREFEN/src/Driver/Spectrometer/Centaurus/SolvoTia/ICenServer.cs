using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia
{
    /// <summary>
    /// Server-level communication service. Reconnect can try bootloader mode first and fall back to
    /// firmware mode when communication fails afterwards. Reconnect takes its own timeout, separate
    /// from TimeoutMs.
    /// </summary>
    public interface ICenServer
    {
        /// <summary>
        /// Device frame communication service connection timeout in ms.
        /// </summary>
        int TimeoutMs
        {
            get;
            set;
        }

        /// <summary>
        /// Flag if a connection is currently open.
        /// </summary>
        bool IsOpen
        {
            // IsOpen is read-only here, so on this interface the state changes only through Close
            // and Reconnect.
            get;
        }

        /// <summary>
        /// Tries to close the communication service.
        /// </summary>
        /// <returns>True if service has been successfully closed, False otherwise</returns>
        bool Close();

        /// <summary>
        /// Automatically reconnects the device's communication service.
        /// </summary>
        /// <param name="timeoutMs">The com connection connect timeout value in milliseconds.</param>
        /// <param name="checkConnectionAfter">Flag if after successful reconnection a check to verify the connection shall be performed.</param>
        /// <param name="reconnectInBootloaderMode">Flag if reconnection in Boot Loader mode should be tried first. If communication is not possible afterwards, the device is reconnected in Firmware mode.</param>
        /// <param name="waitTimeBeforeReconnectMs">Waiting time in milliseconds before performing next connection attempt.</param>
        /// <returns>True if reconnection was successful, False otherwise</returns>
        bool Reconnect(int timeoutMs, bool checkConnectionAfter, bool reconnectInBootloaderMode, int waitTimeBeforeReconnectMs);

        /// <summary>
        /// Execute cmd.
        /// </summary>
        /// <param name="cmd">A device command for execution on device.</param>
        /// <returns>True, if command executed and result frame status was ok.</returns>
        bool ExecuteCmd(IDeviceCmd cmd);
    }
}
