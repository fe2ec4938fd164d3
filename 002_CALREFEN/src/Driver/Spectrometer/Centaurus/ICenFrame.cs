using System;
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    /// <summary>
    /// Frame-level command execution for one instrument. Unlike ICenInterface, it is IInitializable
    /// and documents CZCanCmdException for communication errors. A false result from ExecuteCmd is
    /// therefore a status result, not a communication error.
    /// </summary>
    public interface ICenFrame : IComposable, IUnique, IDisposable, IInitializable
    {
        /// <summary>
        /// Execute cmd.
        /// </summary>
        /// <param name="cmd">A device command for execution on device.</param>
        /// <returns>True, if command executed and result frame status was ok.</returns>
        /// <exception cref="CZCanCmdException">Exception on communication error.</exception>
        bool ExecuteCmd(IDeviceCmd cmd);

        /// <summary>
        /// Flag if instrument hardware supports operation with array of bytes via interface.
        /// </summary>
        bool SupportsByteArraysOnInterface
        {
            // The capability flags are read-only, so only the implementation decides them.
            get;
        }

        /// <summary>
        /// Flag if instrument hardware supports get feature command.
        /// </summary>
        bool SupportsGetFeatureCommand
        {
            get;
        }

        /// <summary>
        /// Flag if the instrument hardware supports streaming commands.
        /// POST commands in streaming mode, GET commands in non-streaming mode.
        /// </summary>
        bool SupportsStreamingCommands
        {
            get;
        }

        /// <summary>
        /// Firmware version.
        /// </summary>
        string FwVersion
        {
            get;
        }

        /// <summary>
        /// Firmware bundle name.
        /// </summary>
        string FwName
        {
            get;
        }

        /// <summary>
        /// Firmware build date.
        /// </summary>
        string FwDate
        {
            get;
        }

        /// <summary>
        /// Instrument CAN-address or Device Id to access.
        /// </summary>
        byte DestinationAddress
        {
            // One byte holds either a CAN address or a device id, and nothing here says which one
            // applies.
            get;
        }
    }
}
