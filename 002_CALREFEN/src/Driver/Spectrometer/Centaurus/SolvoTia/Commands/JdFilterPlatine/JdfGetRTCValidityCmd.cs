/*
 * Reads one clock validity byte with sub-command 26. The request is always empty. The first reply
 * byte is stored unchanged in RtcValid; the code puts no meaning on its value.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfGetRTCValidityCmd", "JdfGetRTCValidityCmd", "JdFilterPlatine", "Get RTC validity.")]
    public class JdfGetRTCValidityCmd : DeviceCmdBase
    {
        [Property("RtcValid", "RtcValid", "Parameter", "Gets the RTC validity value.", IsReadonly = true)]
        public byte RtcValid { get; private set; }

        public JdfGetRTCValidityCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 26;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The payload is empty whatever IsSetCmd holds, so this command only ever reads.
            _deviceComProtocol.Data = new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // The reply needs at least one byte; only byte 0 is kept.
            if (dcp.Data.Length < 1)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            RtcValid = dcp.Data[0];
            _dataReceivingFinished.Set();
        }
    }
}
