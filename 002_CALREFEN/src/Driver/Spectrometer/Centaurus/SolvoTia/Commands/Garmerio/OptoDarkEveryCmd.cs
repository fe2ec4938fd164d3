using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio
{
    /// <summary>
    /// Controls the frequency of dark measurements.
    /// </summary>
    [Command("OptoDarkEveryCmd", "OptoDarkEveryCmd", "Garmerio", "Gets or sets the number of plates before a refresh of the dark measurement.")]
    public class OptoDarkEveryCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets the number of plates before a refresh of the dark measurement.
        /// Dark measurement every x-th plate. 0 means never.
        /// </summary>
        [Property("DarkEvery", "DarkEvery", "Parameter",
            @"Gets or sets the number of plates before a refresh of the dark measurement (0 means never). Dark measurement every x-th plate.")]
        public ushort? DarkEvery { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OptoDarkEveryCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0x98;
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
            // A null value sends 20 plates; 0 means a dark measurement is never refreshed. A get
            // sends an empty payload.
            var val = DarkEvery ?? 20;
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(val) : new byte[0];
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
            DarkEvery = BitConverter.ToUInt16(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
