using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio
{
    /// <summary>
    /// Get/Set the garmerio lamp switch on time.
    /// </summary>
    [Command("OptoLampSwitchOnTimeCmd", "OptoLampSwitchOnTimeCmd", "Garmerio", "Get or set the switch on lamp time.")]
    public class OptoLampSwitchOnTimeCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets the switch on time in milliseconds.
        /// </summary>
        [Property("TimeInMs", "TimeInMs", "Parameter", "Gets or sets the switching on time in milliseconds.")]
        public ushort? TimeInMs { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OptoLampSwitchOnTimeCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0xB3;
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
            // A null time sends 100 ms as two bytes. A get sends an empty payload.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(TimeInMs.GetValueOrDefault(100)) : new byte[0];
        }

        /// <summary>
        /// Extracts the incoming data.
        /// </summary>
        /// <param name="dcp">The incoming device communication protocol.</param>
        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 2)
                throw new ArgumentException("Too few bytes in data block".Localize());

            TimeInMs = BitConverter.ToUInt16(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
