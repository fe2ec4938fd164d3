/*
 * Reads or writes one unsigned 32-bit value on the device, addressed by a Mode byte and a Channel
 * byte. IsSetCmd picks the request shape: six bytes including the value for a write, or two
 * address bytes for a read. ExtractIncomingData expects six bytes back and overwrites Mode,
 * Channel and NumericalValue from them.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Common;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command("DataU32Cmd", "DataU32Cmd", "Data transfer", "Reads from or writes to a device an unsigned integer")]
    public class DataU32Cmd : DeviceCmdBase
    {
        public DataU32Cmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0xfe;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;

            // The command starts in set mode. The two-byte read form is sent only when IsSetCmd is
            // false.
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        [Property("Mode", "Mode", "Parameter", "")]
        public byte Mode { get; set; }

        [Property("Channel", "Channel", "Parameter", "")]
        public byte Channel { get; set; }

        [Property("NumericalValue", "Numerical value", "Parameter", "")]
        public uint NumericalValue { get; set; }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            if (IsSetCmd)
            {
                // The layout is Mode, Channel, then the uint in machine byte order. For example,
                // Mode 2, Channel 1 and value 1000 give 02 01 E8 03 00 00 on little-endian
                // hardware.
                _deviceComProtocol.Data = new byte[6];
                _deviceComProtocol.Data[0] = Mode;
                _deviceComProtocol.Data[1] = Channel;
                Array.Copy(BitConverter.GetBytes(NumericalValue), 0, _deviceComProtocol.Data, 2, 4);
            }
            else
            {
                _deviceComProtocol.Data = new byte[2];
                _deviceComProtocol.Data[0] = Mode;
                _deviceComProtocol.Data[1] = Channel;
            }
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Six bytes are needed even for a read reply, because the value is always decoded.
            if (dcp.Data.Length < 6)
                throw new ArgumentException("Too few bytes in data block".Localize());

            Mode = dcp.Data[0];
            Channel = dcp.Data[1];
            // Bytes 2-5 are read back in the same machine byte order used for sending.
            NumericalValue = BitConverter.ToUInt32(dcp.Data, 2);

            _dataReceivingFinished.Set();
        }
    }
}
