using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio
{
    /// <summary>
    /// Get/Set the lamp address to be switched in garmerio mode.
    /// </summary>
    [Command("OptoLampAddressCmd", "OptoLampAddressCmd", "Garmerio", "Gets or sets the address of the lamp to switch in garmerio mode (e.g. 0xC0).")]
    public class OptoLampAddressCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets the address of lamp to switch.
        /// </summary>
        [Property("LampAddress", "LampAddress", "Parameter", "Address of lamp to switch in garmerio mode.")]
        public byte? LampAddress { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OptoLampAddressCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0xB4;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        /// <summary>
        /// Inserts the outgoing data into protocol.
        /// </summary>
        protected override void InsertOutgoingDataIntoProtocol()
        {
            // A null address sends 0xC0. The value goes out as a two-byte short, e.g. C0 00 on a
            // little-endian host.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes((short)LampAddress.GetValueOrDefault(0xC0)) : new byte[0];
        }

        /// <summary>
        /// Extracts the incoming data.
        /// </summary>
        /// <param name="dcp">The incoming device communication protocol.</param>
        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 1)
                throw new ArgumentException("Too few bytes in data block".Localize());

            // Only the first reply byte is read as the address.
            LampAddress = dcp.Data[0];
            _dataReceivingFinished.Set();
        }
    }
}
