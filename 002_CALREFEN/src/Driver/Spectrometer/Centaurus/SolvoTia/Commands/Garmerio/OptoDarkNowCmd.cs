using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio
{
    /// <summary>
    /// Force a dark measurement during automatic plate recognition.
    /// </summary>
    [Command("OptoDarkNowCmd", "OptoDarkNowCmd", "Garmerio", "Force a dark measurement during automatic plate recognition.")]
    public class OptoDarkNowCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets whether to immediately use dark measurement.
        /// </summary>
        [Property("DarkNow", "DarkNow", "Parameter", "Force a dark measurement during automatic plate recognition. 1 means the next measurement will be a dark measurement.")]
        public ushort DarkNow { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OptoDarkNowCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0x90;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;

            // The default 1 requests that the next measurement be a dark measurement.
            DarkNow = 1;
        }

        /// <summary>
        /// Inserts the outgoing data into protocol.
        /// </summary>
        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The value is sent as two bytes. A get sends an empty payload.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(DarkNow) : new byte[0];
        }

        /// <summary>
        /// Extracts the incoming data.
        /// </summary>
        /// <param name="dcp">The incoming device communication protocol.</param>
        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 2)
                throw new ArgumentException("Too few bytes in data block".Localize());

            DarkNow = BitConverter.ToUInt16(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
