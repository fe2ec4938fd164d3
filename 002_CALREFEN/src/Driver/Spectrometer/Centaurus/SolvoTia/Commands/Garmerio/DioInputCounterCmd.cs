using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio
{
    /// <summary>
    /// EL-23302  Bereitstellung des Digital Input Laufmetersignals als Counter. 
    /// Lesen des Zählerwertes des integrierten Flankenzählers. Für jeden Kanal separat verfügbar (DeviceID = 2 für DIO-Board[Kanal 0…7]).
    /// <para>Setzen des Zählerstandes des Digital Input Flanken Zählers.
    /// Ein setzen auf den Wert „0“ entspricht einem Rücksetzen.</para>
    /// </summary>
    [Command("DioInputCounterCmd", "DioInputCounterCmd", "DIO", "EL-23302  Bereitstellung des Digital Input Laufmetersignals als Counter. Lesen des Zählerwertes des integrierten Flankenzählers. Für jeden Kanal separat verfügbar (DeviceID = 2 für DIO-Board[Kanal 0…7]). Setzen des Zählerstandes des Digital Input Flanken Zählers. Ein setzen auf den Wert „0“ entspricht einem Rücksetzen.")]
    public class DioInputCounterCmd : DeviceCmdBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DioInputCounterCmd()
        {
            // Get uses class 0x18 and set uses class 0x19. The flags ask for the device ID and the
            // status to be added to the data.
            CmdNr = 0xB0;
            CmdSubNr = 0x2C;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        /// <summary>
        /// Gets or sets the channel (0-7).
        /// </summary>
        [Property("Channel", "Channel", "Parameter", "Gets or sets the channel (0-7).")]
        public byte Channel { get; set; }

        /// <summary>
        /// Gets or sets the counter.
        /// </summary>
        [Property("Counter", "Counter", "Parameter", "Gets or sets the counter.")]
        public uint Counter { get; set; }

        /// <summary>
        /// Inserts the outgoing data into protocol.
        /// </summary>
        protected override void InsertOutgoingDataIntoProtocol()
        {
            if (IsSetCmd)
            {
                // The set payload is five bytes: the channel, then the counter in host order.
                // Setting the counter to 0 resets it. On a little-endian host, channel 3 with
                // counter 1000 gives 03 E8 03 00 00.
                _deviceComProtocol.Data = new byte[5];
                // Only the low byte of the short is copied, so the channel takes a single byte.
                Array.Copy(BitConverter.GetBytes((short)Channel), 0, _deviceComProtocol.Data, 0, 1);
                Array.Copy(BitConverter.GetBytes(Counter), 0, _deviceComProtocol.Data, 1, 4);
            }
            else
                _deviceComProtocol.Data = BitConverter.GetBytes((short)Channel);
        }

        /// <summary>
        /// Extracts the incoming data.
        /// </summary>
        /// <param name="dcp">The incoming device communication protocol.</param>
        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // The reply is one channel byte followed by a four-byte counter.
            if (dcp.Data.Length < 5)
                throw new ArgumentException("Too few bytes in data block".Localize());

            Channel = dcp.Data[0];
            Counter = BitConverter.ToUInt32(dcp.Data, 1);
            _dataReceivingFinished.Set();
        }
    }
}
