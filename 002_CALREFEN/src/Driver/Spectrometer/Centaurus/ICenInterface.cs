using System;
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    /// <summary>
    /// Transport to one device connection. A false result from ExecuteCmd covers both a command
    /// that did not execute and a result frame whose status was not ok. GetAvailableCanAddresses
    /// defaults to destination 255 and waits 2000 ms for loopback broadcast answers, so a call with
    /// the defaults includes a two-second wait.
    /// </summary>
    public interface ICenInterface : IComposable, IUnique, IDisposable
    {
        /// <summary>
        /// Execute cmd.
        /// </summary>
        /// <param name="cmd">A device command for execution on device.</param>
        /// <returns>True, if command executed and result frame status was ok.</returns>
        bool ExecuteCmd(IDeviceCmd cmd);

        /// <summary>
        /// Connections string of device interface.
        /// </summary>
        string ConnectionString { get; set; }

        /// <summary>
        /// CAN connection type.
        /// </summary>
        DeviceConnectionType ConnectionType { get; }

        /// <summary>
        /// Re establishes device interface connection.
        /// </summary>
        /// <param name="timeoutMs">Timeout value in milliseconds used for connection.</param>
        /// <param name="checkConnectionAfter">Flag if a check if communication is possible shall be performed after successful connection attempt.</param>
        /// <param name="waitTimeBeforeReconnectMs">Waiting time in milliseconds before performing next connection attempt.</param>
        bool Reconnect(int timeoutMs, bool checkConnectionAfter, int waitTimeBeforeReconnectMs);

        /// <summary>
        /// Gets any available CAN addresses
        /// </summary>
        /// <param name="addr">The destinating address</param>
        /// <param name="waitForBroadcastResultsMs">The waiting time for collected LoopbackBroadcastCmd frames</param>
        byte[] GetAvailableCanAddresses(byte addr = 255, int waitForBroadcastResultsMs = 2000);

        /// <summary>
        /// Resets available CAN addresses
        /// </summary>
        void ResetAvailableCanAddresses();

        /// <summary>
        /// Determines if device with CAN addess is available
        /// </summary>
        /// <param name="address">The CAN address of the device.</param>
        bool IsCanAddressAvailable(byte address);
    }
}
