using CALREFEN.Composables;
using System;
using System.Collections.Generic;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download
{
    /// <summary>
    /// Class for reading the memory data.
    /// </summary>
    [Command("ReadMemDataCmd", "ReadMemDataCmd", "Download", "read memory data.")]
    public class ReadMemDataCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets the start address of the block to read.
        /// </summary>
        [Property("BlockAddress", "BlockAddress", "Parameter", "Gets or sets the start address of the block to read.")]
        public UInt32 BlockAddress { get; set; }

        /// <summary>
        /// Gets or sets the count of bytes to read.
        /// </summary>
        [Property("NumberOfBytes", "NumberOfBytes", "Parameter", "Gets or sets the count of bytes to read.")]
        public Byte NumberOfBytes { get; set; }

        /// <summary>
        /// Gets the checksum.
        /// </summary>
        [Property("CheckSum", "CheckSum", "Parameter", "Gets or sets the checksum.")]
        public Byte CheckSum { get; private set; }

        private int _blockaddresslength;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadMemDataCmd"/> class.
        /// </summary>
        public ReadMemDataCmd()
        {
            CmdNr = 14;
            CmdSubNr = 35;
            CmdClassGet = 24;
            IsSetCmd = false;
            SetCmdBehaviourPossible = false;

            CheckSum = 0;
            _blockaddresslength = 0;
        }

        /// <summary>
        /// Inserts the outgoing data into protocol.
        /// </summary>
        protected override void InsertOutgoingDataIntoProtocol()
        {
            CheckSum = 0xb;
            var databytes = new List<byte>();
            // The address goes out in host byte order, four bytes, followed by the count byte,
            // five bytes in all. On a little-endian host, address 0x00001000 with count 16 gives
            // 00 10 00 00 10.
            databytes.AddRange(BitConverter.GetBytes(BlockAddress));
            // Records the address width, always 4 for a UInt32.
            _blockaddresslength = databytes.Count;
            databytes.Add(NumberOfBytes);
            _deviceComProtocol.Data = databytes.ToArray();
        }

        /// <summary>
        /// Extracts the incoming data.
        /// </summary>
        /// <param name="dcp">The incoming device communication protocol.</param>
        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // The reply payload is not parsed here; only the waiter is released.
            _dataReceivingFinished.Set();
        }
    }
}
