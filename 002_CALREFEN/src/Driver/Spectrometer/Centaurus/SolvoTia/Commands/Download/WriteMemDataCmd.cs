using System.Collections.Generic;
using System.Linq;
using System;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download
{
    /// <summary>
    /// Class for writing the memory data.
    /// </summary>
    [Command("WriteMemDataCmd", "WriteMemDataCmd", "Download", "Write memory data.")]
    public class WriteMemDataCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets the start address of the block to write.
        /// </summary>
        [Property("BlockAddress", "BlockAddress", "Parameter", "Gets or sets the start address of the block to write.")]
        public UInt32 BlockAddress { get; set; }

        /// <summary>
        /// Gets or sets the count of bytes to write.
        /// </summary>
        [Property("NumberOfBytes", "NumberOfBytes", "Parameter", "Gets or sets the count of bytes to write.")]
        public Byte NumberOfBytes { get; set; }

        /// <summary>
        /// Gets or sets byte array of the data to be written.
        /// </summary>
        [Property("Data", "Data", "Parameter", "Byte array of the data to be written.")]
        public Byte[] Data { get; set; }

        /// <summary>
        /// Gets or sets the checksum.
        /// </summary>
        [Property("CheckSum", "CheckSum", "Parameter", "Gets or sets the checksum.")]
        public Byte CheckSum { get; set; }

        /// <summary>
        /// Gets the error number.
        /// </summary>
        [Property("Error", "Error", "Parameter", "Gets the error number.")]
        public ushort Error { get; private set; }

        private int _blockaddressLength;

        /// <summary>
        /// Initializes a new instance of the <see cref="WriteMemDataCmd"/> class.
        /// </summary>
        public WriteMemDataCmd()
        {
            CmdNr = 14;
            CmdSubNr = 36;
            CmdClassSet = 25;
            IsSetCmd = true;

            Error = 0;
            _blockaddressLength = 0;
        }

        /// <summary>
        /// Inserts the outgoing data into protocol.
        /// </summary>
        protected override void InsertOutgoingDataIntoProtocol()
        {
            Error = 0;
            // Always 4, the width of a UInt32 address.
            _blockaddressLength = BitConverter.GetBytes(BlockAddress).Length;
            var addressArray = BitConverter.GetBytes(BlockAddress);
            // Unlike the read command, the address is sent reversed. On a little-endian host,
            // 0x00001000 goes out as 00 00 10 00.
            Array.Reverse(addressArray);
            var databytes = new List<byte>();
            databytes.AddRange(addressArray);
            // The layout is four address bytes, the count byte, the data bytes, then the checksum
            // byte. NumberOfBytes is not checked against the length of Data.
            databytes.Add(NumberOfBytes);
            databytes.AddRange(Data);
            databytes.Add(CheckSum);
            _deviceComProtocol.Data = databytes.ToArray();
        }

        /// <summary>
        /// Extracts the incoming data.
        /// </summary>
        /// <param name="dcp">The incoming device communication protocol.</param>
        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // As in CheckFlashSectorCmd, the reply holds the four address bytes followed by the
            // two error bytes; a shorter reply leaves Error and BlockAddress unchanged.
            if (dcp.Data.Length >= _blockaddressLength + 2)
            {
                Error = BitConverter.ToUInt16(dcp.Data, _blockaddressLength);
                var blockaddress = dcp.Data;
                Array.Resize(ref blockaddress, _blockaddressLength);
                Array.Reverse(blockaddress);
                BlockAddress = BitConverter.ToUInt32(blockaddress, 0);
            }
            _dataReceivingFinished.Set();
        }
    }
}
