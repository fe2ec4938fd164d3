/*
 * Fetches one error log entry with sub-command 32. Index is sent as two bytes to pick the entry.
 * The reply has a fixed 49-byte layout: index (2), error code (2), status (1), checksum (4),
 * timestamp text (20) and error text (20). Every property is overwritten from it, including Index.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using System.Text;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfGetErrorCmd", "JdfGetErrorCmd", "JdFilterPlatine", "Get error information.")]
    public class JdfGetErrorCmd : DeviceCmdBase
    {
        [Property("Index", "Index", "Parameter", "Error index")]
        public ushort Index { get; set; }

        [Property("ErrorCode", "ErrorCode", "Parameter", "Error code")]
        public ushort ErrorCode { get; set; }

        [Property("ErrorStatus", "ErrorStatus", "Parameter", "Error status")]
        public byte ErrorStatus { get; set; }

        [Property("Checksum", "Checksum", "Parameter", "Checksum")]
        public uint Checksum { get; set; }

        [Property("Timestamp", "Timestamp", "Parameter", "Timestamp")]
        public string Timestamp { get; set; }

        [Property("ErrorText", "ErrorText", "Parameter", "Error text")]
        public string ErrorText { get; set; }

        public JdfGetErrorCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 32;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The payload is always the two-byte index in host order, whatever IsSetCmd holds;
            // index 3 is sent as 03 00 on a little-endian host.
            _deviceComProtocol.Data = BitConverter.GetBytes(Index);
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // The length must be exactly 2+2+1+4+20+20 = 49. Longer replies are rejected as well
            // as shorter ones.
            if (dcp.Data.Length != 49)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            Index = BitConverter.ToUInt16(dcp.Data, 0);
            ErrorCode = BitConverter.ToUInt16(dcp.Data, 2);
            ErrorStatus = dcp.Data[4];
            Checksum = BitConverter.ToUInt32(dcp.Data, 5);
            // Each text field is a fixed 20-byte ASCII slot; Trim('\0') removes NUL padding from
            // both ends but keeps any spaces.
            Timestamp = Encoding.ASCII.GetString(dcp.Data, 9, 20).Trim('\0');
            ErrorText = Encoding.ASCII.GetString(dcp.Data, 29, 20).Trim('\0');
            _dataReceivingFinished.Set();
        }
    }
}
