using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia
{
    /// <summary>
    /// Byte-level service below the command layer. Open takes either a USB name or an IP address
    /// plus a port, so one signature covers both connection types.
    /// </summary>
    public interface IDeviceComService
    {
        /// <summary>
        /// Timout for execution of command.
        /// </summary>
        int TimeoutMs
        {
            // This service-wide timeout sits beside the per-command TimeoutMs on IDeviceCmd.
            get;
            set;
        }

        /// <summary>
        /// MTU size for fragment size.
        /// </summary>
        int MaximumTransmissionUnit
        {
            get;
            set;
        }

        /// <summary>
        /// Flag whether port is open.
        /// </summary>
        bool IsOpen
        {
            get;
        }

        /// <summary>
        /// Opens device comm service.
        /// </summary>
        /// <param name="usbNameIpAddress">USB name or IP address depending on connection type.</param>
        /// <param name="port">Port for connection.</param>
        bool Open(string usbNameIpAddress, int port);

        /// <summary>
        /// Closes device comm service.
        /// </summary>
        bool Close();

        /// <summary>
        /// Execute cmd.
        /// </summary>
        /// <param name="cmd">A device command for execution on device.</param>
        /// <returns>True, if command executed and result frame status was ok.</returns>
        bool ExecuteCmd(IDeviceCmd cmd);
    }
}
