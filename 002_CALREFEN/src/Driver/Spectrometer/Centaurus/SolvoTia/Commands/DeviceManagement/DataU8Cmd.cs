/*
 * Reads or writes one byte value on the device, addressed by a Mode byte and a Channel byte. In
 * set mode, the request is Mode, Channel and the value. In get mode, only the two address bytes go
 * out. ExtractIncomingData takes the first three reply bytes back into the three properties.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Common;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command("DataU8Cmd", "DataU8Cmd", "Data transfer", "Reads from or writes to a device a byte")]
    public class DataU8Cmd : DeviceCmdBase
    {
        public DataU8Cmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0xfc;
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
        public byte NumericalValue { get; set; }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            if (IsSetCmd)
            {
                // No byte-order handling is needed here, because every field is a single byte. For
                // example, Mode 1, Channel 4 and value 200 give 01 04 C8.
                _deviceComProtocol.Data = new byte[3];
                _deviceComProtocol.Data[0] = Mode;
                _deviceComProtocol.Data[1] = Channel;
                _deviceComProtocol.Data[2] = NumericalValue;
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
            // A reply must hold at least Mode, Channel and the value byte, or it throws and no
            // property changes.
            if (dcp.Data.Length < 3)
                throw new ArgumentException("Too few bytes in data block".Localize());

            Mode = dcp.Data[0];
            Channel = dcp.Data[1];
            NumericalValue = dcp.Data[2];

            _dataReceivingFinished.Set();
        }
    }
}
