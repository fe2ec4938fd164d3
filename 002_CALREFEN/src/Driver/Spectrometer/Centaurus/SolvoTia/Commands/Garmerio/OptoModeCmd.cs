using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio
{
    /// <summary>
    /// Set/Get the mode.
    /// </summary>
    [Command("OptoModeCmd", "OptoModeCmd", "Garmerio", "Gets or sets the working mode (single or continuous plate detection).")]
    public class OptoModeCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets the mode. 0 - Standardmessung (Einzel- oder Longscan-Messung), 1- automatische Scheibenerkennung.
        /// </summary>
        [Property("Mode", "Mode", "Parameter", "Gets or sets the mode. 0 - Standardmessung (Einzel- oder Longscan-Messung), 1- automatische Scheibenerkennung.")]
        public ushort? Mode { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OptoModeCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0x91;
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
            // A null mode sends 0, standard measurement; 1 selects automatic plate recognition.
            var ui16Mode = Mode ?? 0;
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(ui16Mode) : new byte[0];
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
            Mode = BitConverter.ToUInt16(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
