/*
 * Reads or writes device property entries, where one entry may span several protocol frames. In
 * get mode the request carries a service ID and an entry number. The device answers with class
 * 0x05 data frames, which are assembled into DevicePropertyBuffer items, and with a class 0x09
 * frame announcing how many data frames to expect. In set mode each InsertOutgoingDataIntoProtocol
 * call sends the next chunk of the current entry. Each class 0x09 acknowledgement moves the cursor
 * on and sets MessageInPipe while entries remain. StartRequest resets the frame counters, and
 * ResetRequest resets the set cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command(nameof(DevicePropertyCmd), "DeviceProperty", "Device Management", "Receives device properties from the device")]
    public class DevicePropertyCmd : DeviceCmdBase
    {

        /// <summary>
        /// This list is used in both directions: get mode fills it from received frames, and set
        /// mode reads outgoing chunks from it.
        /// </summary>
        private readonly List<DevicePropertyBuffer> _devicePropertyBuffer = new List<DevicePropertyBuffer>();
        public List<DevicePropertyBuffer> PropertyBuffer => _devicePropertyBuffer;

        /// <summary>
        /// Counts data frames accepted since StartRequest. It is compared with _dataFramesToReceive
        /// to decide when the request is complete.
        /// </summary>
        private UInt32 _receivedDataFrames;
        /// <summary>
        /// Holds the frame count announced by the class 0x09 reply in get mode. It stays zero until
        /// that reply arrives.
        /// </summary>
        private UInt32 _dataFramesToReceive;
        /// <summary>
        /// Becomes true once the class 0x09 announcement has arrived, so data frames that arrive
        /// after it can still complete the request.
        /// </summary>
        private bool _lastFrameReceived;
        /// <summary>
        /// Maps each frame's first-byte offset to its entry number so repeated frames can be
        /// dropped. Only one entry number is kept per offset.
        /// </summary>
        private readonly Dictionary<UInt32, UInt32> _receivedBlocks = new Dictionary<UInt32, UInt32>();

        #region Properties

        [Property("DeviceProperties", "Device properties", "Parameter", "The device properties")]
        public PropertyCollection DeviceProperties
        {
            // Builds a new collection on every read. Buffers for which the converter returns null
            // are skipped, so the count can be lower than the number of buffers.
            get
            {
                PropertyCollection props = new PropertyCollection();
                foreach (DevicePropertyBuffer db in _devicePropertyBuffer)
                {
                    CALREFEN.Common.Data.Property property = DevicePropertyConverter.GetEntityProperty(db);
                    if (property != null) props.Add(property);
                }
                return props;
            }
            // Replaces the whole buffer. A null value leaves it empty, and properties that the
            // converter cannot turn into a buffer are dropped.
            set
            {
                _devicePropertyBuffer.Clear();
                if (value == null) return;
                foreach (CALREFEN.Common.Data.Property property in value)
                {
                    DevicePropertyBuffer db = DevicePropertyConverter.GetBuffer(property);
                    if (db != null) _devicePropertyBuffer.Add(db);
                }
            }
        }

        [Property("NumberOfDeviceProperties", "Number of device properties", "Parameter", "The number of device properties", IsReadonly = true)]
        public Int32 NumberOfDeviceProperties
        {
            // Goes through the DeviceProperties getter, so each call converts every buffer again
            // and counts only the convertible ones.
            get { return DeviceProperties.Count; }
        }

        [Property("ServiceID", "Service ID", "Parameter", "The service ID")]
        public UInt16 ServiceID { get; set; }

        [Property("EntryNumber", "Entry number", "Parameter", "The number of the device property")]
        public UInt32 EntryNumber { get; set; }

        #endregion

        #region Constructors

        public DevicePropertyCmd()
        {
            CmdNr = 0xB0;       // 176
            CmdSubNr = 0x82;    // 130
            CmdClassGet = 0x15; // 21
            CmdClassSet = 0x19; // 25
            IsSetCmd = false;   // get properties

            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;

            TimeoutMs = 15000;
        }

        #endregion

        #region Other overridden Methods

        /// <summary>
        /// Does extra work only in set mode. After the base reset, an empty buffer throws.
        /// Otherwise the outgoing cursor is moved back to byte 0 of entry 0.
        /// </summary>
        public override void ResetRequest(int maxDataBytes)
        {
            base.ResetRequest(maxDataBytes);

            if (!IsSetCmd) return;

            if (_devicePropertyBuffer == null)
            {
                throw new ArgumentNullException("No valide data to transmit".Localize());
            }
            if (_devicePropertyBuffer.Count == 0)
            {
                throw new ArgumentException("No valide data to transmit".Localize());
            }

            _currentOutgoingProperty = 0;
            _numberOfTransmittedDataOfCurrentProperty = 0;
        }

        /// <summary>
        /// Clears the counters and the duplicate table before every request. The buffer is cleared
        /// only in get mode, because in set mode it holds the data to send.
        /// </summary>
        public override void StartRequest()
        {
            base.StartRequest();

            _receivedDataFrames = 0;
            _dataFramesToReceive = 0;
            _lastFrameReceived = false;
            _receivedBlocks.Clear();

            if (IsSetCmd) return;
            _devicePropertyBuffer.Clear();
        }

        #endregion

        #region Private Field and Methods

        /// <summary>
        /// The set-mode cursor: the number of bytes of the current entry already sent, and that
        /// entry's index in _devicePropertyBuffer. InsertOutgoingDataIntoProtocol and
        /// ExtractIncomingData both advance it.
        /// </summary>
        private int _numberOfTransmittedDataOfCurrentProperty;
        private int _currentOutgoingProperty;

        #endregion

        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            if (IsSetCmd)
            {
                DevicePropertyBuffer actProperty = _devicePropertyBuffer[_currentOutgoingProperty];
                // The frame length is an 18-byte header plus the remaining bytes of the entry, cut
                // down to MaxDataBytes when needed. Example: with MaxDataBytes 64 and a 100-byte
                // entry, 18+100=118 exceeds 64, so 46 bytes go out first, then 46, then the last
                // 8.
                int numberOfDataBytesOfCurrentProperty = actProperty.Data.Length - _numberOfTransmittedDataOfCurrentProperty;
                int dataLength = 2 + 4 + 1 + 1 + 4 + 4 + 2 + numberOfDataBytesOfCurrentProperty;
                if (dataLength > MaxDataBytes)
                {
                    dataLength = MaxDataBytes;
                    numberOfDataBytesOfCurrentProperty = MaxDataBytes - (2 + 4 + 1 + 1 + 4 + 4 + 2);
                }

                _deviceComProtocol.Data = new byte[dataLength];

                // Service ID = 2 bytes
                Array.Copy(BitConverter.GetBytes(actProperty.ServiceID), 0, _deviceComProtocol.Data, 0, 2);

                // Entry number = 4 bytes
                Array.Copy(BitConverter.GetBytes(actProperty.Number), 0, _deviceComProtocol.Data, 2, 4);

                // Access type = 1 byte
                _deviceComProtocol.Data[6] = actProperty.AccessType;

                // Data type = 1 byte
                _deviceComProtocol.Data[7] = actProperty.DataType;

                // Common data bytes = 4 bytes
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(actProperty.Data.Length)), 0, _deviceComProtocol.Data, 8, 4);

                // Index of first byte = 4 bytes
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(_numberOfTransmittedDataOfCurrentProperty)), 0, _deviceComProtocol.Data, 12, 4);

                // Byte count = 2 bytes
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(numberOfDataBytesOfCurrentProperty)), 0, _deviceComProtocol.Data, 16, 2);

                // data
                Array.Copy(actProperty.Data, _numberOfTransmittedDataOfCurrentProperty, _deviceComProtocol.Data, 2 + 4 + 1 + 1 + 4 + 4 + 2, numberOfDataBytesOfCurrentProperty);
                // Advances the byte cursor. Once it reaches the entry's length, the class 0x09
                // acknowledgement handler switches to the next entry.
                _numberOfTransmittedDataOfCurrentProperty += numberOfDataBytesOfCurrentProperty;
            }
            else
            {
                // The get request is 6 bytes: ServiceID in bytes 0-1 and EntryNumber in bytes 2-5.
                _deviceComProtocol.Data = new byte[6];

                // Service ID
                Array.Copy(BitConverter.GetBytes(ServiceID), 0, _deviceComProtocol.Data, 0, 2);

                // Entry number
                Array.Copy(BitConverter.GetBytes(EntryNumber), 0, _deviceComProtocol.Data, 2, 4);
            }
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Either branch below may set this flag, and the wait handle is signalled once at the
            // end.
            bool finished = false;

            // A class 0x05 frame carries property data. It has an 18-byte header (service ID,
            // entry number, access type, data type, total size, first-byte offset, byte count)
            // followed by the data bytes.
            if (dcp.CommandClass == 0x05)
            {
                // A frame too short to hold the header is logged and dropped without throwing, so
                // the request keeps waiting for further frames or times out.
                if (dcp.Data.Length < 18)
                {
                    Logger.Warning($"Data package does not contain complete header (DevicePropertyCmd Addr: 0x{DestAddr:x}, DeviceId: {DeviceId}");
                    return;
                }

                int index = 0;
                UInt16 serviceId = BitConverter.ToUInt16(dcp.Data, index);
                index += 2;
                UInt32 entryNumber = BitConverter.ToUInt32(dcp.Data, index);
                index += 4;
                byte accessType = dcp.Data[index];
                index += 1;
                byte dataType = dcp.Data[index];
                index += 1;
                UInt32 commonDataBytes = BitConverter.ToUInt32(dcp.Data, index);
                index += 4;
                UInt32 indexToFirstByte = BitConverter.ToUInt32(dcp.Data, index);
                index += 4;
                UInt16 countDataBytes = BitConverter.ToUInt16(dcp.Data, index);
                index += 2;

                // The byte count announced in the header must fit in the bytes that follow it.
                if (dcp.Data.Length < index + countDataBytes)
                {
                    Logger.Warning("Data package does not contain complete frame (DevicePropertyCmd)");
                    return;
                }

                // Rejects totals above int.MaxValue, which could not size the array, and rejects
                // chunks that run past the total. The ulong cast keeps offset plus count from
                // wrapping. Example: a total of 100 with offset 90 and count 20 gives 110, which
                // exceeds 100, so the frame is dropped.
                if ((commonDataBytes > int.MaxValue) || ((ulong)indexToFirstByte + countDataBytes > commonDataBytes))
                {
                    Logger.Warning($"Data package exceeds the announced data size for ServiceId 0x{serviceId:x} entry number {entryNumber} (DevicePropertyCmd Addr: 0x{DestAddr:x}, DevId: {DeviceId})");
                    return;
                }

                // Check duplicate data
                if (_receivedBlocks.ContainsKey(indexToFirstByte))
                {
                    if (_receivedBlocks[indexToFirstByte] == entryNumber)
                    {
                        Logger.Warning($"Data for ServiceId 0x{serviceId:x} entry number {entryNumber} already received (DevicePropertyCmd Addr: 0x{DestAddr:x}, DevId: {DeviceId})");
                        return;
                    }
                    _receivedBlocks.Clear();
                }
                _receivedBlocks.Add(indexToFirstByte, entryNumber);

                // The frame is counted before the match checks below. A frame that fails those
                // checks therefore still counts toward completion but contributes no data.
                _receivedDataFrames++;

                // A frame for an existing entry is merged only if the access type, data type and
                // total size all agree; otherwise the method returns without the completion check.
                // An unknown service/entry pair gets a zero-filled buffer of the announced size.
                DevicePropertyBuffer item = _devicePropertyBuffer.FirstOrDefault(b => b.ServiceID == serviceId && b.Number == entryNumber);
                if (item != null)
                {
                    if (item.AccessType != accessType) return;
                    if (item.DataType != dataType) return;
                    if (item.Data.Length != commonDataBytes) return;
                }
                else
                {
                    item = new DevicePropertyBuffer
                    {
                        ServiceID = serviceId,
                        Number = entryNumber,
                        AccessType = accessType,
                        DataType = dataType,
                        Data = new byte[commonDataBytes]
                    };
                    _devicePropertyBuffer.Add(item);
                }

                if (countDataBytes > 0)
                {
                    Array.Copy(dcp.Data, index, item.Data, indexToFirstByte, countDataBytes);
                }

                // After the announcement, the request is complete when all announced frames are
                // in, or when the announced count was zero.
                if (_lastFrameReceived)
                {
                    if ((_receivedDataFrames == _dataFramesToReceive) || (_dataFramesToReceive == 0))
                        finished = true;
                }
            }

            // A class 0x09 frame is an acknowledgement in set mode and the frame-count
            // announcement in get mode.
            if (dcp.CommandClass == 0x09)
            {
                if (IsSetCmd)
                {
                    DevicePropertyBuffer actProperty = _devicePropertyBuffer[_currentOutgoingProperty];
                    // Once the current entry has been fully sent, the cursor moves to the next
                    // entry and its byte offset restarts at 0.
                    if (_numberOfTransmittedDataOfCurrentProperty >= actProperty.Data.Length)
                    {
                        _currentOutgoingProperty++;
                        _numberOfTransmittedDataOfCurrentProperty = 0;
                    }

                    // MessageInPipe is set only while entries remain and the status is 0. A
                    // nonzero status stops the sequence. The step is marked finished in both
                    // cases.
                    if ((_currentOutgoingProperty < _devicePropertyBuffer.Count) && (dcp.Status == 0x00))
                    {
                        MessageInPipe = true;
                    }

                    finished = true;
                }
                else
                {
                    // An announcement shorter than 12 bytes is ignored without finishing the
                    // request.
                    if (dcp.Data.Length < 12)
                    {
                        return;
                    }

                    int index = 0;
                    ServiceID = BitConverter.ToUInt16(dcp.Data, index);
                    index += 2;
                    EntryNumber = BitConverter.ToUInt32(dcp.Data, index);
                    // Skips 6 bytes: the 4-byte entry number and 2 bytes that are not read. The
                    // frame count is therefore read from bytes 8-11.
                    index += 6;
                    _dataFramesToReceive = BitConverter.ToUInt32(dcp.Data, index);

                    _lastFrameReceived = true;
                    // If all data frames arrived before this announcement, the request finishes
                    // here. Otherwise a later class 0x05 frame completes it through the
                    // _lastFrameReceived check.
                    if (_receivedDataFrames >= _dataFramesToReceive) finished = true;
                }
            }

            if (finished)
            {
                _dataReceivingFinished.Set();
            }
        }
        #endregion
    }
}
