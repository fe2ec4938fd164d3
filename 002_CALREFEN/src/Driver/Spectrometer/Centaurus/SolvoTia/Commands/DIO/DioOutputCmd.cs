using System;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Common;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DIO
{
    /// <summary>
    /// Writes one output channel. Channel 0xff makes Value a mask over all channels.
    /// </summary>
    [Command("DioOutputCmd", "DioOutputCmd", "DIO", "Output to digital io.")]
    public class DioOutputCmd : DeviceCmdBase
    {
        public DioOutputCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0x25;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;

            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;

            Channel = 0;
            Value = 0;
        }

        /// <summary>
        /// Gets or sets the channel (0-7).
        /// </summary>
        [Property("Channel", "Channel", "Parameter", "Gets or sets the channel (0-7).")]
        public byte Channel { get; set; }

        /// <summary>
        /// Gets or sets the value of the output channel (in the case of 0xff for the channel the value is the mask value of all channels).
        /// </summary>
        [Property("Value", "Value", "Parameter", "Gets or sets the value of the output channel (in the case of 0xff for the channel the value is the mask value of all channels).")]
        public ushort Value { get; set; }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The payload is the same 3 bytes for get and set: channel, then Value in the host's
            // byte order.
            _deviceComProtocol.Data = new byte[3];
            _deviceComProtocol.Data[0] = Channel;
            Array.Copy(BitConverter.GetBytes(Value), 0, _deviceComProtocol.Data, 1, 2);
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Only the channel byte is required. Value changes only when at least 3 bytes arrive.
            if (dcp.Data.Length < 1)
                throw new ArgumentException("Too few bytes in data block".Localize());

            Channel = dcp.Data[0];

            if (dcp.Data.Length >= 3)
                Value = BitConverter.ToUInt16(dcp.Data, 1);

            _dataReceivingFinished.Set();
        }
    }
}
