/*
 * Writes one descriptor entry to the device or reads one back, addressed by DescriptorId and
 * EntryNumber. Setting DescriptorEntry caches its type code and encoded bytes through
 * DescriptorConverter, and InsertOutgoingDataIntoProtocol lays them out after a three-byte
 * address. CmdNr and CmdSubNr are assigned only in IsSetCmdChanged, not in the constructor.
 * ExtractIncomingData reads a status word after a write, or rebuilds DescriptorEntry from the
 * reply after a read, and maps either outcome to Status.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Descriptor
{
    /// <summary>
    /// DescriptorEntryCmd
    /// </summary>
    [Command("DescriptorEntryCmd", "DescriptorEntryCmd", "Descriptor", "Command look the descriptor on the device.")]
    public class DescriptorEntryCmd : DeviceCmdBase
    {
        /// <summary>
        /// Holds the entry last assigned through DescriptorEntry, either by a caller before a write
        /// or by ExtractIncomingData after a read.
        /// </summary>
        private Property _descriptorEntry;
        /// <summary>
        /// Type code and encoded value are cached when a non-null DescriptorEntry is assigned.
        /// Assigning null leaves the previous pair in place.
        /// </summary>
        private DescriptorEntryDataType _descriptorEntryDataType;
        private byte[] _descriptorEntryData;

        public DescriptorEntryCmd()
        {
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;

            IsSetCmd = true;

            _descriptorEntry = null;
            _descriptorEntryDataType = DescriptorEntryDataType.Void;
            _descriptorEntryData = null;
            DescriptorId = 0;
            EntryNumber = 0;
            ScanSubDescriptors = false;

            TimeoutMs = 2000;
        }

        /// <summary>
        /// Gets or sets the descriptor.
        /// </summary>
        [Property("DescriptorEntry", "DescriptorEntry", "Parameter", "Gets or sets the descriptor.")]
        public Property DescriptorEntry
        {
            get { return _descriptorEntry; }
            set
            {
                _descriptorEntry = value;
                // Null is stored but skips conversion, so the cached type and bytes keep their old
                // values. For that case InsertOutgoingDataIntoProtocol also checks DescriptorEntry
                // itself, not just the cached bytes.
                if (_descriptorEntry != null)
                {
                    _descriptorEntryDataType = DescriptorConverter.GetDataType(DescriptorEntry);
                    _descriptorEntryData = DescriptorConverter.GetBytes(DescriptorEntry);
                }
            }
        }

        /// <summary>
        /// Gets or sets the DescriptorId.
        /// </summary>
        [Property("DescriptorId", "DescriptorId", "Parameter", "Gets or sets the DescriptorId.")]
        public UInt16 DescriptorId { get; set; }

        /// <summary>
        /// Gets or sets the EntryNumber.
        /// </summary>
        [Property("EntryNumber", "EntryNumber", "Parameter", "Gets or sets the EntryNumber.")]
        public byte EntryNumber { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [scan sub descriptors].
        /// </summary>
        [Property("ScanSubDescriptors", "ScanSubDescriptors", "Parameter", "Gets or sets a value indicating whether [scan sub descriptors].")]
        public bool ScanSubDescriptors { get; set; }

        /// <summary>
        /// Changes the command number due to the cmd type.
        /// </summary>
        protected override void IsSetCmdChanged()
        {
            // Both modes share command number 0x15; only the sub-command differs, 0x10 for a write
            // and 0x04 for a read.
            if (IsSetCmd)
            {
                CmdNr = 0x15;
                CmdSubNr = 0x10;
            }
            else
            {
                CmdNr = 0x15;
                CmdSubNr = 0x04;
            }
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            if (IsSetCmd)
            {
                // A write without a converted entry fails here, before any payload array is built.
                if ((DescriptorEntry == null) || (_descriptorEntryData == null))
                {
                    throw new ArgumentNullException("Descriptor not set".Localize());
                }

                // The write payload is two id bytes, the entry number, the type code and then the
                // encoded value; e.g. a 4-byte value gives an 8-byte array.
                _deviceComProtocol.Data = new byte[4 + _descriptorEntryData.Length];
            }
            else
            {
                // A read sends only the three address bytes.
                _deviceComProtocol.Data = new byte[3];
            }

            // DescriptorId is written high byte first, e.g. 0x0123 becomes 01 23.
            _deviceComProtocol.Data[0] = (byte)(DescriptorId >> 8);
            _deviceComProtocol.Data[1] = (byte)(DescriptorId);
            _deviceComProtocol.Data[2] = EntryNumber;

            if (IsSetCmd)
            {
                // The type code goes at index 3, and the value bytes are copied from index 4 to
                // the end of the array.
                _deviceComProtocol.Data[3] = (byte)_descriptorEntryDataType;
                Array.Copy(_descriptorEntryData, 0, _deviceComProtocol.Data, 4, _descriptorEntryData.Length);
            }
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // A write reply is decoded like the other descriptor commands. Two or more bytes give
            // a swapped status word, an empty reply counts as success, and one byte gives 0xfffe.
            if (IsSetCmd)
            {
                if (dcp.Data.Length >= 2)
                {
                    Status = ByteConverter.Swap(BitConverter.ToUInt16(dcp.Data, 0));
                }
                else if (dcp.Data.Length == 0)
                {
                    Status = ReturnValue_NoError;
                }
                else
                {
                    Status = 0xfffe;
                }
            }
            else
            {
                // Cleared first so that a short or undecodable reply leaves DescriptorEntry null
                // rather than the previous entry. Assigning null does not touch the cached type
                // and bytes.
                DescriptorEntry = null;
                if (dcp.Data.Length >= 4)
                {
                    // DescriptorId and EntryNumber are overwritten with the address found in the
                    // reply, read high byte first, e.g. 00 2A gives 42.
                    DescriptorId = (UInt16)(((dcp.Data[0] << 8)) + dcp.Data[1]);
                    EntryNumber = dcp.Data[2];
                    var type = dcp.Data[3];

                    // The sub-descriptor index passed is 0. The type code from index 3 tells
                    // DescriptorConverter how to decode the value that starts at index 4.
                    DescriptorEntry = DescriptorConverter.GetEntityProperty(DescriptorId, EntryNumber, 0, type, dcp.Data, 4);
                }
                else
                {
                    Status = 0xfffe;
                }

                // In read mode the final Status depends on whether an entry was decoded: success
                // if so, otherwise 0x39.
                if (DescriptorEntry != null)
                {
                    Status = ReturnValue_NoError;
                }
                else
                {
                    Status = 0x39;
                }
            }

            // Applied in both modes: any status whose low byte is 0x97, e.g. 0x0197, is turned
            // into success.
            if ((Status & 0xff) == 0x97)
            {
                Status = ReturnValue_NoError;
            }

            _dataReceivingFinished.Set();
        }
    }
}
