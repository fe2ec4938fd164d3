using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio
{
    /// <summary>
    /// Get/Set the white signal to be accepted.
    /// </summary>
    [Command("OptoLevelWhiteCmd", "OptoLevelWhiteCmd", "Garmerio", "Get or set the for 100 % reflection.")]
    public class OptoLevelWhiteCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets the white signal to be accepted in counts.
        /// </summary>
        [Property("LevelInCounts", "LevelInCounts", "Parameter", "Gets or sets the niveau for 100 % reflection.")]
        public ushort? LevelInCounts { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OptoLevelWhiteCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0xB0;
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
            // A null level sends 60000 counts, which still fits a ushort.
            var level = LevelInCounts ?? 60000;
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(level) : new byte[0];
        }

        /// <summary>
        /// Extracts the incoming data.
        /// </summary>
        /// <param name="dcp">The incoming device communication protocol.</param>
        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 2)
                throw new ArgumentException("Too few bytes in data block".Localize());

            LevelInCounts = BitConverter.ToUInt16(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
