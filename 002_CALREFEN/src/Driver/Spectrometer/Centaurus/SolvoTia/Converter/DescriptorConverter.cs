/*
 * Turns one raw descriptor entry (ID, entry number, device type, format code and a byte buffer
 * with an offset) into a named Property, and turns a Property's value back into bytes.
 * GetEntityProperty decodes the value by format code, names it "[D:id:entry]" through
 * BuildPropertyName, and picks a display name and category from the DescriptorDefinitions tables
 * keyed by device type and entry number. GetDescriptorId and GetEntryNumber recover the two
 * numbers by parsing that name through ExtractSubStrings, so the name format and the parser must
 * change together. Multi-byte values pass through ByteConverter.GetSwappedBytes in both
 * directions.
 */
using System;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter
{
    public class DescriptorConverter
    {
        /// <summary>
        /// Upper bound on string length that GetBytes accepts; it is a mutable static shared by all
        /// callers, and decoding in GetEntityProperty does not apply it.
        /// </summary>
        public static int StringMax = 20;

        /// <summary>
        /// Returns null rather than throwing when the format is Void or has no case, or when a
        /// fixed-width value does not fit in data after offset; a decoded entry gets Name, Value,
        /// DisplayName and Category set.
        /// </summary>
        public static Property GetEntityProperty(UInt16 descriptorId, byte entryNumber, UInt16 deviceType, byte dataFormat, byte[] data, UInt16 offset)
        {
            var propertyName = BuildPropertyName(descriptorId, entryNumber);

            DescriptorEntryDataType dataType;

            try
            {
                dataType = (DescriptorEntryDataType)dataFormat; 
            }
            catch(Exception)
            {
                return null;
            }

			// An offset equal to data.Length passes, so a String entry then decodes to an empty
			// string; Void skips this test and ends in the default case.
			if(dataType != DescriptorEntryDataType.Void && data.Length < offset)
				return null;

            Property entityProperty;

            switch (dataType)
            {
                case DescriptorEntryDataType.String:
                    {
						// Every byte from offset to the end becomes one char by direct widening,
						// so no terminator is looked for and bytes above 0x7F map to
						// U+0080..U+00FF.
						var tmpChars = new char[data.Length - offset];

						for (var i = 0; i < tmpChars.Length; i++)
							tmpChars[i] = (char)data[offset + i];

						var s = (data.Length < offset) ? string.Empty : new string(tmpChars);

						entityProperty = new Property { Value = s };
                    }
                    break;

                case DescriptorEntryDataType.SByte:
					entityProperty = new Property { Value = (sbyte)data[offset] };
                    break;

                case DescriptorEntryDataType.Byte:
					entityProperty = new Property { Value = data[offset] };
                    break;

                // Each fixed-width case checks offset plus the width from
                // GetDescriptorEntryDataSize; for example an Int16 at offset 6 needs at least 8
                // bytes.
                case DescriptorEntryDataType.Int16:
					if (data.Length < (offset + GetDescriptorEntryDataSize(DescriptorEntryDataType.Int16)))
						return null;

                    // The bytes from offset go through ByteConverter.GetSwappedBytes, and
                    // BitConverter then reads from index 0 of its result.
                    entityProperty = new Property { Value = BitConverter.ToInt16(ByteConverter.GetSwappedBytes(data, offset), 0) };
                    break;

                case DescriptorEntryDataType.UInt16:
					if (data.Length < (offset + GetDescriptorEntryDataSize(DescriptorEntryDataType.UInt16)))
						return null;

                    entityProperty = new Property { Value = BitConverter.ToUInt16(ByteConverter.GetSwappedBytes(data, offset), 0) };
                    break;

                case DescriptorEntryDataType.Int32:
					if (data.Length < (offset + GetDescriptorEntryDataSize(DescriptorEntryDataType.UInt32)))
						return null;

                    entityProperty = new Property { Value = BitConverter.ToInt32(ByteConverter.GetSwappedBytes(data, offset), 0) };
					break;

                case DescriptorEntryDataType.UInt32:
					if (data.Length < (offset + GetDescriptorEntryDataSize(DescriptorEntryDataType.UInt32)))
						return null;

					entityProperty = new Property { Value = BitConverter.ToUInt32(ByteConverter.GetSwappedBytes(data, offset), 0) };
					break;

                case DescriptorEntryDataType.Single:
					if (data.Length < (offset + GetDescriptorEntryDataSize(DescriptorEntryDataType.Single)))
						return null;

					entityProperty = new Property { Value = BitConverter.ToSingle(ByteConverter.GetSwappedBytes(data, offset), 0) };
					break;

                case DescriptorEntryDataType.Double:
					if (data.Length < (offset + GetDescriptorEntryDataSize(DescriptorEntryDataType.Double)))
						return null;

					entityProperty = new Property { Value = BitConverter.ToDouble(ByteConverter.GetSwappedBytes(data, offset), 0) };
					break;

                // Void and any format code without a case here produce null, including byte values
                // outside the enum's named members, since the cast above accepts them.
                default:
                    entityProperty = null;
                    break;
            }

            if (entityProperty == null)
                return null;

			entityProperty.Name = propertyName;

			// Display name lookup order: a name specific to the device type wins, then a name
			// common to all devices, then a hex fallback.
			if (DescriptorDefinitions.DescriptorEntrySpecialLookup.ContainsKey(deviceType) && DescriptorDefinitions.DescriptorEntrySpecialLookup[deviceType].ContainsKey(entryNumber))
			{
				entityProperty.DisplayName = String.Format("[0x{0:X2}] {1}", entryNumber, DescriptorDefinitions.DescriptorEntrySpecialLookup[deviceType][entryNumber]);
			}
			else if (DescriptorDefinitions.DescriptorEntryCommonLookup.ContainsKey(entryNumber))
			{
				entityProperty.DisplayName = String.Format("[0x{0:X2}] {1}", entryNumber, DescriptorDefinitions.DescriptorEntryCommonLookup[entryNumber]);
			}
			else
			{
				// The fallback uses argument 1 twice: descriptor 0x0102 with entry 5 gives "[0x05]
				// 0x0102:0x05".
				entityProperty.DisplayName = String.Format("[0x{1:X2}] 0x{0:X4}:0x{1:X2}", descriptorId, entryNumber);
			}

			// The category text is looked up by device type, but the hex shown is the descriptor
			// ID, e.g. "[0x0102]" followed by the type name.
			if (DescriptorDefinitions.DescriptorTypeLookup.ContainsKey(deviceType))
			{
				entityProperty.Category = String.Format("[0x{0:X4}] {1}", descriptorId, DescriptorDefinitions.DescriptorTypeLookup[deviceType]);
			}
			else
			{
				entityProperty.Category = String.Format("[0x{0:X4}]", descriptorId);
			}

			return entityProperty;
         }

        /// <summary>
        /// Decimal, not hex: descriptor 0x0102 with entry 5 gives "[D:258:5]", the shape
        /// ExtractSubStrings expects.
        /// </summary>
        public static string BuildPropertyName(UInt16 descriptorId, byte entryNumber)
        {
   			return String.Format("[D:{0}:{1}]", descriptorId, entryNumber);
        }

        /// <summary>
        /// The encoding is chosen from the value's runtime type via GetDataType, so a value of any
        /// other type throws ArgumentException there before any bytes are made.
        /// </summary>
        public static byte[] GetBytes(Property entityProperty)
        {
			byte[] input;
		    var dataType = GetDataType(entityProperty);

			switch (dataType)
			{
				case DescriptorEntryDataType.String:
					// Strings longer than StringMax throw instead of being cut, so after this
					// check the array below has exactly the string's length.
					if (((string) entityProperty.Value).Length > StringMax)
					{
						throw new ArgumentException(String.Format("String too long. Maximal {0} characters supported.".Localize(), StringMax));
					}

					// Each char is narrowed to its low 8 bits; no terminator or padding is added,
					// so "abc" gives exactly three bytes.
					var tmpChars = ((string) entityProperty.Value).ToCharArray();

					input = new byte[System.Math.Min(tmpChars.Length, StringMax)];

					for (var i = 0; i < input.Length; i++)
						input[i] = (byte) tmpChars[i];
					break;

				case DescriptorEntryDataType.SByte:
					input = new byte[1];
					// The sbyte is widened to short and element 0 kept; on a little-endian host
					// that is the low byte, so -1 gives 0xFF.
					input[0] = BitConverter.GetBytes((short)(sbyte)entityProperty.Value)[0];
					break;

				case DescriptorEntryDataType.Byte:
					input = new byte[1];
					input[0] = (byte)entityProperty.Value;
					break;

				case DescriptorEntryDataType.Int16:
					// Fixed-width values come from BitConverter and then pass through
					// GetSwappedBytes, mirroring the decode path in GetEntityProperty.
					input = ByteConverter.GetSwappedBytes(BitConverter.GetBytes((Int16)entityProperty.Value), 0);
					break;

				case DescriptorEntryDataType.UInt16:
					input = ByteConverter.GetSwappedBytes(BitConverter.GetBytes((UInt16)entityProperty.Value), 0);
					break;

				case DescriptorEntryDataType.Int32:
					input = ByteConverter.GetSwappedBytes(BitConverter.GetBytes((Int32)entityProperty.Value), 0);
					break;

				case DescriptorEntryDataType.UInt32:
					input = ByteConverter.GetSwappedBytes(BitConverter.GetBytes((UInt32)entityProperty.Value), 0);
					break;

				case DescriptorEntryDataType.Single:
					input = ByteConverter.GetSwappedBytes(BitConverter.GetBytes((float)entityProperty.Value), 0);
					break;

				case DescriptorEntryDataType.Double:
					input = ByteConverter.GetSwappedBytes(BitConverter.GetBytes((double)entityProperty.Value), 0);
					break;

				default:
					throw new ArgumentException("Type no support".Localize());
			}

			return input;
        }

        /// <summary>
        /// Maps the value's exact runtime type to a format; a boxed value matches only its own
        /// type, so an int stored as long throws, and so does a null Value.
        /// </summary>
        public static DescriptorEntryDataType GetDataType(Property property)
        {
            DescriptorEntryDataType dataType;

            if (property.Value is string)
                dataType = DescriptorEntryDataType.String;
            else if (property.Value is sbyte)
                dataType = DescriptorEntryDataType.SByte;
            else if (property.Value is byte)
                dataType = DescriptorEntryDataType.Byte;
            else if (property.Value is Int16)
                dataType = DescriptorEntryDataType.Int16;
            else if (property.Value is UInt16)
                dataType = DescriptorEntryDataType.UInt16;
            else if (property.Value is Int32)
                dataType = DescriptorEntryDataType.Int32;
            else if (property.Value is UInt32)
                dataType = DescriptorEntryDataType.UInt32;
            else if (property.Value is Single)
                dataType = DescriptorEntryDataType.Single;
            else if (property.Value is Double)
                dataType = DescriptorEntryDataType.Double;
            else
                throw new ArgumentException("Type not supported".Localize());

            return dataType;
        }

        /// <summary>
        /// Byte widths used by the bounds checks in GetEntityProperty; Void, String and unknown
        /// formats count as 0, so they add nothing to the required length.
        /// </summary>
        static int GetDescriptorEntryDataSize(DescriptorEntryDataType dataType)
        {
            int dataSize;

            switch(dataType)
            {
			case DescriptorEntryDataType.Void:
				dataSize = 0;
				break;
			case DescriptorEntryDataType.String:
				dataSize = 0;
				break;
			case DescriptorEntryDataType.SByte:
				dataSize = 1;
				break;
			case DescriptorEntryDataType.Byte:
				dataSize = 1;
				break;
			case DescriptorEntryDataType.Int16:
				dataSize = 2;
				break;
			case DescriptorEntryDataType.UInt16:
				dataSize = 2;
				break;
			case DescriptorEntryDataType.Int32:
				dataSize = 4;
				break;
			case DescriptorEntryDataType.UInt32:
				dataSize = 4;
				break;
			case DescriptorEntryDataType.Single:
				dataSize = 4;
				break;
			case DescriptorEntryDataType.Double:
				dataSize = 8;
				break;
			default:
				dataSize = 0;
				break;
            }

            return dataSize;
        }

        /// <summary>
        /// Returns 0 when the name is not a "[D:..:..]" name or its second part does not parse as a
        /// number in 0..65535, so a failure and a real ID of 0 look the same.
        /// </summary>
        public static UInt16 GetDescriptorId(Property entityProperty)
        {
            var subStrings = ExtractSubStrings(entityProperty);

            if (subStrings == null)
                return 0;

            UInt16 descriptorId = 0;

            try
            {
                descriptorId = Convert.ToUInt16(subStrings[1]);
            }
            catch (FormatException)
            { }
            catch (OverflowException)
            { }

            return descriptorId;
        }

        /// <summary>
        /// Same parsing as GetDescriptorId but for the third part, limited to 0..255; "[D:258:300]"
        /// yields 0 through the OverflowException.
        /// </summary>
        public static byte GetEntryNumber(Property entityProperty)
        {
            var subStrings = ExtractSubStrings(entityProperty);

            if (subStrings == null)
                return 0;

            byte entryNumber = 0;

            try
            {
                entryNumber = Convert.ToByte(subStrings[2]);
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

            // Seven characters is the shortest name that can match, as in "[D:1:2]".
            if (propertyNameChars.Length < 7)
                return null;

            if (propertyNameChars[0] != '[' ||
                propertyNameChars[1] != 'D' ||
                propertyNameChars[2] != ':' ||
                propertyNameChars[propertyNameChars.Length - 1] != ']')
                return null;

            // Exactly two colons make Split below return three parts, so the callers' indexes 1
            // and 2 are in range; "[D:ab:5]" passes here and then gives 0 through a
            // FormatException.
            if (propertyNameChars.Count(c => c == ':') != 2)
                return null;

            // Brackets are dropped before splitting: "[D:258:5]" becomes "D:258:5" and then {"D",
            // "258", "5"}.
            var s = new string(propertyNameChars, 1, propertyNameChars.Length - 2);

            return s.Split(':');
        }
    }
}
