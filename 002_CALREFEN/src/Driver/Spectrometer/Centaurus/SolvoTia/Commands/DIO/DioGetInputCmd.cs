/*
 * Reads one digital input channel. InsertOutgoingDataIntoProtocol packs Channel and Value into a
 * three-byte request, and ExtractIncomingData writes the reply back into the same two properties.
 * After a round trip, both properties hold what the device returned.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Common;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DIO
{
    [Command("DioGetInputCmd", "Get Input", "DIO", "Read from a given input channel.")]
    public class DioGetInputCmd : DeviceCmdBase
    {
        public DioGetInputCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0x27;
            CmdClassGet = 0x18;
            IsSetCmd = false;
            SetCmdBehaviourPossible = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;

            Channel = 0;
            Value = 0;

            TimeoutMs = 1000;
        }

        /// <summary>
        /// Channel to read from
        /// </summary>
        [Property("Channel", "Channel", "Parameter", "Channel to read from")]
        public byte Channel { get; set; }

        /// <summary>
        /// The property returns the value.
        /// </summary>
        [Property("Value", "Value", "Parameter", "The property returns the value.")]
        public ushort Value { get; set; }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // Byte 0 is Channel and bytes 1-2 are Value in machine byte order. For example,
            // Channel 3 with Value 0x0102 gives 03 02 01 on little-endian hardware.
            _deviceComProtocol.Data = new byte[3];
            _deviceComProtocol.Data[0] = Channel;
            Array.Copy(BitConverter.GetBytes(Value), 0, _deviceComProtocol.Data, 1, 2);
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // A one-byte reply is accepted and updates only Channel. Value keeps its previous
            // content unless at least three bytes arrived.
            if (dcp.Data.Length < 1)
                throw new ArgumentException("Too few bytes in data block".Localize());

            Channel = dcp.Data[0];

            if (dcp.Data.Length >= 3)
                Value = BitConverter.ToUInt16(dcp.Data, 1);

            // Signals the end of receiving only after the properties are updated.
            _dataReceivingFinished.Set();
        }
    }
}
