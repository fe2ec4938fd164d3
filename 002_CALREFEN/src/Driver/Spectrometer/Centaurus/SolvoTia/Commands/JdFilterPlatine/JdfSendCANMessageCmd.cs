/*
 * Sends a caller-supplied raw byte block as the payload of sub-command 25 in set mode. The reply
 * data is not read. ExtractIncomingData only maps two status values to zero and then signals
 * completion.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using System.Collections.Generic;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfSendCANMessageCmd", "JdfSendCANMessageCmd", "JdFilterPlatine", "Send CAN message.")]
    public class JdfSendCANMessageCmd : DeviceCmdBase
    {
        [Property("Data", "Data", "Parameter", "Data bytes to send to CAN")]
        public byte[] Data { get; set; }

        public JdfSendCANMessageCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 25;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // Data must be assigned before sending; a null Data makes the length access throw. The
            // payload is a copy, so later changes to Data do not affect it.
            _deviceComProtocol.Data = new byte[Data.Length];
            Data.CopyTo(_deviceComProtocol.Data, 0);
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Only the low byte of Status is compared; a status whose low byte is 0xF8 or 0xF6 is
            // replaced with 0, and any other value is left as it was.
            if ((Status & 0xff) == 0xF8)
                Status = 0;
            if ((Status & 0xff) == 0xF6)
                Status = 0;

            _dataReceivingFinished.Set();
        }
    }
}
