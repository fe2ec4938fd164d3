using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download
{
    /// <summary>
    /// Class for getting the number of memory.
    /// </summary>
    [Command("GetNumberOfMemoryCmd", "GetNumberOfMemoryCmd", "Download", "get number of memory.")]
    public class GetNumberOfMemoryCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets the number of memory.
        /// </summary>
        [Property("NumberOfMemory", "NumberOfMemory", "Parameter", "Gets the number of the memory.")]
        public byte NumberOfMemory { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetNumberOfMemoryCmd"/> class.
        /// </summary>
        public GetNumberOfMemoryCmd()
        {
            CmdNr = 14;
            CmdSubNr = 5;
            CmdClassGet = 24;
            IsSetCmd = false;
            NumberOfMemory = 0;
        }

        /// <summary>
        /// Inserts the outgoing data into protocol.
        /// </summary>
        protected override void InsertOutgoingDataIntoProtocol()
        {
            // Cleared before each send so that a reply without data reads as 0 rather than as an
            // earlier result.
            NumberOfMemory = 0;
        }

        /// <summary>
        /// Extracts the incoming data.
        /// </summary>
        /// <param name="dcp">The incoming device communication protocol.</param>
        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // An empty reply is accepted; NumberOfMemory then stays 0 and the waiter is still
            // released.
            if (dcp.Data.Length != 0)
                NumberOfMemory = dcp.Data[0];
            _dataReceivingFinished.Set();
        }
    }
}
