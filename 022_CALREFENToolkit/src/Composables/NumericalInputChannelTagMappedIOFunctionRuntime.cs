/*
 * Provides one scalar numerical input channel backed by a single double tag. Its tag name and
 * channel name both use a global 1-based number built from its index within the function plus the
 * function's offset. Read samples the tag and timestamps the value at the moment of reading.
 */
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Data;
using CALREFEN.Toolkit.Interfaces;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using CALREFEN.Common.Utility;

namespace CALREFEN.Toolkit.Composables
{
	internal class NumericalInputChannelTagMappedIOFunctionRuntime : TagMappedIOFunctionRuntimeBase, INumericalInputChannel
	{
		public NumericalInputChannelTagMappedIOFunctionRuntime (NumericalInputChannelTagMappedIOFunction function, int index, int offset)
		{
			Function = function;
			Index = index;
			Offset = offset;
			// Single channels keep the function name; otherwise, e.g. index 0 with offset 5 gives
			// "Name 6".
			Name = Function.Multiplicity == 1 ? Function.Name : FormattableString.Invariant ($"{Function.Name} {Index + offset + 1}");
		}

		public NumericalInputChannelTagMappedIOFunction Function { get; }
		public int Index { get; }
		public int Offset { get; }
		public NumericalMeasurementType MeasurementType => NumericalMeasurementType.None | NumericalMeasurementType.Scalar;
		public const string TagNameFormat = "Scalar[{0}]";
		private TagMappedCommunicationTag _tag;

		public NumericalChannelParameter GetNumericalChannelParameter ()
		{
			return new NumericalChannelParameter (Name, IsInitialized, true, false, MeasurementType);
		}

		public NumericalChannelData Read ()
		{
			// A missing tag or a value that is not a double reads as 0.0.
			double value = _tag?.Read () is double tagValue ? tagValue : 0.0;
			return new NumericalChannelData (Function.UniqueID, Name, MeasurementType, CalrefenDateTime.UtcNow, value);
		}

		IChannelData IMeasurementChannel.Read () => Read ();

		protected override void RegisterTags ()
		{
			// Index 0 with offset 5 registers "Scalar[6]", matching the channel name's number.
			var basePath = String.Format (CultureInfo.InvariantCulture, TagNameFormat, Index + Offset + 1);
			_tag = RegisterInputTag<double> (basePath);
		}
	}
}
