using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio
{
    /// <summary>
    /// Get/Set the master module id.
    /// </summary>
    [Command("OptoMasterModuleCmd", "OptoMasterModuleCmd", "Garmerio", "Gets or sets the id of the master module.")]
    public class OptoMasterModuleCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets the master module id (valid values are 1-4).
        /// </summary>
        [Property("ModuleId", "ModuleId", "Parameter", "Gets or sets the id of the master module (valid values are 1-4).")]
        public byte? ModuleId { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OptoMasterModuleCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0xB1;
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
                _deviceComProtocol.Data = new byte[1];
                // A null value sends 0, which lies outside the documented range of 1 to 4.
                _deviceComProtocol.Data[0] = ModuleId.GetValueOrDefault();
            }
            else
                _deviceComProtocol.Data = new byte[0];
        }

        /// <summary>
        /// Extracts the incoming data.
        /// </summary>
        /// <param name="dcp">The incoming device communication protocol.</param>
        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 1)
                throw new ArgumentException("Too few bytes in data block".Localize());

            // The master module id is one byte.
            ModuleId = dcp.Data[0];
            _dataReceivingFinished.Set();
        }
    }
}
