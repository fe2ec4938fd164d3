/*
 * Queries the firmware's application date as a string, using an empty request payload. The reply
 * is decoded as ASCII and trailing NUL characters are removed. InsertOutgoingDataIntoProtocol
 * clears ApplicationDate before each send, so an empty reply leaves it empty.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command(nameof(GetApplicationDateCmd), "GetApplicationDate", "Device Management", "Gets the application date from the device")]
    public class GetApplicationDateCmd : DeviceCmdBase
    {
        #region Properties

        [Property("ApplicationDate", "Application date", "Parameter", "The application date of the firmware", IsReadonly = true)]
        public string ApplicationDate { get; private set; }

        #endregion

        #region Constructors

        public GetApplicationDateCmd()
        {
            CmdNr = 0x02;       // 2
            CmdSubNr = 0x08;    // 8
            CmdClassGet = 0x18; // 24
            SetCmdBehaviourPossible = false;
            IsSetCmd = false;
            ApplicationDate = string.Empty;
        }

        #endregion

        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // No date is send for a get application date command
            ApplicationDate = string.Empty;
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length != 0)
            {
                // TrimEnd removes only trailing NULs, so a NUL inside the text stays. Example:
                // "ABC" followed by two NUL bytes gives "ABC".
                ApplicationDate = System.Text.Encoding.ASCII.GetString(dcp.Data, 0, dcp.Data.Length).TrimEnd('\0');
            }

            // The handle is set on every reply, including an empty one.
            _dataReceivingFinished.Set();
        }

        #endregion
    }
}
