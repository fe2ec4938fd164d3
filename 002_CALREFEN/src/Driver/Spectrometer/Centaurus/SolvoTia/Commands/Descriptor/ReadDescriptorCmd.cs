/*
 * Requests descriptors from the device and collects the streamed answer into a PropertyCollection.
 * Descriptors and NamesOfInvalidDescriptors are created only in StartRequest, so it has to run
 * before any reply is parsed. Each data frame (command class 0x05) carries one entry, which is
 * decoded through DescriptorConverter and either added to Descriptors or recorded by name as
 * invalid. A closing frame (class 0x09) gives the status and the expected entry count. Completion
 * is signalled once the closing frame has arrived and valid plus invalid entries reach that count,
 * in whichever order the frames come.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Descriptor
{
    /// <summary>
    /// ReadDescriptorCmd
    /// </summary>
    [Command("ReadDescriptorCmd", "ReadDescriptorCmd", "Descriptor", "Command receives descriptors from the device.")]
    public class ReadDescriptorCmd : DeviceCmdBase
    {
        /// <summary>
        /// An id value a caller can put into DescriptorId; it is sent like any other id, as FF FF.
        /// </summary>
        public static UInt16 BroadcastDescriptorId = 0xffff;
        /// <summary>
        /// An entry number a caller can put into EntryNumber; it is sent as FF.
        /// </summary>
        public static byte BroadcastEntryNumber = 0xff;

        public ReadDescriptorCmd()
        {
            CmdNr = 0x15;
            CmdSubNr = 0x01;
            CmdClassGet = 0x15;
            SetCmdBehaviourPossible = false;
            IsSetCmd = false;

            DescriptorId = 0;
            EntryNumber = 0;
            ScanSubDescriptors = false;

            Descriptors = null;

            TimeoutMs = 2000;
        }

        /// <summary>
        /// The base call runs first, and then the per-request state is cleared so that a reused
        /// command does not mix frames from an earlier request. _expectedDescriptorEntryCount is
        /// not reset, but it cannot end a request early because completion also needs
        /// _lastFrameReceived, which is reset.
        /// </summary>
        public override void StartRequest()
        {
            base.StartRequest();
            _lastFrameReceived = false;
            _receivedDescriptorEntryCount = 0;
            _receivedFrameCount = 0;
            _invalidDescriptorEntryCount = 0;
            Descriptors = new PropertyCollection();
            NamesOfInvalidDescriptors = new List<string>();
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The request is four bytes: DescriptorId high byte first, EntryNumber, then 1 or 0
            // for ScanSubDescriptors. For example, id 0x0203, entry 5 with scanning on gives 02 03
            // 05 01.
            _deviceComProtocol.Data = new byte[4];
            _deviceComProtocol.Data[0] = (byte)(DescriptorId >> 8);
            _deviceComProtocol.Data[1] = (byte)(DescriptorId);
            _deviceComProtocol.Data[2] = EntryNumber;
            _deviceComProtocol.Data[3] = (byte)(ScanSubDescriptors ? 1 : 0);
        }

        [Property("Descriptors", "Descriptors", "Parameter", "Gets or sets the descriptors.")]
        public PropertyCollection Descriptors { get; private set; }
        [Property("DescriptorId", "DescriptorId", "Parameter", "Gets or sets the DescriptorId.")]
        public UInt16 DescriptorId { get; set; }
        [Property("EntryNumber", "EntryNumber", "Parameter", "Gets or sets the EntryNumber.")]
        public byte EntryNumber { get; set; }
        /// <summary>
        /// Names of entries that failed to decode and have not since arrived in valid form.
        /// </summary>
        public List<string> NamesOfInvalidDescriptors { get; private set; }
        [Property("ScanSubDescriptors", "ScanSubDescriptors", "Parameter", "Gets or sets a value indicating whether [scan sub descriptors].")]
        public bool ScanSubDescriptors { get; set; }

        /// <summary>
        /// Stays 0 until a closing frame has been parsed, and then holds the count taken from it.
        /// </summary>
        [Property("ExpectedDescriptorCount", "ExpectedDescriptorCount", "Parameter", "Gets the expected descriptor count.", IsReadonly = true)]
        public int ExpectedDescriptorCount
        {
            get
            {
                return _expectedDescriptorEntryCount;
            }
        }

        [Property("InvalidDescriptorCount", "InvalidDescriptorCount", "Parameter", "Gets the invalid descriptor count.", IsReadonly = true)]
        public int InvalidDescriptorCount
        {
            get
            {
                return _invalidDescriptorEntryCount;
            }
        }

        /// <summary>
        /// The completion test compares _expectedDescriptorEntryCount with the sum of the received
        /// and invalid counts.
        /// </summary>
        bool _lastFrameReceived;
        UInt16 _expectedDescriptorEntryCount;
        UInt16 _receivedDescriptorEntryCount;
        UInt16 _receivedFrameCount;
        UInt16 _invalidDescriptorEntryCount;

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Every frame is counted here, whatever its command class, including classes that are
            // otherwise ignored.
            _receivedFrameCount++;

            if (dcp.CommandClass == 0x05)
            {
                // A data frame needs seven header bytes: id (0-1), sub-descriptor index (2-3),
                // byte 4 which is not read, entry number (5) and type code (6). The value follows
                // from index 7.
                if (dcp.Data.Length < 7)
                {
                    throw new ArgumentException("Too few bytes in data block".Localize());
                }

                // Both 16-bit fields are read high byte first, e.g. 00 0A gives 10.
                UInt16 descriptorId = (UInt16)(((dcp.Data[0] << 8)) + dcp.Data[1]);
                UInt16 subDescriptorIndex = (UInt16)(((dcp.Data[2] << 8)) + dcp.Data[3]);
                byte entryNumber = dcp.Data[5];
                byte entryType = dcp.Data[6];

                // A null result marks an entry that could not be decoded; the else branch handles
                // it by a name built from id and entry number.
                Property prop = DescriptorConverter.GetEntityProperty(descriptorId, entryNumber, subDescriptorIndex, entryType, dcp.Data, 7);

                if (prop != null)
                {
                    // A valid entry supersedes an earlier failure for the same name. The name
                    // leaves the invalid list and the invalid count drops, so the entry is not
                    // counted twice towards completion.
                    if (NamesOfInvalidDescriptors.Contains(prop.Name))
                    {
                        NamesOfInvalidDescriptors.Remove(prop.Name);
                        _invalidDescriptorEntryCount--;
                        Logger.Warning(String.Format("Descriptor '{0}' was already received with error (Addr: 0x{1:x}, DevId: {2})", prop.Name, DestAddr, DeviceId));
                    }
                    // A duplicate valid entry is only logged, with an extra warning if its type
                    // differs. The first copy stays and the received count does not grow.
                    if (Descriptors.Contains(prop.Name))
                    {
                        Logger.Warning(String.Format("Descriptor '{0}' already received (Addr: 0x{1:x}, DevId: {2})", prop.Name, DestAddr, DeviceId));

                        if (Descriptors[prop.Name].Type != prop.Type)
                        {
                            Logger.Warning(String.Format("Unexpected type for descriptor '{0}' (Addr: 0x{1:x}, DevId: {2})", prop.Name, DestAddr, DeviceId));
                        }
                    }
                    else
                    {
                        // Only new names advance _receivedDescriptorEntryCount, so duplicates
                        // cannot finish the request early.
                        Descriptors.Add(prop);
                        _receivedDescriptorEntryCount++;
                    }
                }
                else
                {
                    string name = DescriptorConverter.BuildPropertyName(descriptorId, entryNumber);
                    // An invalid entry is counted once per name, and only if no valid copy has
                    // been received; a later valid copy undoes the count as above.
                    if (!Descriptors.Contains(name))
                    {
                        if (!NamesOfInvalidDescriptors.Contains(name))
                        {
                            _invalidDescriptorEntryCount++;
                            NamesOfInvalidDescriptors.Add(name);
                            Logger.Warning(String.Format("Invalid descriptor '{0}' (Addr: 0x{1:x}, DevId: {2})", name, DestAddr, DeviceId));
                        }
                    }
                    else
                    {
                        Logger.Warning(String.Format("Invalid descriptor '{0}' was already received successfully (Addr: 0x{1:x}, DevId: {2})", name, DestAddr, DeviceId));
                    }
                }
            }
            else if (dcp.CommandClass == 0x09)
            {
                // The closing frame supplies the device status and the number of entries to
                // expect.
                _lastFrameReceived = true;
                Status = dcp.Status;
                // The count comes from the first two bytes, high byte first, e.g. 00 0C expects 12
                // entries.
                _expectedDescriptorEntryCount = (UInt16)(((dcp.Data[0] << 8)) + dcp.Data[1]);
            }

            // Finishes when the closing frame has arrived and enough entries have been received.
            // Invalid entries count as well, so the request also ends when some entries fail to
            // decode.
            if (_lastFrameReceived && _expectedDescriptorEntryCount <= _receivedDescriptorEntryCount + _invalidDescriptorEntryCount)
            {
                // For example, 12 expected with 10 valid and 2 invalid finishes. If the closing
                // frame comes first, this check reruns on every later data frame.
                _dataReceivingFinished.Set();
            }
        }
    }
}
