using System;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Common;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DIO
{
    /// <summary>
    /// Configures an input channel. A set sends 9 bytes and a get sends only the channel.
    /// </summary>
    [Command("DioInputConfigCmd", "DioInputConfigCmd", "DIO", "EL-23302  Bereitstellung des Digital Input Laufmetersignals als Counter")]
    public class DioInputConfigCmd : DeviceCmdBase
    {
        public DioInputConfigCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0x26;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;

            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        /// <summary>
        /// Gets or sets the number of the output channel. 0 - 7 for DIO board (DeviceId == 2); 0 - 1 for spectrometer interface (DeviceId == 1)
        /// </summary>
        [Property("Channel", "Channel", "Parameter", "Gets or sets the number of the output channel. 0 - 7 for DIO board (DeviceId == 2); 0 - 1 for spectrometer interface (DeviceId == 1)")]
        public byte Channel { get; set; }

        /// <summary>
        /// Gets or sets the type of the register (channel) -> 0 static (Statischen Zustand des digitalen Eingangs erfassen), 1 dynamic (Flankenzähler).
        /// </summary>
        [Property("TypeReg", "TypeReg", "Parameter", "Gets or sets the type of the register (channel) -> 0 static (Statischen Zustand des digitalen Eingangs erfassen), 1 dynamic (Flankenzähler).")]
        public ushort TypeReg { get; set; }

        /// <summary>
        /// Gets or sets the polarisation of the register (channel) -> 0 low active oder fallende Flanke, 1 high active oder steigende Flanke.
        /// </summary>
        [Property("PolReg", "PolReg", "Parameter", "Gets or sets the polarisation of the register (channel) -> 0 low active oder fallende Flanke, 1 high active oder steigende Flanke.")]
        public ushort PolReg { get; set; }

        /// <summary>
        /// Time in ms between two subsequent cycles which will be done for one trigger signal. Only for TypeReg == dynamic.
        /// </summary>
        [Property("CycleTime", "CycleTime", "Parameter", "Time in ms between two subsequent cycles which will be done for one trigger signal. Only for TypeReg == dynamic.")]
        public ushort CycleTime { get; set; }

        /// <summary>
        /// Number of cycles to be done for one trigger signal. Only for TypeReg == dynamic.
        /// </summary>
        [Property("Cycles", "Cycles", "Parameter", "Number of cycles to be done for one trigger signal. Only for TypeReg == dynamic.")]
        public ushort Cycles { get; set; }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            if (IsSetCmd)
            {
                _deviceComProtocol.Data = new byte[9];
                // Only the low byte of the short is copied. On a little-endian host that byte is
                // the channel itself. Writing Data[0] directly would avoid depending on byte
                // order.
                Array.Copy(BitConverter.GetBytes((short)Channel), 0, _deviceComProtocol.Data, 0, 1);
                // The layout is byte 0 channel, 1-2 TypeReg, 3-4 PolReg, 5-6 CycleTime and 7-8
                // Cycles. Each value is 16 bits in the host's byte order.
                Array.Copy(BitConverter.GetBytes(TypeReg), 0, _deviceComProtocol.Data, 1, 2);
                Array.Copy(BitConverter.GetBytes(PolReg), 0, _deviceComProtocol.Data, 3, 2);
                Array.Copy(BitConverter.GetBytes(CycleTime), 0, _deviceComProtocol.Data, 5, 2);
                Array.Copy(BitConverter.GetBytes(Cycles), 0, _deviceComProtocol.Data, 7, 2);
            }
            else
            {
                // A get names only the channel whose configuration should come back.
                _deviceComProtocol.Data = new byte[1];
                _deviceComProtocol.Data[0] = Channel;
            }
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // The reply must carry the full 9-byte layout. A shorter reply throws and changes no
            // property.
            if (dcp.Data.Length < 9)
                throw new ArgumentException("Too few bytes in data block".Localize());

            // The offsets mirror the set payload exactly. Changing one side means changing the
            // other too.
            Channel = dcp.Data[0];
            TypeReg = BitConverter.ToUInt16(dcp.Data, 1);
            PolReg = BitConverter.ToUInt16(dcp.Data, 3);
            CycleTime = BitConverter.ToUInt16(dcp.Data, 5);
            Cycles = BitConverter.ToUInt16(dcp.Data, 7);

            _dataReceivingFinished.Set();
        }
    }
}
