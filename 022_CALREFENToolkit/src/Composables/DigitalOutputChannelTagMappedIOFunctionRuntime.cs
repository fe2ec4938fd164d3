/*
 * Exposes a digital output channel as communication tags, either as one unsigned-integer tag or as
 * one boolean tag per bit. RegisterTags fixes the tag layout from the function's BitTags setting
 * and Length. Read and Write then use that same layout to move a bit pattern between
 * DigitalArgument and the tags. The bit-tag dictionary is only built by RegisterTags, so the
 * bit-tag cases of Read and Write need it to have run first.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Data;
using CALREFEN.Toolkit.Interfaces;
using System.Globalization;
using CALREFEN.Common.Utility;
using System;

namespace CALREFEN.Toolkit.Composables
{
	internal class DigitalOutputChannelTagMappedIOFunctionRuntime : TagMappedIOFunctionRuntimeBase, IDigitalOutputChannel
	{
		public DigitalOutputChannelTagMappedIOFunctionRuntime (DigitalOutputChannelTagMappedIOFunction function, int index, int offset)
		{
			Function = function;
			Index = index;
			Offset = offset;
			// A single channel keeps the function's name; otherwise a 1-based global number is
			// appended, e.g. name "Out", Multiplicity 3, index 1, offset 2 gives "Out 4".
			Name = Function.Multiplicity == 1 ? Function.Name : FormattableString.Invariant ($"{Function.Name} {Index + offset + 1}");
		}

		public DigitalOutputChannelTagMappedIOFunction Function { get; }
		public int Index { get; }
		public int Offset { get; }
		public bool CanRead { get => Function.CanRead; set {} }
		public int Length => Function.Length;
		public const string TagNameFormat = "Digital[{0}]";
		public const string BitNameFormat = "Bit{0}";
		private TagMappedCommunicationTag _tag;
		/// <summary>
		/// Keys are single-bit masks (1, 2, 4, ...) so a tag's key is both its bit position and its
		/// weight in the packed value.
		/// </summary>
		private Dictionary<uint, TagMappedCommunicationTag> _tags;
		public bool InvertForSwivel => false;
		public DigitalChannelParameter GetDigitalChannelParameter ()
		{
			return new DigitalChannelParameter (Name, UniqueID, IsInitialized, CanRead ? DigitalChannelType.ReadWrite : DigitalChannelType.WriteOnly, Length);
		}

		public DigitalChannelData Read ()
		{
			var measurementtime = CalrefenDateTime.UtcNow;
			DigitalArgument dCValue;
			switch (Function.BitTags) {
			case DigitalChannelBitTags.None:
				// A missing tag or a value that is not a uint reads as 0, i.e. every bit false.
				uint value = _tag?.Read () is uint tagValue ? tagValue : 0u;
				dCValue = new DigitalArgument (DigitalArgument.ConvertUIntToBoolArray (value, Function.Length));
				break;
			case DigitalChannelBitTags.ZeroBased:
			case DigitalChannelBitTags.OneBased:
				// Packs the bits by adding the mask of every tag reading true, e.g. Bit tags for
				// masks 1 and 4 true gives 5.
				value = (uint)_tags.Sum (x => (uint)(Equals (true, x.Value?.Read()) ? x.Key : 0));
				dCValue = new DigitalArgument (DigitalArgument.ConvertUIntToBoolArray (value, Function.Length));
				break;
			default:
				// An unrecognised BitTags setting reports all bits off.
				value = 0u;
				dCValue = new DigitalArgument (DigitalArgument.ConvertUIntToBoolArray (value, Function.Length));
				break;
			}
			return new DigitalChannelData (Function.UniqueID, Name, measurementtime, dCValue);
		}

		IChannelData IMeasurementChannel.Read () => Read ();

		public void Write (DigitalArgument values, Guid sourceID)
		{
			throw new NotImplementedException ();
		}

		public bool RegisterOutputBits (Guid sourceID, ByteBitMask usedBits)
		{
			throw new NotImplementedException ();
		}

		public void Write (DigitalArgument data)
		{
			var value = data.ConvertValueToUInt ();
			switch (Function.BitTags) {
			case DigitalChannelBitTags.None:
				_tag?.Write (value);
				break;
			case DigitalChannelBitTags.ZeroBased:
			case DigitalChannelBitTags.OneBased:
				// Each bit tag receives whether its mask bit is set, e.g. value 5 writes true to
				// masks 1 and 4 and false to mask 2.
				_tags.ForEach (x => x.Value?.Write ((value & x.Key) != 0));
				break;
			}
		}

		public void Write(object data)
		{
			// Any argument that is not a DigitalArgument makes the cast throw
			// InvalidCastException.
			Write((DigitalArgument)data);
		}

		protected override void RegisterTags ()
		{
			// Channels are numbered from 1 across all functions, so index 0 with offset 2 yields
			// "Digital[3]".
			var basePath = String.Format (CultureInfo.InvariantCulture, TagNameFormat, Index + Offset + 1);
			switch (Function.BitTags) {
			case DigitalChannelBitTags.None:
				_tag = RegisterOutputTag<uint> (basePath);
				break;
			case DigitalChannelBitTags.ZeroBased:
				var bits = Enumerable.Range (0, Function.Length);
				// C# masks a 32-bit shift count to five bits, so Length must stay at or below 32
				// or the masks repeat and ToDictionary throws on the duplicate key.
				_tags = bits.ToDictionary (x => 1u << x, x => RegisterOutputTag<bool> (basePath, String.Format (CultureInfo.InvariantCulture, BitNameFormat, x)));
				break;
			case DigitalChannelBitTags.OneBased:
				bits = Enumerable.Range (0, Function.Length);
				// Same masks as the zero-based case, but tag names start at Bit1, e.g. Length 3
				// gives Bit1, Bit2, Bit3 for masks 1, 2, 4.
				_tags = bits.ToDictionary (x => 1u << x, x => RegisterOutputTag<bool> (basePath, String.Format (CultureInfo.InvariantCulture, BitNameFormat, x + 1)));
				break;
			}
		}
	}
}
