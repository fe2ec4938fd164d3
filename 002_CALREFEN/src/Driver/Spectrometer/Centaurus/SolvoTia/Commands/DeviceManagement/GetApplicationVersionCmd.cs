/*
 * Queries the firmware's application version as a string, using an empty request payload. The
 * reply is decoded as ASCII with trailing NUL characters removed. InsertOutgoingDataIntoProtocol
 * clears ApplicationVersion before each send, so an empty reply leaves it empty.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command(nameof(GetApplicationVersionCmd), "GetApplicationVersion", "Device Management", "Gets the application version from the device")]
    public class GetApplicationVersionCmd : DeviceCmdBase
    {
        #region Properties

        [Property("ApplicationVersion", "Application version", "Parameter", "The application version of the firmware", IsReadonly = true)]
        public string ApplicationVersion { get; private set; }

        #endregion

        #region Constructors

        public GetApplicationVersionCmd()
        {
            CmdNr = 0x02;       // 2
            CmdSubNr = 0x07;    // 7
            CmdClassGet = 0x18; // 24
            SetCmdBehaviourPossible = false;
            IsSetCmd = false;
            ApplicationVersion = string.Empty;
        }

        #endregion

        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // No version is send for a get application version command
            ApplicationVersion = string.Empty;
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length != 0)
            {
                // TrimEnd removes only trailing NULs, so a NUL in the middle stays. Example: "ABC"
                // followed by NULs gives "ABC".
                ApplicationVersion = System.Text.Encoding.ASCII.GetString(dcp.Data, 0, dcp.Data.Length).TrimEnd('\0');
            }

            // The handle is set even when the reply is empty.
            _dataReceivingFinished.Set();
        }

        #endregion
    }
}
