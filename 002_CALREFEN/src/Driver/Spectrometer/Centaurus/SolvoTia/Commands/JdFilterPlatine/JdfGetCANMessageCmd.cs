/*
 * Fetches one message as a raw byte block with sub-command 24. The request carries no data. The
 * reply must hold at least 14 bytes, and the whole block is kept in Data for callers to decode.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using System.Collections.Generic;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfGetCANMessageCmd", "JdfGetCANMessageCmd", "JdFilterPlatine", "Get CAN message.")]
    public class JdfGetCANMessageCmd : DeviceCmdBase
    {
        [Property("Data", "Data", "Parameter", "Get CAN message data.", IsReadonly = true)]
        public byte[] Data { get; private set; }

        public JdfGetCANMessageCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 24;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            _deviceComProtocol.Data = new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Fourteen bytes is the lower bound; a longer block is kept whole, not cut to 14.
            if (dcp.Data.Length < 14)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            // Data gets a new array, so it does not share storage with the protocol object's
            // buffer.
            Data = new byte[dcp.Data.Length];
            dcp.Data.CopyTo(Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
