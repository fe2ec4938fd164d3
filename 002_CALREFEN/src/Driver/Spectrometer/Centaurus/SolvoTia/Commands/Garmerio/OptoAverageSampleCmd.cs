using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio
{
    /// <summary>
    /// Get/Set sample measurement average.
    /// </summary>
    [Command("OptoAverageSampleCmd", "OptoAverageSampleCmd", "Garmerio", "Gets or sets the average of sample measurement.")]
    public class OptoAverageSampleCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets the average of sample measurement.
        /// </summary>
        [Property("Average", "Average", "Parameter", "Gets or sets the average of sample measurement.")]
        public ushort? Average { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OptoAverageSampleCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0x9E;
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
            // A null Average sends 1. A get sends an empty payload.
            var mean = Average ?? 1;
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(mean) : new byte[0];
        }

        /// <summary>
        /// Extracts the incoming data.
        /// </summary>
        /// <param name="dcp">The incoming device communication protocol.</param>
        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 2)
                throw new ArgumentException("Too few bytes in data block".Localize());

            // The reply value is two bytes in host order.
            Average = BitConverter.ToUInt16(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
