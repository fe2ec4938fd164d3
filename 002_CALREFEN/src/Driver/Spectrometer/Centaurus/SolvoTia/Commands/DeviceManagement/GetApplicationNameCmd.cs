/*
 * Queries the firmware's application name, using an empty request payload. The reply is decoded as
 * ASCII with trailing NULs trimmed. InsertOutgoingDataIntoProtocol clears ApplicationName before
 * each send, so an empty reply leaves it empty. One specific firmware status is then overwritten
 * with success before the wait handle is set.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command(nameof(GetApplicationNameCmd), "GetApplicationName", "Device Management", "Gets the application name from the device")]
    public class GetApplicationNameCmd : DeviceCmdBase
    {
        #region Properties

        [Property("ApplicationName", "Application name", "Parameter", "The application name of the firmware", IsReadonly = true)]
        public string ApplicationName { get; private set; }

        #endregion

        #region Constructors

        public GetApplicationNameCmd()
        {
            CmdNr = 0x02;       // 2
            CmdSubNr = 0x09;    // 9
            CmdClassGet = 0x18; // 24
            SetCmdBehaviourPossible = false;
            IsSetCmd = false;
            ApplicationName = string.Empty;
        }

        #endregion

        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // No name is send for a get application name command
            ApplicationName = string.Empty;
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length != 0)
            {
                // Only trailing NULs are removed. Example: "ABC" followed by NUL bytes gives
                // "ABC".
                ApplicationName = System.Text.Encoding.ASCII.GetString(dcp.Data, 0, dcp.Data.Length).TrimEnd('\0');
            }

            // The firmware returns a status code 151 for the get application name command.
            // Due to this error the next step would fail
            if ((Status & 0xFF) == 0x97)
            {
                // Only the low byte is tested, so any Status whose low byte is 0x97 is reset to 0.
                // All other statuses pass through unchanged.
                Status = 0;
            }

            // The handle is set on every reply, whether or not the status was changed.
            _dataReceivingFinished.Set();
        }

        #endregion
    }
}
