/*
 * Exposes a numerical output value that is written as a four-byte float into the process image of
 * the first linked bus coupler. PreSubcomponentsInit reserves the output bytes at ByteOffset,
 * PostSubcomponentsInit then asks the same coupler for the attributes of that registration, and
 * OnWriting sends each value through them, so both init steps must run in that order before any
 * write. Reads never touch the bus; they return the value last written.
 */
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using System;
using System.Diagnostics.CodeAnalysis;

using CALREFEN.Common.Extensions;
using CALREFEN.Common.Data;
namespace CALREFEN.Driver.Beckhoff
{
	[ComposableType(ComposableKind.DataPoint, @"BeckhoffBuslinkAnalogOutPort", @"Numerical Output Channel (Buslink)")]
	public class BeckhoffBuslinkNumericalOutputChannel : NumericalOutputChannelBase
	{
		/// <summary>
		/// Matches the four bytes that BitConverter.GetBytes produces for the float written in
		/// OnWriting.
		/// </summary>
		private const int MessageSize = 4;

		public override string GenericRootName
		{
			get { return "Buslink NO"; }
		}

		[ComposableLink(ComposableKind.Driver, new[] { @"BeckhoffBuslinkInterface", @"SimBeckhoffBuslinkInterface", @"BeckhoffEtherCATInterface" })]
		public IComposableCollection<IBuslink> BusCouplers { get; set; }

		[Property(@"BusLinkByteOffset", @"Byte Offset", @"Hardware Reference", @"BusLinkByteOffset_Description", 0, 0, 59)]
		public virtual uint ByteOffset { get; set; }

		public override NumericalMeasurementType MeasurementType { get; set; }

		private IBuslinkObjectAttributes _buslinkObject;
		private double _valueCurrent;


		public override void PreSubcomponentsInit()
		{
			_buslinkObject = null;
			MeasurementType = NumericalMeasurementType.Undefined;
			// With no linked coupler, FirstOrDefault yields null and the registration is skipped;
			// PostSubcomponentsInit then throws because no attributes can be found.
			BusCouplers.FirstOrDefault()?.RegisterForDataExchange(this, ByteOffset,MessageSize, BusDirection.Output);
		}

		public override bool PostSubcomponentsInit()
		{
			bool success = base.PostSubcomponentsInit();
			if (success)
			{
				var buslink = BusCouplers.FirstOrDefault();
				_buslinkObject = buslink?.GetReadWriteOperationAttributes(BusDirection.Output, this);
				if (_buslinkObject == null)
				{
					throw new ComposableException(UniqueID, "Did not find any configured profibus or EtherCAT output", Name);
				}
			}
			IsInitialized = success;
			if (!success)
			{
				throw new NotInitializedException(UniqueID, "Error accessing analog output channel".Localize(), Name);
			}
			return true;
		}

		protected override NumericalChannelData OnReading()
		{
			if (!IsInitialized)
			{
				throw new NotInitializedException(UniqueID, "", Name);
			}
			// Reports the last value passed to OnWriting, kept as a double, not a value read back
			// from the bus; before any write this is 0.
			return new NumericalChannelData(UniqueID, Name, MeasurementType, DateTime.Now, _valueCurrent);
		}

		protected override void OnWriting(double data)
		{
			if (!IsInitialized)
			{
				throw new NotInitializedException(UniqueID, "", Name);
			}
			_valueCurrent = data;
            byte[] bytes = BitConverter.GetBytes((float)_valueCurrent);
			BusCouplers[0].WriteProcessData(_buslinkObject, bytes);
		}

	   

		
	}
}
