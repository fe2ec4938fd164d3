using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download
{
    /// <summary>
    /// Class for setting the application state.
    /// </summary>
    [Command("SetApplicationStateCmd", "SetApplicationStateCmd", "Download", "Set application state.")]
    public class SetApplicationStateCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets the enable state of the application.
        /// </summary>
        [Property("Enable", "Enable", "Parameter", "Gets or sets the enable state of the application.")]
        public byte Enable { get; set; }

        /// <summary>
        /// Gets the error number.
        /// </summary>
        [Property("Error", "Error", "Parameter", "Gets the error number.")]
        public ushort Error { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetApplicationStateCmd"/> class.
        /// </summary>
        public SetApplicationStateCmd()
        {
            // Set command 14, sub 3, in set class 25.
            IsSetCmd = true;
            CmdNr = 14;
            CmdSubNr = 3;
            CmdClassSet = 25;
            Enable = 0;
            Error = 0;
        }

        /// <summary>
        /// Inserts the outgoing data into protocol.
        /// </summary>
        protected override void InsertOutgoingDataIntoProtocol()
        {
            // Reset so that a reply without an error field reads as 0.
            Error = 0;
            _deviceComProtocol.Data = new[] { Enable };
        }

        /// <summary>
        /// Extracts the incoming data.
        /// </summary>
        /// <param name="dcp">The incoming device communication protocol.</param>
        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Replies of one byte or less leave Enable and Error unchanged. Byte 0 echoes the
            // enable state and the two bytes after it hold the error number.
            if (dcp.Data.Length > 1)
            {
                Enable = dcp.Data[0];
                Error = System.BitConverter.ToUInt16(dcp.Data, 1);
            }
            _dataReceivingFinished.Set();
        }
    }
}
