using System;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Common;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DIO
{
    /// <summary>
    /// Configures an output channel. A set sends 11 bytes and a get sends only the channel.
    /// </summary>
    [Command("DioOutputConfigCmd", "DioOutputConfigCmd", "DIO", "Config output to digital IO.")]
    public class DioOutputConfigCmd : DeviceCmdBase
    {
        public DioOutputConfigCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0x24;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;

            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        /// <summary>
        /// Gets or sets the number of the output channel (0-indexed, 0xff stands for the mask of all values).
        /// </summary>
        [Property("Channel", "Channel", "Parameter", "Gets or sets the number of the output channel (0-indexed, 0xff stands for the mask of all values).")]
        public byte Channel { get; set; }

        /// <summary>
        /// Gets or sets the type of the register (channel) -> 0 static, 1 dynamic.
        /// </summary>
        [Property("TypeReg", "TypeReg", "Parameter", "Gets or sets the type of the register (channel) -> 0 static, 1 dynamic.")]
        public ushort TypeReg { get; set; }

        /// <summary>
        /// Gets or sets the polarisation of the register (channel) -> 0 low active, 1 high active.
        /// </summary>
        [Property("PolReg", "PolReg", "Parameter", "Gets or sets the polarisation of the register (channel) -> 0 low active, 1 high active.")]
        public ushort PolReg { get; set; }

        /// <summary>
        /// Gets or sets the gap between two sequential trigger signals as number of 0,1 ms time sclices. Only for TypeReg == dynamic.
        /// </summary>
        [Property("PulseGapReg", "PulseGapReg", "Parameter", "Gets or sets the gap between two sequential trigger signals as number of 0,1 ms time sclices. Only for TypeReg == dynamic.")]
        public ushort PulseGapReg { get; set; }

        /// <summary>
        /// Gets or sets the width of one trigger signal as number of 0,1 ms time sclices. Only for TypeReg == dynamic.
        /// </summary>
        [Property("PulseTimeReg", "PulseTimeReg", "Parameter", "Gets or sets the width of one trigger signal as number of 0,1 ms time sclices. Only for TypeReg == dynamic.")]
        public ushort PulseTimeReg { get; set; }

        /// <summary>
        /// Gets or sets the number of trigger signals. Only for TypeReg == dynamic.
        /// </summary>
        [Property("PulseCountReg", "PulseCountReg", "Parameter", "Gets or sets the number of trigger signals. Only for TypeReg == dynamic.")]
        public ushort PulseCountReg { get; set; }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            if (IsSetCmd)
            {
                // The layout is byte 0 channel, then five 16-bit registers at offsets 1, 3, 5, 7
                // and 9 in the host's byte order.
                _deviceComProtocol.Data = new byte[11];
                // Only the low byte of the short is taken. On a little-endian host it equals
                // Channel.
                Array.Copy(BitConverter.GetBytes((short)Channel), 0, _deviceComProtocol.Data, 0, 1);
                Array.Copy(BitConverter.GetBytes(TypeReg), 0, _deviceComProtocol.Data, 1, 2);
                Array.Copy(BitConverter.GetBytes(PolReg), 0, _deviceComProtocol.Data, 3, 2);
                // Gap and width count 0.1 ms slices. For example, PulseTimeReg 50 means 5 ms.
                Array.Copy(BitConverter.GetBytes(PulseGapReg), 0, _deviceComProtocol.Data, 5, 2);
                Array.Copy(BitConverter.GetBytes(PulseTimeReg), 0, _deviceComProtocol.Data, 7, 2);
                Array.Copy(BitConverter.GetBytes(PulseCountReg), 0, _deviceComProtocol.Data, 9, 2);
            }
            else
            {
                // A get sends only the channel that is being queried.
                _deviceComProtocol.Data = new byte[1];
                _deviceComProtocol.Data[0] = Channel;
            }
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // The reply must carry all 11 bytes. A shorter reply throws before any property is
            // overwritten.
            if (dcp.Data.Length < 11)
                throw new ArgumentException("Too few bytes in data block".Localize());

            Channel = dcp.Data[0];
            TypeReg = BitConverter.ToUInt16(dcp.Data, 1);
            PolReg = BitConverter.ToUInt16(dcp.Data, 3);
            PulseGapReg = BitConverter.ToUInt16(dcp.Data, 5);
            PulseTimeReg = BitConverter.ToUInt16(dcp.Data, 7);
            PulseCountReg = BitConverter.ToUInt16(dcp.Data, 9);

            _dataReceivingFinished.Set();
        }
    }
}
