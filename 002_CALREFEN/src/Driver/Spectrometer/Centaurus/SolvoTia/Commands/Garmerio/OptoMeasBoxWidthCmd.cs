using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio
{
    /// <summary>
    /// Get/Set the width of a garmerio measurement box.
    /// </summary>
    [Command("OptoMeasBoxWidthCmd", "OptoMeasBoxWidthCmd", "Garmerio", "Gets or sets the width of the measurement box.")]
    public class OptoMeasBoxWidthCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets the width of garmerio measurement box with peak detection enabled. Since 1.3.4.6
        /// </summary>
        [Property("WidthInScans", "WidthInScans", "Parameter", "Gets or sets the measurement box width (number of scans).")]
        public ushort? WidthInScans { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OptoMeasBoxWidthCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0x94;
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
            if (IsSetCmd)
            {
                // Only a set checks the width: values below 2 throw, while a null value becomes 2
                // and passes.
                if (WidthInScans.GetValueOrDefault(2) < 2)
                    throw new ArgumentException("WidthInScans");
            }

            // A get sends an empty payload.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(WidthInScans.GetValueOrDefault(2)) : new byte[0];
        }

        /// <summary>
        /// Extracts the incoming data.
        /// </summary>
        /// <param name="dcp">The incoming device communication protocol.</param>
        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 2)
                throw new ArgumentException("Too few bytes in data block".Localize());

            WidthInScans = BitConverter.ToUInt16(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
