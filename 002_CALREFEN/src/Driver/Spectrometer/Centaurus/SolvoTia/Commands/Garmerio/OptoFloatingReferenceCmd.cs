using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio
{
    /// <summary>
    /// Get/Set the use of the floating reference.
    /// </summary>
    [Command("OptoFloatingReferenceCmd", "OptoFloatingReferenceCmd", "Garmerio", "Get or set the floating reference.")]
    public class OptoFloatingReferenceCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets whether floating reference is used or not.
        /// </summary>
        [Property("Use", "Use", "Parameter", "Gets or sets the floating reference 1/0 -> ja/nein.")]
        public bool? Use { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OptoFloatingReferenceCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0x99;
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
            // Null and false both send 0, and true sends 1, as two bytes.
            var ui16scans = Convert.ToUInt16(Use == true ? 1 : 0);
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(ui16scans) : new byte[0];
        }

        /// <summary>
        /// Extracts the incoming data.
        /// </summary>
        /// <param name="dcp">The incoming device communication protocol.</param>
        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 2)
                throw new ArgumentException("Too few bytes in data block".Localize());

            // Any nonzero reply value reads as true.
            Use = BitConverter.ToUInt16(dcp.Data, 0) != 0;
            _dataReceivingFinished.Set();
        }
    }
}
