/*
 * Reads the number of stored errors with sub-command 34. No data is sent, and the reply must be
 * exactly two bytes, which are read as an unsigned 16-bit count.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfGetErrorCountCmd", "JdfGetErrorCountCmd", "JdFilterPlatine", "Get error count.")]
    public class JdfGetErrorCountCmd : DeviceCmdBase
    {
        [Property("Count", "Count", "Parameter", "Gets or sets the number of errors.")]
        public ushort Count { get; set; }

        public JdfGetErrorCountCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 34;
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
            // Any length other than 2 throws, so a padded reply is also refused.
            if (dcp.Data.Length != 2)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            // Host byte order applies; 0A 00 gives a count of 10 on a little-endian host.
            Count = BitConverter.ToUInt16(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
