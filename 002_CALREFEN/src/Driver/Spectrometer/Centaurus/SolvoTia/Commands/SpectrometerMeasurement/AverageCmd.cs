using System;
using System.Text;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerMeasurement
{
    /// <summary>
    ///  Get Average
    /// </summary>
    [Command("AverageCmd", "AverageCmd", "SpectrometerMeasurement", "Get or set average.")]
    public class AverageCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets the average.
        /// </summary>
        /// <value>
        /// The average.
        /// </value>
        [Property("Average", "Average", "Parameter", "Gets or sets the average.")]
        public ushort? Average { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AverageCmd"/> class.
        /// </summary>
        public AverageCmd()
        {
            // Shares command number 0xB0 with GetInterfaceTempCmd; the sub-number keeps the two
            // apart in FrameReceivedHandler.
            CmdNr = 0xB0;
            CmdSubNr = 0x02;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;
            // Assigning this runs the setter, which checks that the set class is nonzero and
            // derives CmdClass as 0x19.
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        /// <summary>
        /// Insert data into outgoing protocol
        /// </summary>
        protected override void InsertOutgoingDataIntoProtocol()
        {
            // A null Average is sent as 0. The value goes out as 2 bytes in host byte order, while
            // a get request has an empty payload.
            _deviceComProtocol.Data = (IsSetCmd) ? BitConverter.GetBytes(Average ?? 0) : new byte[0];
        }

        /// <summary>
        /// Extracts the incoming data.
        /// </summary>
        /// <param name="dcp">The DCP.</param>
        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // An answer too short to hold a ushort throws here, which leaves the completion event
            // unset.
            if (dcp.Data.Length < 2)
            {
                throw new System.ArgumentException("Too few bytes in data block".Localize());
            }
            Average = BitConverter.ToUInt16(dcp.Data, 0);
            _dataReceivingFinished.Set();            // frame completely received
        }
    }
}
