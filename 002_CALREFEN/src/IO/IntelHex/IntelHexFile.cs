/*
 * Reads an Intel HEX file into IntelHexLine records and merges the bytes of its data records into
 * IntelHexData blocks. Load parses lines in file order after resetting the shared static address.
 * GetIntelHexDataSet walks the records, buffers data bytes and closes a block whenever an address
 * record breaks continuity. The end record flushes the last block.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Common.IO;

namespace CALREFEN.IO.IntelHex
{
    /// <summary>
    /// Represents a intel hex file.
    /// </summary>
    public class IntelHexFile
    {
        /// <summary>
        /// Gets the lines.
        /// </summary>
        /// <value>The lines.</value>
        public List<IntelHexLine> Lines { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntelHexFile"/> class.
        /// </summary>
        public IntelHexFile()
        {
            Lines = new List<IntelHexLine>();
        }

        /// <summary>
        /// Loads the hex file.
        /// </summary>
        /// <param name="filename">Name of the file.</param>
        public static IntelHexFile Load(string filename)
        {
            IntelHexFile file = new IntelHexFile();
            string[] lines = CalrefenFile.ReadAllLines(filename);
            // Reset because each IntelHexLine constructor derives FullAddress from this shared
            // static value, which would otherwise carry over from an earlier file.
            IntelHexLine.LastLinearAddress = 0;
            foreach (var line in lines)
            {
                // Empty lines are skipped, and any other line that fails to parse throws from the
                // IntelHexLine constructor.
                if (line.Length > 0)
                {
                    file.Lines.Add(new IntelHexLine(line));
                }
            }

            return file;
        }

        /// <summary>
        /// Gets the intel hex data set.
        /// </summary>
        /// <returns>A IntelHexDataSet object.</returns>
        public IntelHexDataSet GetIntelHexDataSet()
        {
            return new IntelHexDataSet
            {
                Data = GetIntelHexData()
            };
        }

        /// <summary>
        /// Gets the intel hex data list.
        /// </summary>
        /// <returns>A list of IntelHexData objects.</returns>
        private List<IntelHexData> GetIntelHexData()
        {
            List<IntelHexData> data = new List<IntelHexData>();
            // Holds the base of the block being collected, as four hex digits from an address
            // record. It becomes the block's AddressOffset without shifting, so record data 0x00
            // 0x01 gives offset 1.
            string lastAddress = "0000";
            List<byte> buffer = new List<byte>();
            IntelHexLine lastLine = null;

            foreach (var line in Lines)
            {
                switch (line.RecTyp)
				{
					case IntelHexRecordType.ExtendedSegmentAddress:
					case IntelHexRecordType.ExtendedLinearAddress:
                        if (buffer.Count == 0)
                        {
                            lastAddress = $"{line.Data[0]:X2}{line.Data[1]:X2}".Replace(' ', '0');
                        }
                        else if (lastLine != null)
                        {
                            UInt16 dataLineBaseAddress = Convert.ToUInt16($"{line.Data[0]:X2}{line.Data[1]:X2}".Replace(' ', '0'), 16);
                            UInt16 lastDataLineBaseAddress = Convert.ToUInt16(lastAddress, 16);

                            // Bases exactly one apart keep appending to the same block without
                            // advancing lastAddress. For example, bases 0000, 0001 and 0002 give
                            // one block at 0000 that holds the data of both 0000 and 0001, then a
                            // new block at 0002.
                            if ((dataLineBaseAddress - lastDataLineBaseAddress) != 1)
                            {
                                // Nichts tun - Sonderfall für 'cellstick2.hex'
                                if (lastLine.LoadOffset.Equals(0xFFF0))
                                {
                                    if (line.LoadOffset.Equals(0x0000))
                                        break;
                                }
                                
                                data.Add(new IntelHexData(Convert.ToUInt32(lastAddress, 16), buffer.ToArray()));
                                buffer.Clear();
                                lastAddress = $"{line.Data[0]:X2}{line.Data[1]:X2}".Replace(' ', '0');
                                // continue skips the lastLine update below, so lastLine still
                                // points at the record before this address record.
                                continue;
                            }
                        }
                        break;
					case IntelHexRecordType.Data:
						buffer.AddRange(line.Data);
					    break;
					case IntelHexRecordType.EndOfFile:
						data.Add(new IntelHexData(Convert.ToUInt32(lastAddress, 16), buffer.ToArray()));
						break;
				}
                
                lastLine = line;
            }

            return data;
        }
    }
}
