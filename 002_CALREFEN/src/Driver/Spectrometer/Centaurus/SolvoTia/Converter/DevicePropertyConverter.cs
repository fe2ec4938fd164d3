/*
 * Converts entries of a device property list (DevicePropertyBuffer) into Property objects and
 * converts edited Property objects back. GetEntityProperty maps the access byte to IsVisible and
 * IsReadOnly, decodes Data by its type code in InsertData, names the result "[P:service:number]"
 * and picks a display name and category. GetBuffer reverses this by parsing that name, rebuilding
 * the access byte and choosing the type code and bytes from the value's runtime type. Numbers are
 * read and written with BitConverter in host byte order, with no swap step. The name written here
 * and the name read by ExtractSubStrings must stay in step.
 */
using System;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants;
using CALREFEN.Babel;
using CALREFEN.Common.Utility;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter
{
	public static class DevicePropertyConverter
	{
		/// <summary>
		/// Shared UTF-8 encoding for string entries in both directions; invalid byte sequences are
		/// replaced rather than throwing.
		/// </summary>
		static System.Text.UTF8Encoding _Encoding = new System.Text.UTF8Encoding();

		/// <summary>
		/// Builds the same decimal name that GetEntityProperty assigns, e.g. service 3 and number
		/// 42 give "[P:3:42]".
		/// </summary>
		public static string GetEntityPropertyName(this ushort serviceId, uint number)
		{
			return String.Format("[P:{0}:{1}]", serviceId, number);
		}

		/// <summary>
		/// Throws InvalidDataException from InsertData when Data is shorter than a fixed-width type
		/// needs; otherwise it returns a Property with name, display name and category set.
		/// </summary>
		public static Property GetEntityProperty(DevicePropertyBuffer buffer)
		{
			// IsVisible needs all Visible bits; IsReadOnly is true unless every ReadWrite bit is
			// set, so an access byte with only Read set decodes as read-only.
			var entityProperty = new Property
			{
				IsVisible = ((buffer.AccessType & (byte)DevicePropertyEntryAccessType.Visible) == (byte)DevicePropertyEntryAccessType.Visible),
				IsReadOnly = ((buffer.AccessType & (byte)DevicePropertyEntryAccessType.ReadWrite) != (byte)DevicePropertyEntryAccessType.ReadWrite),
				Name = buffer.Number.ToString(),
			};

			InsertData(entityProperty, (DevicePropertyEntryDataType)buffer.DataType, buffer.Data);
			
			entityProperty.Name = String.Format("[P:{0}:{1}]", buffer.ServiceID, buffer.Number);

		    // Calibration names are the default table and LED service entries use their own; an
		    // entry with no table name shows only the hex IDs, e.g. service 3, number 42 give
		    // "[0x0003:0x0000002A]".
		    var lookup = DevicePropertyDefinitions.CalibrationDataDefinitions.EntryNumberToDisplayNameLookupTable;

            if (buffer.ServiceID == DevicePropertyDefinitions.ServiceIds.Led)
		    {
		        lookup = DevicePropertyDefinitions.LedDataDefinitions.EntryNumberToDisplayNameLookupTable;
		    }

		    if (lookup.ContainsKey(buffer.Number))
			{
				entityProperty.DisplayName = String.Format("[0x{0:X4}:0x{1:X8}] {2}", buffer.ServiceID, buffer.Number, lookup[buffer.Number]);
			}
			else
			{
				entityProperty.DisplayName = String.Format("[0x{0:X4}:0x{1:X8}]", buffer.ServiceID, buffer.Number);
			}

		    
			// The common/extended split uses the calibration threshold for every service ID, LED
			// entries included.
			if (buffer.Number < DevicePropertyDefinitions.CalibrationDataDefinitions.Preset.CalibrationDataFirstExtendedEntry)
			{
				entityProperty.Category = "Common Data";
			}
			else
			{
				entityProperty.Category = "Extended Data";
			}

			return entityProperty;
		}

		/// <summary>
		/// Fields are set in declaration order, so an unsupported value type throws
		/// ArgumentException in GetDataType before GetBytes runs; a name that does not parse gives
		/// ServiceID and Number 0 instead of failing.
		/// </summary>
		public static DevicePropertyBuffer GetBuffer(Property property)
		{
			var buffer = new DevicePropertyBuffer
			{
				ServiceID = GetServiceID(property),
				Number = GetEntryNumber(property),
				AccessType = (byte)GetAccessType(property),
				DataType = (byte)GetDataType(property),
				Data = GetBytes(property),
			};

			return buffer;
		}

		/// <summary>
		/// Returns 0 when the name is not a "[P:..:..]" name or its second part is not a number in
		/// 0..65535; GetEntryNumber below does the same for the third part as a UInt32.
		/// </summary>
		static UInt16 GetServiceID(Property property)
		{
			var subStrings = ExtractSubStrings(property);

			if (subStrings == null)
				return 0;

			UInt16 nodeId = 0;

			try
			{
				nodeId = Convert.ToUInt16(subStrings[1]);
			}
			catch (FormatException)
			{ }
			catch (OverflowException)
			{ }

			return nodeId;
		}

		static UInt32 GetEntryNumber(Property property)
		{
			var subStrings = ExtractSubStrings(property);

			if (subStrings == null)
				return 0;

			UInt32 entryNumber = 0;

			try
			{
				entryNumber = Convert.ToUInt32(subStrings[2]);
			}
			catch (FormatException)
			{ }
			catch (OverflowException)
			{ }

			return entryNumber;
		}

		static string[] ExtractSubStrings(Property entityProperty)
		{
			var propertyNameChars = entityProperty.Name.ToCharArray();

			// Five characters is the shortest name with two colons; "[P::]" passes every test and
			// splits into {"P", "", ""}, which the callers turn into 0.
			if (propertyNameChars.Length < 5)
				return null;

			if (propertyNameChars[0] != '[' ||
				propertyNameChars[1] != 'P' ||
				propertyNameChars[2] != ':' ||
				propertyNameChars[propertyNameChars.Length - 1] != ']')
				return null;

			if (propertyNameChars.Count(c => c == ':') != 2)
				return null;

			var s = new string(propertyNameChars, 1, propertyNameChars.Length - 2);

			return s.Split(':');
		}

		/// <summary>
		/// Visible is added when the property is visible; read-only properties get Read and others
		/// ReadWrite, the inverse of the decoding in GetEntityProperty.
		/// </summary>
		static DevicePropertyEntryAccessType GetAccessType(Property property)
		{
			var accessType = (DevicePropertyEntryAccessType)0;

			if (property.IsVisible)
				accessType |= DevicePropertyEntryAccessType.Visible;

			if (property.IsReadOnly)
				accessType |= DevicePropertyEntryAccessType.Read;
			else
				accessType |= DevicePropertyEntryAccessType.ReadWrite;

			return accessType;
		}

		/// <summary>
		/// A byte[] becomes ByteArr and a NamedByteData becomes ZippedByteArr; a null Value or any
		/// type not listed throws.
		/// </summary>
		static DevicePropertyEntryDataType GetDataType(Property property)
		{
			DevicePropertyEntryDataType dataType;

			if (property.Value is string)
				dataType = DevicePropertyEntryDataType.String;
			else if (property.Value is sbyte)
				dataType = DevicePropertyEntryDataType.SByte;
			else if (property.Value is byte)
				dataType = DevicePropertyEntryDataType.Byte;
			else if (property.Value is Int16)
				dataType = DevicePropertyEntryDataType.Int16;
			else if (property.Value is UInt16)
				dataType = DevicePropertyEntryDataType.UInt16;
			else if (property.Value is Int32)
				dataType = DevicePropertyEntryDataType.Int32;
			else if (property.Value is UInt32)
				dataType = DevicePropertyEntryDataType.UInt32;
			else if (property.Value is float)
				dataType = DevicePropertyEntryDataType.Single;
			else if (property.Value is double)
				dataType = DevicePropertyEntryDataType.Double;
			else if (property.Value is byte[])
				dataType = DevicePropertyEntryDataType.ByteArr;
			else if (property.Value is NamedByteData)
				dataType = DevicePropertyEntryDataType.ZippedByteArr;
			else
				throw new ArgumentException("Type not supported".Localize());

			return dataType;
		}

		static byte[] GetBytes(Property property)
		{
			byte[] buffer = null;

			if (property.Value is string)
			{
				var s = property.Value as string;
				// Strings are UTF-8 encoded into a fixed 21-byte field: at most 20 bytes of text
				// are copied and the rest is zero, so at least one zero byte ends the field; "abc"
				// gives 3 text bytes and 18 zeros.
				var tmpBuffer = _Encoding.GetBytes(s);
				int entryLength = GetDevicePropertyEntryDataSize(DevicePropertyEntryDataType.String);
				buffer = new byte[entryLength];
				var n = System.Math.Min(entryLength - 1, tmpBuffer.Length);
				Array.Copy(tmpBuffer, buffer, n);

				int i = n;
				while (i < entryLength)
					buffer[i++] = 0;
			}
			else if (property.Value is SByte)
				buffer = new byte[] { (byte)(sbyte)property.Value };
			else if (property.Value is byte)
				buffer = new byte[] { (byte)property.Value };
			else if (property.Value is Int16)
				buffer = BitConverter.GetBytes((Int16)property.Value);
			else if (property.Value is UInt16)
				buffer = BitConverter.GetBytes((UInt16)property.Value);
			else if (property.Value is Int32)
				buffer = BitConverter.GetBytes((Int32)property.Value);
			else if (property.Value is UInt32)
				buffer = BitConverter.GetBytes((UInt32)property.Value);
			else if (property.Value is float)
				buffer = BitConverter.GetBytes((float)property.Value);
			else if (property.Value is double)
				buffer = BitConverter.GetBytes((double)property.Value);
			else if (property.Value is byte[] || property.Type == typeof (byte[]))
			{
				// Byte arrays are sent as a 4-byte length from BitConverter followed by the bytes,
				// so {1, 2, 3} gives 7 bytes starting with length 3; a null value whose declared
				// type is byte[] gives only the 4-byte length 0.
				var value = property.Value as byte[];
				int aLength = value == null ? 0 : value.Length;
				buffer = new byte[4 + aLength];

				Array.Copy(BitConverter.GetBytes(aLength), 0, buffer, 0, 4);

				if (value != null)
					Array.Copy(value, 0, buffer, 4, aLength);
			}
			else if (property.Value is NamedByteData)
			{
				var value = property.Value as NamedByteData;

				// The value is packed by ZipUtility under its own name, or under "Empty" when
				// NamedByteData.HasData is false, and the packed bytes get the same 4-byte length
				// prefix as a plain byte array.
				var bytes = NamedByteData.HasData(value) ? ZipUtility.CreateZipFileBytesFromBytes(value.Data, value.Name) : ZipUtility.CreateZipFileBytesFromBytes(value.Data, "Empty");

				var aLength = bytes.Length;
				buffer = new byte[4 + aLength];

				Array.Copy(BitConverter.GetBytes(aLength), 0, buffer, 0, 4);

				Array.Copy(bytes, 0, buffer, 4, aLength);
			}

			return buffer;
		}

		/// <summary>
		/// The size check guards only fixed-width types; ByteArr and ZippedByteArr count as 0 here
		/// and test for their 4-byte prefix in their own cases.
		/// </summary>
		static void InsertData(Property ep, DevicePropertyEntryDataType dataType, byte[] inputData)
		{
			if (inputData.Length < GetDevicePropertyEntryDataSize(dataType))
				throw new System.IO.InvalidDataException("Too few data for this data type.".Localize());

			int aLength;
			string aName;
			byte[] data;

			switch (dataType)
			{
				case DevicePropertyEntryDataType.String:
					// The whole buffer is decoded and trailing zero bytes removed, so the 21-byte
					// field written by GetBytes returns the original text when it fit in 20 bytes.
					ep.Value = _Encoding.GetString(inputData).TrimEnd('\0');
					break;

				case DevicePropertyEntryDataType.SByte:
					ep.Value = (sbyte)inputData[0];
					break;

				case DevicePropertyEntryDataType.Byte:
					ep.Value = inputData[0];
					break;

				case DevicePropertyEntryDataType.Int16:
					// Numeric values are read from index 0 in host byte order; bytes past the
					// value's width are ignored.
					ep.Value = BitConverter.ToInt16(inputData, 0);
					break;

				case DevicePropertyEntryDataType.UInt16:
					ep.Value = BitConverter.ToUInt16(inputData, 0);
					break;

				case DevicePropertyEntryDataType.Int32:
					ep.Value = BitConverter.ToInt32(inputData, 0);
					break;

				case DevicePropertyEntryDataType.UInt32:
					ep.Value = BitConverter.ToUInt32(inputData, 0);
					break;

				case DevicePropertyEntryDataType.Single:
					ep.Value = BitConverter.ToSingle(inputData, 0);
					break;

				case DevicePropertyEntryDataType.Double:
					ep.Value = BitConverter.ToDouble(inputData, 0);
					break;

				case DevicePropertyEntryDataType.ZippedByteArr:
					aLength = inputData.Length;
					if (aLength >= sizeof(int))
					{
						try
						{
							BitConverter.ToInt32(inputData, 0);
				            
							// Everything after the first four bytes is treated as the archive and
							// its entry 0 gives data and name; exactly four bytes give an empty
							// NamedByteData, and any exception during extraction gives one named
							// "Invalid" with no data.
							if (aLength > sizeof (int))
							{
                                data = ZipUtility.ExtractEntryAsBytes(inputData.Skip(sizeof(int)).ToArray(), 0, out aName);
								ep.Value = new NamedByteData { Data = data, Name = aName };
							}
							else
								ep.Value = new NamedByteData();
						}
						catch (Exception)
						{
							ep.Value = new NamedByteData("Invalid", new byte[]{}, 0);
						}
						

						break;
					}

					// Fewer than four bytes leave no room for the length prefix, so the value
					// becomes null.
					ep.Value = null;
					break;
				case DevicePropertyEntryDataType.ByteArr:
					aLength = inputData.Length;
					if (aLength >= 4)
					{
						BitConverter.ToInt32(inputData, 0);

						// The payload is every byte after the first four, so a 7-byte buffer gives
						// a 3-byte array and a 4-byte buffer an empty one.
						data = new byte[aLength - 4];
						Array.Copy(inputData, 4, data, 0, aLength - 4);

						ep.Value = data;
						break;
					}

					ep.Value = null;
					break;
			}
		}

		/// <summary>
		/// Retrieve the size in bytes needed for a device property entry of the given data type.
		/// </summary>
		/// <param name="dataType">Data type</param>
		/// <returns>Count of bytes</returns>
		static int GetDevicePropertyEntryDataSize(DevicePropertyEntryDataType dataType)
		{
			int dataSize;

			switch (dataType)
			{
				// 21 bytes hold the 20 text bytes plus the zero byte that GetBytes always leaves
				// at the end.
				case DevicePropertyEntryDataType.String:
					dataSize = 21;
					break;

				case DevicePropertyEntryDataType.SByte:
					dataSize = 1;
					break;

				case DevicePropertyEntryDataType.Byte:
					dataSize = 1;
					break;

				case DevicePropertyEntryDataType.Int16:
					dataSize = 2;
					break;

				case DevicePropertyEntryDataType.UInt16:
					dataSize = 2;
					break;

				case DevicePropertyEntryDataType.Int32:
					dataSize = 4;
					break;

				case DevicePropertyEntryDataType.UInt32:
					dataSize = 4;
					break;

				case DevicePropertyEntryDataType.Single:
					dataSize = 4;
					break;

				case DevicePropertyEntryDataType.Double:
					dataSize = 8;
					break;

				case DevicePropertyEntryDataType.ByteArr:
				case DevicePropertyEntryDataType.ZippedByteArr:
					dataSize = 0;
					break;

				default:
					dataSize = 0;
					break;
			}

			return dataSize;
		}
	}
}
