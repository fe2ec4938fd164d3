/*
 * Sends sub-command 33 in set mode with an empty payload and treats any reply as completion. No
 * reply data is checked.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfClearErrorLogCmd", "JdfClearErrorLogCmd", "JdFilterPlatine", "Clear error log.")]
    public class JdfClearErrorLogCmd : DeviceCmdBase
    {
        public JdfClearErrorLogCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 33;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            _deviceComProtocol.Data = new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // The reply block is not read, so a reply of any length, including an empty one,
            // signals completion.
            _dataReceivingFinished.Set();
        }
    }
}
