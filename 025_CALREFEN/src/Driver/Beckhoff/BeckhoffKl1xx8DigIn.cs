/*
 * Reads one byte from a digital input clamp through the first linked buslink and exposes
 * BitArrayLength of its bits as a digital value. PostSubcomponentsInit builds the attributes for
 * clamp Clamp, port 1, and checks the clamp type the buslink reports; reads use those attributes.
 * AdvertiseAndCheckInternal rejects a second clamp object with the same number on the same
 * buslink.
 */
using System;
using System.Linq;
using System.ServiceModel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Beckhoff
{
	[ComposableType(ComposableKind.DataPoint, @"BeckhoffKl1408DigIn",  "BeckhoffKl1xxxDigIn")]
	// ReSharper disable once InconsistentNaming
	public class BeckhoffKl1xx8DigIn : DigitalInputChannelBase, IBeckhoffClamp
	{
		public override string GenericRootName
		{
			get { return "KL1xxx"; }
		}

		public IBuslink Buslink { get { return Buslinks.FirstOrDefault(); } }
		public BeckhoffClampConfig BeckhoffClampConfig
		{
			get
			{
				// Built afresh on each access: one port with one data byte at offset 0, direction
				// Input, so 1 input byte and 0 output bytes.
				return new BeckhoffClampConfig(BusChannelType.DigitalClamp, Clamp, 1, 0, 1, BusDirection.Input);
			}
		}

		private BuslinkObjectAttributes _buslinkObject;

		[Property(@"Clamp", @"Beckhoff_Clamp", @"Hardware Reference", @"Beckhoff_Clamp_Description", 1u, 1u, 8u*8u)]
		public uint Clamp { get; set; }

		[ComposableLink(ComposableKind.Driver, new[] { @"BeckhoffBuslinkInterface", @"BeckhoffEtherCATInterface", @"BeckhoffAmsLink", @"BeckhoffBk9000Type" })]
		public IComposableCollection<IBuslink> Buslinks { get; set; }

		/// <summary>
		/// Shown read-only and not persisted; it also serves as the Length reported to the base
		/// class.
		/// </summary>
		[Property(@"bitarraylength", @"No. Of Bits", @"Hardware Reference", @"Number of bits exposed", 8u,  IsReadonly = true, IsPersisted = false,AvailableValues = new object[]{1u,2u,4u,8u},EditorType = EditorType.Options )]
		public uint BitArrayLength { get; set; }

		public override bool PostSubcomponentsInit()
		{
			bool success = base.PostSubcomponentsInit();
			if (success)
			{
				_buslinkObject = new BeckhoffBuslinkObjectAttributes
				{
					ClampNumber = Clamp,
					Direction = BusDirection.Input,
					ObjectType = BusChannelType.DigitalClamp,
					PortNumber = 1
				};
				BusChannelType busChannelType;
				BusDirection direction;
				// Init fails, and throws below, when the buslink cannot report the clamp type; a
				// reported type with either part Undefined is accepted, any type other than
				// digital input is rejected.
				success = Buslink.GetClampType((ushort)Clamp, out busChannelType, out direction);
				if (success && direction != BusDirection.Undefined && busChannelType != BusChannelType.Undefined &&
					(direction != BusDirection.Input || busChannelType != BusChannelType.DigitalClamp))
				{
					throw new ComposableException(UniqueID, "Type of clamp does not match", Name);
				}
			}
			else
			{
				_buslinkObject = null;
			}
			IsInitialized = success;
			if (!success)
			{
				throw new NotInitializedException(UniqueID, "Error accessing digital input channel".Localize(), Name);
			}
			return true;
		}

		protected override DigitalChannelData OnReading()
		{
			var result = Buslink.ReadProcessData(_buslinkObject);
			if (result == null || result.Length == 0)
			{
				throw new System.ServiceModel.CommunicationException("Can not read data from bus coupler");
			}
			// Only the first byte is used, so at most eight bits reach the converter; an empty or
			// null read throws CommunicationException.
			return new DigitalChannelData(UniqueID, Name, DateTime.Now, new DigitalArgument(DigitalArgument.ConvertUIntToBoolArray(result[0], (int)BitArrayLength)));
		}

		public override int Length
		{
			get { return (int) BitArrayLength; }
		}

		protected override void AdvertiseAndCheckInternal(IComposable composable)
		{
			var otherClamp = composable as IBeckhoffClamp;
			if (otherClamp == null)
			{
				return;
			}
			// Clamps clash only when they share the buslink instance and clamp number and both
			// parent devices are enabled; direction is not compared, so any IBeckhoffClamp on that
			// number counts.
			if (Buslink == otherClamp.Buslink && Clamp == otherClamp.Clamp && IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
			{
				throw new DuplicateObjectException(UniqueID, composable.UniqueID, "Same clamp number", Name, composable.Name);
			}
		}
	}
}
