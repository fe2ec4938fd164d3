using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download
{
    /// <summary>
    /// Class for getting the memory type identifier.
    /// </summary>
    [Command("GetMemTypeIdentifierCmd", "GetMemTypeIdentifierCmd", "Download", "get memory type identifier.")]
    public class GetMemTypeIdentifierCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets the memtype main identifier.
        /// </summary>
        public byte[] MemtypeMainIdentifier { get; private set; }

        /// <summary>
        /// Gets the second identifier.
        /// </summary>
        public byte SecondIdentifier { get; private set; }

        /// <summary>
        /// Gets or sets the memory number:
        //        Speicher des Mikrocontrollers -> Memnumber 1;
        //        Speicher des FPGA (auf SI) -> Memnumber 4;
        //        Speicher des FPGA (DIO Board 1) -> Memnumber 5;
        //        Speicher des FPGA (DIO Board 2) -> Memnumber 6;
        //        Speicher des FPGA (Kanal 3/4) -> Memnumber 7;
        //        Speicher des FPGA (Kanal 5/6) -> Memnumber 8;
        /// </summary>
        [Property("MemNumber", "MemNumber", "Parameter",
            @"Gets or sets the memory number:
        Speicher des Mikrocontrollers -> Memnumber 1;
        Speicher des FPGA (auf SI) -> Memnumber 4;
        Speicher des FPGA (DIO Board 1) -> Memnumber 5;
        Speicher des FPGA (DIO Board 2) -> Memnumber 6;
        Speicher des FPGA (Kanal 3/4) -> Memnumber 7;
        Speicher des FPGA (Kanal 5/6) -> Memnumber 8;")]
        public byte MemNumber { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetMemTypeIdentifierCmd"/> class.
        /// </summary>
        public GetMemTypeIdentifierCmd()
        {
            // Command 14, sub 16, in get class 24. It only reads, so set behaviour is switched off
            // for it.
            CmdNr = 14;
            CmdSubNr = 16;
            CmdClassGet = 24;
            IsSetCmd = false;
            SetCmdBehaviourPossible = false;
            // Stays 0 until the caller picks a memory. The reply echoes the number back and
            // overwrites it.
            MemNumber = 0;
        }

        /// <summary>
        /// Inserts the outgoing data into protocol.
        /// </summary>
        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The request payload is just the single memory number byte.
            _deviceComProtocol.Data = new[] { MemNumber };
        }

        /// <summary>
        /// Extracts the incoming data.
        /// </summary>
        /// <param name="dcp">The incoming device communication protocol.</param>
        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // A reply holds the memory number, four main identifier bytes and one second
            // identifier byte, six bytes in all. A shorter reply throws before any property
            // changes, and bytes past the sixth are ignored.
            if (dcp.Data.Length < 6)
                throw new System.ArgumentException("Too few bytes in data block".Localize());

            MemNumber = dcp.Data[0];
            MemtypeMainIdentifier = new byte[4];
            MemtypeMainIdentifier[0] = dcp.Data[1];
            MemtypeMainIdentifier[1] = dcp.Data[2];
            MemtypeMainIdentifier[2] = dcp.Data[3];
            MemtypeMainIdentifier[3] = dcp.Data[4];
            SecondIdentifier = dcp.Data[5];
            // The waiting caller is released only after every field has been filled.
            _dataReceivingFinished.Set();
        }
    }
}
