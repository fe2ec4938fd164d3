/*
 * Collects a measurement result that the device sends in several frames and turns it into a
 * SpectralResult. StartRequest resets the reassembly state. ExtractIncomingData then runs once per
 * packet: it copies class 0x05 data frames into _buffer at their stated offsets and treats a class
 * 0x09 packet as the closing status that carries the total length. The two kinds may arrive in
 * either order, so both paths test for completion by comparing the bytes received with that total.
 * When the transfer is complete, CreateResult parses the buffer into a meta tag, a value count,
 * the values, a general meta block and optional extension blocks chosen by tag bits.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerMeasurement
{
    [Command("GetMeasResultCmd", "GetMeasResultCmd", "SpectrometerMeasurement", "Get measurement result.")]
    public class GetMeasResultCmd : DeviceCmdBase
    {
        [Property("MeasValues", "MeasValues", "Parameter", "Gets a reference of the measured values. Can be called after successfull completion of the command.", IsReadonly = true)]
        public SpectralResult MeasValues { get; private set; }

        [Property("InvertValueOrder", "InvertValueOrder", "Parameter", "If true then inverts the order of the incoming measurement values.")]
        public bool InvertValueOrder { get; set; }

        [Property("HasLocalTime", "HasLocalTime", "Parameter", "Timestamp for result in local time or not.")]
        public bool HasLocalTime { get; set; }

        #region internal members

        /// <summary>
        /// Upper bound on spectral values. CreateResult rejects any larger value count, and the
        /// bound also sizes MaxResultLength.
        /// </summary>
        private const uint MaxResultValues = 32000;

        // meta tag, spectra length, spectral values and all meta data blocks
        private const uint MaxResultLength = 4 + 4 + MaxResultValues * 4
                                             + 0x17                    // general
                                             + 0x11                    // garmerio extension
                                             + 4                       // distance extension
                                             + 4                       // sequence index
                                             + 8 * 4                   // DI counter extension
                                             + 3 + (2 * 8 * 4) + 4     // trigger extension
                                             + 3 * 4;                  // sequence buffer extension

        /// <summary>
        /// Maps each data frame's offset to its byte count. A repeated frame for the same offset is
        /// therefore detected and ignored rather than counted twice.
        /// </summary>
        private readonly Dictionary<uint, ushort> _receivedBlocks = new Dictionary<uint, ushort>();
        /// <summary>
        /// Sum of bytes copied from accepted frames. Completion requires it to equal the announced
        /// total, which is why duplicates must never be added here.
        /// </summary>
        private uint _receivedDataSize;
        /// <summary>
        /// Set by the status packet. Data frames can still complete the transfer afterwards,
        /// because either packet type may arrive last.
        /// </summary>
        private bool _lastFrameReceived;
        /// <summary>
        /// Reassembly target, sized by the first accepted frame's total length. Every later frame
        /// must announce the same total.
        /// </summary>
        private byte[] _buffer;

        #endregion internal members

        #region constructor

        public GetMeasResultCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0x04;

            CmdClassGet = 0x15;

            IsSetCmd = false;
            SetCmdBehaviourPossible = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;

            MeasValues = null;
            _buffer = null;

            _deviceComProtocol.Data = new byte[0];
            TimeoutMs = 5000;

            InvertValueOrder = false;
            // With the default true, MetaGeneral stamps CreatedOn with DateTimeKind.Local, and
            // with its fallback time in local time.
            HasLocalTime = true;
        }

        #endregion constructor


        #region methods

        /// <summary>
        /// Calls the base start first and then clears every piece of reassembly state. Frames from
        /// an earlier request on the same instance therefore cannot mix into this one.
        /// </summary>
        public override void StartRequest()
        {
            base.StartRequest();
            MeasValues = null;
            _buffer = null;
            _receivedDataSize = 0;
            _lastFrameReceived = false;
            _receivedBlocks.Clear();
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            var isFinished = false;

            // A DeviceId of 0 accepts any sender. Otherwise a packet from another device throws
            // instead of being merged into the buffer.
            if (DeviceId != 0 && DeviceId != dcp.DeviceID)
            {
                throw new CommunicationException(string.Format("Wrong DeviceId in answer of command '{0}' (CmdNr 0x{1:X2}, CmdSubNr 0x{2:X2}, Addr 0x{3:x}): DeviceId received: {4}, expected: {5}", this, CmdNr, CmdSubNr, DestAddr, dcp.DeviceID, DeviceId));
            }

            // dcp could be the status packet or the measurement results packet
            if (dcp.CommandClass == 0x05)
            {
                // measurement result frame

                // check header
                if (dcp.Data.Length < 10)
                {
                    // Packets too short for the 10-byte header are logged and dropped without
                    // throwing, so the request keeps waiting for more frames.
                    Logger.Warning(string.Format("Data package does not contain complete header (GetMeasResultCmd Addr: 0x{0:x}, DeviceId: {1}", DestAddr, DeviceId));
                    return;
                }

                // Header layout: total length at bytes 0–3, offset at 4–7 and count at 8–9. The
                // payload starts at byte 10.
                var newTotalLength = BitConverter.ToUInt32(dcp.Data, 0);
                var offset = BitConverter.ToUInt32(dcp.Data, 4);
                var count = BitConverter.ToUInt16(dcp.Data, 8);
                // A total above MaxResultLength is refused before any allocation, which bounds the
                // buffer size.
                if (newTotalLength > MaxResultLength)
                {
                    Logger.Warning(string.Format("Invalid buffer length {0} (GetMeasResultCmd Addr: 0x{1:x}, DeviceId: {2}", newTotalLength, DestAddr, DeviceId));
                    return;
                }

                // Example: a 60-byte packet holds at most 50 payload bytes, so a count of 51 is
                // rejected.
                if (dcp.Data.Length - 10 < count)
                {
                    Logger.Warning(string.Format("Data package does not contain complete data (GetMeasResultCmd Addr: 0x{0:x}, DeviceId: {1}", DestAddr, DeviceId));
                    return;
                }

                // The first accepted frame fixes the buffer size. A later frame that announces a
                // different total is dropped without touching the buffer.
                if (_buffer == null)
                {
                    _buffer = new byte[newTotalLength];
                }
                else if (_buffer.Length != newTotalLength)
                {
                    Logger.Warning(string.Format("Inconsistent buffer length (GetMeasResultCmd Addr: 0x{0:x}, DeviceId: {1}", DestAddr, DeviceId));
                    return;
                }

                // Only frames with a payload are copied. The range test inside avoids computing
                // offset + count, so the unsigned sum cannot wrap. Example: with total 100 and
                // offset 90, count 10 passes but count 11 is logged as too much data. A zero-count
                // frame still reaches the completion check below.
                if (count > 0)
                {
                    // only if there is data
                    if (offset <= newTotalLength && count <= newTotalLength - offset)
                    {
                        // Duplicates are keyed by offset alone. A repeat is logged, with a second
                        // warning if its length differs, and ignored, so its bytes are neither
                        // copied nor counted.
                        if (_receivedBlocks.ContainsKey(offset))
                        {
                            Logger.Warning(string.Format("Data for offset 0x{0:x} already received (GetMeasResultCmd Addr: 0x{1:x}, DevId: {2})", offset, DestAddr, DeviceId));
                            var storedCount = _receivedBlocks[offset];
                            if (storedCount != count)
                            {
                                Logger.Warning(string.Format("Data for offset 0x{0:x} was received with different length (GetMeasResultCmd 1st: {1}, 2nd: {2}, Addr: 0x{3:x}, DevId: {4})", offset, storedCount, count, DestAddr, DeviceId));
                            }
                            return;
                        }

                        // copy the new received data into given buffer
                        Array.Copy(dcp.Data, 10, _buffer, offset, count);
                        // Recording the offset after the copy marks this range as received for the
                        // duplicate check.
                        _receivedBlocks.Add(offset, count);

                        // count the received data size
                        _receivedDataSize += (uint)count;
                    }
                    else
                    {
                        // An out-of-range frame is logged, but processing still reaches the
                        // completion check, where its bytes are not in the received total.
                        Logger.Warning(string.Format("Too much data (GetMeasResultCmd Addr: 0x{0:x}, DeviceId: {1}", DestAddr, DeviceId));
                    }
                }

                // Since this command is executed in a separate thread, the order of command execution
                // could not be guaranteed. This means the last frame info in result block could be 
                // received AFTER the last result data block is received.
                if (_lastFrameReceived && _receivedDataSize == newTotalLength)
                {
                    isFinished = true;
                }
            }
            else if (dcp.CommandClass == 0x09)
            {
                // status message.
                // Request of GetResultCmd terminated (either success or warning)
                Status = dcp.Status;
                // The status packet's first four bytes give the total result length. Example: a
                // total of 0 with no data frames finishes at once and builds no result.
                var totalLength = BitConverter.ToUInt32(dcp.Data, 0);
                _lastFrameReceived = true;

                // Since this command is executed in a separate thread the order of command execution
                // cannot be guaranteed. This means the last frame info in result block could be 
                // received AFTER the last result block is received.
                if (_receivedDataSize == totalLength)
                {
                    isFinished = true;
                }
            }

            if (isFinished)
            {
                // When no data arrived, CreateResult is skipped and MeasValues stays null even
                // though the request finishes.
                if (_receivedDataSize > 0)
                {
                    CreateResult();
                }

                // MessageInPipe is cleared and the event set only once the transfer is complete,
                // and after CreateResult, so a woken caller sees MeasValues already assigned.
                MessageInPipe = false;
                _dataReceivingFinished.Set();

                // WarningFrameReceived means that a previous pending result was fetched from device.
                if ((Status & 0xFF) == (int)Centaurus.SolvoTia.StatusCodeType.WarningFrameReceived)
                {
                    // Only the low byte of Status is compared. The remap happens after the event
                    // is set.
                    Status = (int)StatusCodeType.Ok;   // To keep compatibility with OLE-DLL
                }
            }
        }

        /// <summary>
        /// Parses the reassembled buffer: bytes 0–3 hold the meta tag, bytes 4–7 the value count,
        /// then count × 4 bytes of values, then the meta blocks. The meta blocks are read first
        /// through metaDataOffset, with each optional block read only when its tag bit is set, in
        /// the order 0x1, 0x2, 0x4, 0x8, 0x10, 0x80. The values are decoded last, from the fixed
        /// offset 8. Example: 1000 values put the meta data at 8 + 4000 = 4008, so the buffer needs
        /// at least 4031 bytes for the general block.
        /// </summary>
        private void CreateResult()
        {
            var offset = 0;

            // At least 8 bytes are needed for the meta tag and value count; a smaller buffer
            // throws.
            if (_buffer.Length < 8)
            {
                throw new CommunicationException(string.Format("Incomplete result data ({0} bytes) in answer of command '{1}' (CmdNr 0x{2:X2}, CmdSubNr 0x{3:X2}, Addr 0x{4:x})", _buffer.Length, this, CmdNr, CmdSubNr, DestAddr));
            }

            // meta tag
            var metaTag = BitConverter.ToUInt32(_buffer, offset);
            offset += 4;

            var spectrum = new SpectralResult();

            // spectra length (could be longer due to x division control (metaTag.bit12))
            var dataLength = BitConverter.ToUInt32(_buffer, offset);
            // Capping the count at MaxResultValues also keeps dataLength * 4 well inside int range
            // for the offset computed next.
            if (dataLength > MaxResultValues)
            {
                throw new CommunicationException(string.Format("Invalid number of returned result values ({0}) in answer of command '{1}' (CmdNr 0x{2:X2}, CmdSubNr 0x{3:X2}, Addr 0x{4:x})", dataLength, this, CmdNr, CmdSubNr, DestAddr));
            }
            offset += 4;

            var metaDataOffset = (int)(offset + dataLength * 4);

            // Only the mandatory 0x17-byte general block is required here. Each extension checks
            // its own length and, if the buffer is short, logs and returns without advancing the
            // offset.
            if (metaDataOffset + 0x17 > _buffer.Length)
            {
                throw new CommunicationException(string.Format("Incomplete result data ({0} bytes for {1} values) in answer of command '{2}' (CmdNr 0x{3:X2}, CmdSubNr 0x{4:X2}, Addr 0x{5:x})", _buffer.Length, dataLength, this, CmdNr, CmdSubNr, DestAddr));
            }

            MetaGeneral(spectrum, _buffer, ref metaDataOffset, HasLocalTime);

            if ((metaTag & 0x00000001) == 0x00000001)
            {
                MetaGarmerioExtension(spectrum, _buffer, ref metaDataOffset);
            }

            if ((metaTag & 0x00000002) == 0x00000002)
            {
                MetaDistanceExtension(spectrum, _buffer, ref metaDataOffset);
            }

            if ((metaTag & 0x00000004) == 0x00000004)
            {
                if (metaDataOffset + 4 > _buffer.Length)
                {
                    Logger.Warning("Data package does not contain complete sequence index information (GetMeasResultCmd)");
                }
                else
                {
                    // Written before the trigger extension, which carries its own sequence index
                    // and compares the two.
                    spectrum.SequenceIndex = BitConverter.ToInt32(_buffer, metaDataOffset);
                    metaDataOffset += 4;
                }
            }

            if ((metaTag & 0x00000008) == 0x00000008)
            {
                MetaDigInCounterExtension(spectrum, _buffer, ref metaDataOffset);
            }

            if ((metaTag & 0x00000010) == 0x00000010)
            {
                MetaTriggerExtension(spectrum, _buffer, ref metaDataOffset);
            }

            if ((metaTag & 0x00000080) == 0x00000080)
            {
                MetaSequenceBufferExtension(spectrum, _buffer, ref metaDataOffset);
            }

            // measurement data
            DataSpectral(spectrum, _buffer, offset, dataLength, InvertValueOrder, metaTag);

            // MeasValues is assigned only after parsing succeeds, so a throw anywhere above leaves
            // it null.
            MeasValues = spectrum;
        }

        /// <summary>
        /// Reads the 0x17-byte general block. The year is an Int16 at 0; month, day, hour, minute
        /// and second are single bytes at 2–6; the millisecond is an Int16 at 7. Then come the
        /// integration time as a double at 9, the average as a UInt16 at 17 and the module
        /// temperature as a float at 19. The offset advances by 0x17 (23 = 19 + 4). The method does
        /// no bounds check of its own.
        /// </summary>
        protected static void MetaGeneral(SpectralResult spectralResult, byte[] buffer, ref int metaDataOffset, bool hasLocalTime)
        {
            try
            {
                // An out-of-range field, such as month 0 or millisecond 1000, makes the DateTime
                // constructor throw ArgumentOutOfRangeException. The catch then uses the current
                // time instead of failing the whole result.
                spectralResult.CreatedOn = new DateTime(
                                        BitConverter.ToInt16(buffer, metaDataOffset),  // year
                                            buffer[metaDataOffset + 2],                    // month
                                            buffer[metaDataOffset + 3],                    // day
                                            buffer[metaDataOffset + 4],                    // hour
                                            buffer[metaDataOffset + 5],                    // minute
                                            buffer[metaDataOffset + 6],                    // second
                                            BitConverter.ToInt16(buffer, metaDataOffset + 7),  // millisecond
                                            hasLocalTime ? DateTimeKind.Local : DateTimeKind.Utc);
            }
            catch (ArgumentOutOfRangeException)
            {
                // default in case wrong date / upper case occurs 
                spectralResult.CreatedOn = hasLocalTime ? CALREFEN.Common.Utility.CalrefenDateTime.Now : CALREFEN.Common.Utility.CalrefenDateTime.UtcNow;
            }


            spectralResult.IntegrationTimeMs = BitConverter.ToDouble(buffer, metaDataOffset + 9);
            spectralResult.Average = BitConverter.ToUInt16(buffer, metaDataOffset + 17);
            spectralResult.ModuleTemperature = BitConverter.ToSingle(buffer, metaDataOffset + 19);

            metaDataOffset += 0x17;
        }

        /// <summary>
        /// Fills Data with length values of 4 bytes each, starting at offsetInBuffer. When bit 5 of
        /// featureMask is set, each value is decoded as a 32-bit float; otherwise it is decoded as
        /// an unsigned 32-bit integer. When bit 6 is set, the division by Average is skipped. With
        /// invertValueOrder the source is read from the last value backwards.
        /// </summary>
        protected static void DataSpectral(SpectralResult spectralResult, byte[] buffer, int offsetInBuffer, uint length, bool invertValueOrder,
            uint featureMask)
        {
            var isUInt = ((featureMask & (1 << 5)) == (1 << 5));
            var withoutAverage = ((featureMask & (1 << 6)) == (1 << 6));

            spectralResult.Data = new double[length];
            if (invertValueOrder)
            {
                // insertionIndex is pre-decremented, so the first read is at index length - 1 and
                // the last at 0. Example: length 3 reads indices 2, 1 and 0 into Data[0], Data[1]
                // and Data[2].
                var insertionIndex = (int)length;


                if (isUInt)
                {
                    for (var i = 0; i < length; i++)
                    {
                        spectralResult.Data[i] = BitConverter.ToSingle(buffer, offsetInBuffer + (--insertionIndex) * 4);
                    }
                }
                else
                {
                    for (var i = 0; i < length; i++)
                    {
                        spectralResult.Data[i] = BitConverter.ToUInt32(buffer, offsetInBuffer + (--insertionIndex) * 4);
                    }
                }

            }
            else if (isUInt)
            {

                for (var i = 0; i < length; i++)
                {
                    spectralResult.Data[i] = BitConverter.ToSingle(buffer, offsetInBuffer + i * 4);
                }
            }
            else
            {
                for (var i = 0; i < length; i++)
                {
                    spectralResult.Data[i] = BitConverter.ToUInt32(buffer, offsetInBuffer + i * 4);
                }
            }

            // everage correction, if the firm ware does not do this correction
            if (!withoutAverage)
            {
                // Uses the Average that MetaGeneral already stored, which is why meta data is
                // parsed before values. Example: a raw 3000 with Average 3 becomes 1000.
                for (var i = 0; i < length; i++)
                {
                    spectralResult.Data[i] /= spectralResult.Average;
                }
            }
        }

        /// <summary>
        /// Reads the 0x11-byte block: three digital-input bytes and a tag byte at 0–3, then three
        /// UInt32 values at 5, 9 and 13; byte 4 is not read. If the buffer is short, the method
        /// logs and returns without advancing the offset, so the following blocks are read from
        /// where this one would have started.
        /// </summary>
        protected static void MetaGarmerioExtension(SpectralResult spectralResult, byte[] buffer, ref int metaDataOffset)
        {
            if (metaDataOffset + 0x11 > buffer.Length)
            {
                Logger.Warning("Data package does not contain complete garmerio information (GetMeasResultCmd)");
                return;
            }
            spectralResult.DigInStart = buffer[metaDataOffset];
            spectralResult.DigInChanged = buffer[metaDataOffset + 1];
            spectralResult.DigInEnd = buffer[metaDataOffset + 2];
            spectralResult.SpectrumTypeTag4Automatic = buffer[metaDataOffset + 3];
            spectralResult.MeasurementNumberSinceInit = BitConverter.ToUInt32(buffer, metaDataOffset + 5);
            spectralResult.PlateNumber = BitConverter.ToUInt32(buffer, metaDataOffset + 9);
            spectralResult.MeasurementNumberOnPlate = BitConverter.ToUInt32(buffer, metaDataOffset + 13);
            metaDataOffset += 0x11;
        }

        /// <summary>
        /// Reads eight UInt32 counters (32 bytes) into a new array and advances the offset after
        /// each value.
        /// </summary>
        protected static void MetaDigInCounterExtension(SpectralResult spectralResult, byte[] buffer, ref int metaDataOffset)
        {
            if (metaDataOffset + 8 * 4 > buffer.Length)
            {
                Logger.Warning("Data package does not contain complete DI counter information (GetMeasResultCmd)");
                return;
            }
            spectralResult.DigInCounter = new uint[8];
            for (var i = 0; i < spectralResult.DigInCounter.Length; i++)
            {
                spectralResult.DigInCounter[i] = BitConverter.ToUInt32(buffer, metaDataOffset);
                metaDataOffset += 4;
            }
        }

        /// <summary>
        /// An instance method rather than static, because its warning uses DestAddr and DeviceId.
        /// It reads 3 input-state bytes, 8 start-edge and 8 stop-edge UInt32 counters, and then an
        /// Int32 sequence index, 71 bytes in all.
        /// </summary>
        protected void MetaTriggerExtension(SpectralResult spectralResult, byte[] buffer, ref int metaDataOffset)
        {
            if (metaDataOffset + 3 + (2 * 8 * 4) + 4 > buffer.Length)
            {
                Logger.Warning("Data package does not contain complete trigger information (GetMeasResultCmd)");
                return;
            }

            spectralResult.DigInsBeforeMeasurement = buffer[metaDataOffset++];
            spectralResult.DigInsChangeDuringMeasurement = buffer[metaDataOffset++];
            spectralResult.DigInsAfterMeasurement = buffer[metaDataOffset++];
            spectralResult.NumberOfStartTriggerEdges = new uint[8];
            int i;
            for (i = 0; i < spectralResult.NumberOfStartTriggerEdges.Length; i++)
            {
                spectralResult.NumberOfStartTriggerEdges[i] = BitConverter.ToUInt32(buffer, metaDataOffset);
                metaDataOffset += 4;
            }
            spectralResult.NumberOfStopTriggerEdges = new uint[8];
            for (i = 0; i < spectralResult.NumberOfStopTriggerEdges.Length; i++)
            {
                spectralResult.NumberOfStopTriggerEdges[i] = BitConverter.ToUInt32(buffer, metaDataOffset);
                metaDataOffset += 4;
            }
            var oldSequenceIndex = spectralResult.SequenceIndex.GetValueOrDefault();
            // This index always overwrites one read under tag bit 0x4. A warning is raised only
            // when both indices are non-zero and differ.
            spectralResult.SequenceIndex = BitConverter.ToInt32(buffer, metaDataOffset);
            if (oldSequenceIndex != 0 && spectralResult.SequenceIndex != 0 && oldSequenceIndex != spectralResult.SequenceIndex.GetValueOrDefault())
            {
                Logger.Warning(string.Format("Inconsistent sequence index info (GetMeasResultCmd Addr: 0x{0:x}, DeviceId: {1}", DestAddr, DeviceId));
            }
            metaDataOffset += 4;
        }

        /// <summary>
        /// Reads a signed 4-byte distance. If the buffer is short, the block is skipped with a
        /// warning.
        /// </summary>
        protected static void MetaDistanceExtension(SpectralResult spectralResult, byte[] buffer, ref int metaDataOffset)
        {
            if (metaDataOffset + 4 > buffer.Length)
            {
                Logger.Warning("Data package does not contain complete distance information (GetMeasResultCmd)");
                return;
            }
            spectralResult.DistanceInMm = BitConverter.ToInt32(buffer, metaDataOffset);
            metaDataOffset += 4;
        }

        /// <summary>
        /// Reads buffer size, used entries and dropped results as three consecutive UInt32 values
        /// (12 bytes).
        /// </summary>
        protected static void MetaSequenceBufferExtension(SpectralResult spectralResult, byte[] buffer, ref int metaDataOffset)
        {
            if (metaDataOffset + 3 * 4 > buffer.Length)
            {
                Logger.Warning("Data package does not contain complete sequence buffer counter information (GetMeasResultCmd)");
                return;
            }
            spectralResult.BufferSize = BitConverter.ToUInt32(buffer, metaDataOffset);
            metaDataOffset += 4;
            spectralResult.BufferUsedEntries = BitConverter.ToUInt32(buffer, metaDataOffset);
            metaDataOffset += 4;
            spectralResult.BufferDroppedResults = BitConverter.ToUInt32(buffer, metaDataOffset);
            metaDataOffset += 4;
        }

        #endregion methods
    }
}
