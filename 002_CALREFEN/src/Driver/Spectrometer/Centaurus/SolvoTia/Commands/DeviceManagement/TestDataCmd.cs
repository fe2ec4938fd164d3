/*
 * Requests a stream of test bytes of a chosen size and reassembles it into Values. The seven-byte
 * request carries Size, MaxDataPerFrame and Mode. Each data frame (command class 0x05) gives an
 * offset, a length and that many bytes, and a closing frame (class 0x09) gives the total size.
 * Completion is signalled when the closing frame has arrived and the summed frame lengths equal
 * the total, whichever comes last, so StartRequest has to reset the counters before each request.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    /// <summary>
    /// Command sends Management Command (Command number 0xB0, SubNr 0xC4, CommandClass 0x15/0x05) to get a test data sequence.
    /// </summary>
    [Command("TestDataCmd", "TestData", "Device Management", "Receive test data to evaluate the performance of the communication link")]
    public class TestDataCmd : DeviceCmdBase
    {
        /// <summary>
        /// Sum of the length fields of all accepted data frames, including frames whose bytes were
        /// not copied.
        /// </summary>
        uint _receivedDataSize;
        bool _lastFrameReceived;

        /// <summary>
        /// Constructor
        /// </summary>
        public TestDataCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0xc4;
            CmdClassGet = 0x15;
            IsSetCmd = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;

            Size = 0;
            MaxDataPerFrame = 0;
            Mode = 0;

            // Allocated once. InsertOutgoingDataIntoProtocol overwrites all seven bytes on every
            // send, so the array is reused.
            _deviceComProtocol.Data = new byte[7];
        }

        public override void StartRequest()
        {
            base.StartRequest();
            _receivedDataSize = 0;
            _lastFrameReceived = false;
            // Values is set to null so that the first data frame allocates a fresh buffer of the
            // current Size.
            Values = null;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // Bytes 0-3 hold Size in BitConverter's platform order, e.g. 1000 gives E8 03 00 00 on
            // a little-endian host.
            var sizebytes = BitConverter.GetBytes(Size);
            _deviceComProtocol.Data[0] = sizebytes[0];
            _deviceComProtocol.Data[1] = sizebytes[1];
            _deviceComProtocol.Data[2] = sizebytes[2];
            _deviceComProtocol.Data[3] = sizebytes[3];

            // Bytes 4-5 hold MaxDataPerFrame in the same order, and byte 6 holds Mode.
            var bytesPerFrame = BitConverter.GetBytes(MaxDataPerFrame);
            _deviceComProtocol.Data[4] = bytesPerFrame[0];
            _deviceComProtocol.Data[5] = bytesPerFrame[1];

            _deviceComProtocol.Data[6] = Mode;
        }

        /// <summary>
        /// Size of the data to transmit in bytes
        /// </summary>
        [Property("Size", "Size", "Parameter", "Set or get the size of the data to transmit", SortOrder = 101)]
        public uint Size { get; set; }

        /// <summary>
        /// Maximum frame size in bytes
        /// </summary>
        [Property("MaxDataPerFrame", "Maximum data per frame", "Parameter","Set or get the maximum frame size in bytes", SortOrder = 101)]
        public UInt16 MaxDataPerFrame { get; set; }

        /// <summary>
        /// Mode bit 0: Values will be incremented on next send command
        /// </summary>
        [Property("Mode", "Mode", "Parameter", "Set or get the data mode (0 = 0x00 will transmitted, 1 = values (bytes) will be incremented)", SortOrder = 101)]
        public byte Mode { get; set; }

        /// <summary>
        /// All received data.
        /// </summary>
        [Property("Values", "Values", "Parameter", "Get the transmitted data", SortOrder = 101, IsReadonly = true)]
        public byte[] Values { get; private set; }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            bool finished = false;
            if (dcp.CommandClass == 0x05)
            {
                // Frames shorter than the six-byte header are dropped silently and are not
                // counted.
                if (dcp.Data.Length < 6)
                    return;

                // The buffer is sized from Size as it stands when the first data frame arrives. A
                // later closing frame may change Size, but the buffer keeps its length.
                if (Values == null)
                    Values = new byte[Size];

                // The frame header holds the byte offset in bytes 0-3 and the payload length in
                // bytes 4-5; the payload follows from index 6.
                var framePos = BitConverter.ToUInt32(dcp.Data, 0);
                var frameSize = BitConverter.ToUInt16(dcp.Data, 4);

                // Bytes are copied only if they fit. For example, offset 900 with length 200 into
                // a 1000-byte buffer is skipped because 1100 > 1000.
                if (frameSize > 0 && Values.Length >= framePos + frameSize)
                    Array.Copy(dcp.Data, 6, Values, framePos, frameSize);

                // The length is added even for a skipped frame, so it still counts toward
                // completion.
                _receivedDataSize += frameSize;
                // If the closing frame came first, completion is decided here against the buffer
                // length.
                if (_lastFrameReceived && _receivedDataSize == Values.Length)
                    finished = true;
            }

            if (dcp.CommandClass == 0x09)
            {
                // A closing frame shorter than four bytes is ignored, so _lastFrameReceived stays
                // false.
                if (dcp.Data.Length < 4)
                    return;

                // Size is replaced by the device's total, which decides completion when the
                // closing frame comes last. For example, with 1000 bytes already counted and a
                // total of 1000, the request finishes here; a total of 0 with no data frames
                // finishes at once and leaves Values null.
                Size = BitConverter.ToUInt32(dcp.Data, 0);
                _lastFrameReceived = true;
                if (_receivedDataSize == Size)
                    finished = true;
            }

            if (finished)
                _dataReceivingFinished.Set();
        }
    }
}
