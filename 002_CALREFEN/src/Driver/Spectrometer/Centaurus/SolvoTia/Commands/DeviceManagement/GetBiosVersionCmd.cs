/*
 * Queries the BIOS version, using an empty request payload. The reply is decoded as ASCII with its
 * final byte dropped. InsertOutgoingDataIntoProtocol clears BiosVersion before each send, so an
 * empty reply leaves it empty.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command(nameof(GetBiosVersionCmd), "GetBiosVersion", "Device Management", "Gets the bios version from the device")]
    public class GetBiosVersionCmd : DeviceCmdBase
    {
        #region Properties

        [Property("BiosVersion", "Bios version", "Parameter", "The bios version of the firmware", IsReadonly = true)]
        public string BiosVersion { get; private set; }

        #endregion

        #region Constructors

        public GetBiosVersionCmd()
        {
            CmdNr = 0x02;       // 2
            CmdSubNr = 0x05;    // 5
            CmdClassGet = 0x18; // 24
            SetCmdBehaviourPossible = false;
            IsSetCmd = false;
            BiosVersion = string.Empty;
        }

        #endregion

        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // No data is send for a get bios version command
            BiosVersion = string.Empty;
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length != 0)
            {
                // Length - 1 removes exactly one last byte and leaves any other NULs in place.
                // Example: a 4-byte reply yields 3 characters, and a 1-byte reply yields an empty
                // string.
                BiosVersion = System.Text.Encoding.ASCII.GetString(dcp.Data, 0, dcp.Data.Length - 1);
            }

            // The handle is set on every reply, including an empty one.
            _dataReceivingFinished.Set();
        }

        #endregion
    }
}
