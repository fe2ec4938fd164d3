using System;
using System.Collections.Generic;

namespace CALREFEN.IO.IntelHex
{
    /// <summary>
	/// Represents a line in an intel hex file.
	/// </summary>
	public class IntelHexLine : IComparable
	{
		/// <summary>
		/// The last linear address of a linear record.
		/// </summary>
		public static uint LastLinearAddress;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="IntelHexLine"/> class.
		/// </summary>
		/// <param name="hexLine">The hex line.</param>
		public IntelHexLine(string hexLine)
		{
			// GetDataFromHexLine throws on every format error itself and otherwise always returns
			// true.
			if (!GetDataFromHexLine(hexLine))
			{
				throw new ArgumentException("HexLine has a invalid format.");
			}
		}

		/// <summary>
		/// Gets data from hex line.
		/// </summary>
        /// <param name="hexLine">The hex line.</param>
		/// <returns><c>True</c> if the parsing was successful.</returns>
		private bool GetDataFromHexLine(string hexLine)
		{
			if (string.IsNullOrEmpty(hexLine))
			{
				throw new ArgumentException("The hex line can not be null or empty.");
			}

			if (hexLine[0] != ':')
			{
				throw new ArgumentException("The hex line does not start with a record mark.");
			}

			// The layout is ":LLAAAATT<data>CC", where LL is the byte count, AAAA the offset, TT
			// the type and CC the checksum.
			byte recLen = Convert.ToByte(hexLine.Substring(1, 2), 16);
			ushort loadOffset = Convert.ToUInt16(hexLine.Substring(3, 4), 16);
			byte recTyp = Convert.ToByte(hexLine.Substring(7, 2), 16);

			// Lines shorter than 11 characters make Substring throw.
			string stringData = hexLine.Substring(9, hexLine.Length - 11);
			List<byte> data = new List<byte>();
			for (int b = 0; b < stringData.Length; b += 2)
			{
				data.Add(Convert.ToByte(stringData.Substring(b, 2), 16));
			}

			if (recLen != data.Count)
			{
				throw new ArgumentException("The hex line have not the correct count of data.");
			}

			byte chkSum = 0x00;
			// Sums every byte except the checksum. Byte addition wraps modulo 256.
			for (int i = 1; i < hexLine.Length - 2; i += 2)
				chkSum += Convert.ToByte(hexLine.Substring(i, 2), 16);

			chkSum = (byte)(chkSum % 0x100);
			// Two's complement of the sum: a sum of 0x1F0 wraps to 0xF0, giving a checksum of
			// 0x10. A sum of 0 gives 0.
			chkSum = (byte)(0x100 - chkSum);

			if (chkSum != Convert.ToByte(hexLine.Substring(hexLine.Length - 2, 2), 16))
			{
				throw new ArgumentException("The calculated checksum and the given checksum are not equal.");
			}

			ChkSum = chkSum;
			RecLen = recLen;
			LoadOffset = loadOffset;
			RecTyp = (IntelHexRecordType)recTyp;
			Data = data.ToArray();

			if (RecTyp == IntelHexRecordType.ExtendedLinearAddress)
			{
				byte[] clone = (byte[])Data.Clone();
				Array.Reverse(clone);
                // Reversing turns the big-endian record bytes into the order BitConverter reads on
                // little-endian hosts. 0x0800 becomes the base 0x08000000.
                LastLinearAddress = (uint)BitConverter.ToUInt16(clone, 0) << 16;
				FullAddress = LastLinearAddress;
			}
            else if (RecTyp == IntelHexRecordType.ExtendedSegmentAddress)
            {
                byte[] clone = (byte[])Data.Clone();
                Array.Reverse(clone);
                // The segment value is multiplied by 16, so 0x1000 gives the base 0x10000.
                LastLinearAddress = (uint)BitConverter.ToUInt16(clone, 0) << 4;
                FullAddress = LastLinearAddress;
            }
            else if (RecTyp == IntelHexRecordType.Data)
            {
                // Uses the last base seen on this or an earlier line, so line order matters.
                // 0x08000000 + 0x0100 = 0x08000100.
                FullAddress = LastLinearAddress + LoadOffset;
            }
			else
            {
                FullAddress = 0;
            }
			return true;
		}

		/// <summary>
		/// Gets the record length.
		/// </summary>
		/// <value>The record length.</value>
		public byte RecLen { get; private set; }

		/// <summary>
		/// Gets the load offset.
		/// </summary>
		/// <value>The load offset.</value>
		public ushort LoadOffset { get; private set; }

		/// <summary>
		/// Gets the full address.
		/// </summary>
		/// <value>The full address.</value>
		public uint FullAddress { get; private set; }

		/// <summary>
		/// Gets the type of the record.
		/// </summary>
		/// <value>The type of the record.</value>
		public IntelHexRecordType RecTyp { get; private set; }

		/// <summary>
		/// Gets the data.
		/// </summary>
		/// <value>The data.</value>
		public byte[] Data { get; private set; }

		/// <summary>
		/// Gets the checksum of the hex line.
		/// </summary>
		/// <value>The checksum of the hex line.</value>
		public byte ChkSum { get; private set; }

		/// <summary>
		/// Compares the full address of this line with that of another line.
		/// </summary>
		/// <param name="obj">The object to compare with the current object. </param>
		/// <returns>The comparison result of the full addresses, or 1 if the object is not a hex line.</returns>
		public int CompareTo(object obj)
		{
			IntelHexLine l = obj as IntelHexLine;
			if (l == null)
			{
				return 1;
			}
			return FullAddress.CompareTo(l.FullAddress);
		}
	}
}
