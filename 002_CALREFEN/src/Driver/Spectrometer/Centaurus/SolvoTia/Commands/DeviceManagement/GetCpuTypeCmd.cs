/*
 * Queries the CPU type as a string, using an empty request payload. The reply is decoded as ASCII
 * with its final byte dropped. InsertOutgoingDataIntoProtocol clears CpuType before each send, so
 * an empty reply leaves it empty.
 */
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command(nameof(GetCpuTypeCmd), "GetCpuType", "Device Management", "Gets the CPU type from the device")]
    public class GetCpuTypeCmd : DeviceCmdBase
    {
        #region Constructors

        public GetCpuTypeCmd()
        {
            CmdNr = 0x02;       // 2
            CmdSubNr = 0x04;    // 4
            CmdClassGet = 0x18; // 24
            SetCmdBehaviourPossible = false;
            IsSetCmd = false;
            CpuType = string.Empty;
        }

        #endregion

        #region Properties

        [Property("CpuType", "Cpu type", "Parameter", "The CPU type", IsReadonly = true)]
        public string CpuType { get; private set; }

        #endregion

        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // No data is send for a get CPU type command
            CpuType = string.Empty;
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length != 0)
            {
                // Exactly one last byte is cut off, and other NULs stay in the string. Example: an
                // 8-byte reply gives 7 characters, and a 1-byte reply gives an empty string.
                CpuType = System.Text.Encoding.ASCII.GetString(dcp.Data, 0, dcp.Data.Length - 1);
            }

            // The handle is set on every reply.
            _dataReceivingFinished.Set();
        }

        #endregion
    }
}
