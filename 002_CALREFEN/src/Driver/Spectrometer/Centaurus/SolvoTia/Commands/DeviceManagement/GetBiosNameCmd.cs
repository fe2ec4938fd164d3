/*
 * Queries the BIOS name, using an empty request payload. The reply is decoded as ASCII with its
 * final byte dropped. InsertOutgoingDataIntoProtocol clears BiosName before each send, so an empty
 * reply leaves it empty.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command(nameof(GetBiosNameCmd), "GetBiosName", "Device Management", "Gets the bios name from the device")]
    public class GetBiosNameCmd : DeviceCmdBase
    {
        #region Properties

        [Property("BiosName", "Bios name", "Parameter", "The bios name of the firmware", IsReadonly = true)]
        public string BiosName { get; private set; }

        #endregion

        #region Constructors

        public GetBiosNameCmd()
        {
            CmdNr = 0x02;       // 2
            CmdSubNr = 0x0a;    // 10
            CmdClassGet = 0x18; // 24
            SetCmdBehaviourPossible = false;
            IsSetCmd = false;
            BiosName = string.Empty;
        }

        #endregion

        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // No name is send for a get bios name command
            BiosName = string.Empty;
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length != 0)
            {
                // Exactly one last byte is removed, so further NULs inside the reply stay in the
                // string. Example: a 6-byte reply yields 5 characters, and a 1-byte reply yields
                // an empty string.
                BiosName = System.Text.Encoding.ASCII.GetString(dcp.Data, 0, dcp.Data.Length - 1);
            }

            // The handle is set on every reply.
            _dataReceivingFinished.Set();
        }

        #endregion
    }
}
