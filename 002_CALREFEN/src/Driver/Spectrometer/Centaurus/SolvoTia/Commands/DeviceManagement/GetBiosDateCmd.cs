/*
 * Queries the BIOS date, using an empty request payload. The reply is decoded as ASCII with its
 * final byte cut off rather than NULs trimmed. InsertOutgoingDataIntoProtocol clears BiosDate
 * before each send, so an empty reply leaves it empty.
 */
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command(nameof(GetBiosDateCmd), "GetBiosDate", "Device Management", "Gets the bios date from the device")]
    public class GetBiosDateCmd : DeviceCmdBase
    {
        #region Constructors

        public GetBiosDateCmd()
        {
            CmdNr = 0x02;       // 2
            CmdSubNr = 0x06;    // 6
            CmdClassGet = 0x18; // 24
            SetCmdBehaviourPossible = false;
            IsSetCmd = false;
            BiosDate = string.Empty;
        }

        #endregion

        #region Properties

        [Property("BiosDate", "Bios date", "Parameter", "The bios date of the firmware", IsReadonly = true)]
        public string BiosDate { get; private set; }
        #endregion

        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // No data is send for a get bios date command
            BiosDate = string.Empty;
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length != 0)
            {
                // Length - 1 drops exactly one last byte, whatever it is; any NULs before that
                // byte remain. Example: a 5-byte reply yields 4 characters, and a 1-byte reply
                // yields an empty string.
                BiosDate = System.Text.Encoding.ASCII.GetString(dcp.Data, 0, dcp.Data.Length - 1);
            }

            // The handle is set even when nothing was decoded.
            _dataReceivingFinished.Set();
        }

        #endregion
    }
}
