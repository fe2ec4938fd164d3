/*
 * Reads or writes a 32-bit identifier with sub-command 13. In set mode
 * InsertOutgoingDataIntoProtocol serialises CANIdentifier. ExtractIncomingData parses the first
 * four reply bytes into the same property and then signals completion.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using System.Text;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfCANIdentifierCmd", "JdfCANIdentifierCmd", "JdFilterPlatine", "CAN identifier.")]
    public class JdfCANIdentifierCmd : DeviceCmdBase
    {
        [Property("CANIdentifier", "CANIdentifier", "Parameter", "Gets or sets the CAN identifier.")]
        public uint CANIdentifier { get; set; }

        public JdfCANIdentifierCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 13;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The bytes follow host order; for example 0x123 becomes 23 01 00 00 on a
            // little-endian host.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(CANIdentifier) : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Four bytes is the minimum that ToUInt32 can read; a shorter block raises the
            // localized ArgumentException before any conversion.
            if (dcp.Data.Length < 4)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            CANIdentifier = BitConverter.ToUInt32(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
