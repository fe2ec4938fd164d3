/*
 * Configures a group of numerical input channels read from tags. Multiplicity sets how many
 * runtimes, one per channel, it creates. Channel numbers run on across all functions of this type
 * in configuration order.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Toolkit.Interfaces;

namespace CALREFEN.Toolkit.Composables
{
	[ComposableType (ComposableKind.NumericalInputChannelTagMappedIOFunction, displayName: "NumericalInputChannelTagMappedIOFunction")]
	public class NumericalInputChannelTagMappedIOFunction : TagMappedIOFunctionBase, IDynamicMeasurementChannelProvider<INumericalInputChannel>
	{
		[Property ("Multiplicity",
			displayName: "Channel_Multiplicity_Name",
			category: "General",
			description: "Channel_Multiplicity_Description",
			DefaultValue = 1,
			MinValue = 1,
			MaxValue = 100,
			SortOrder = 2)]
		public int Multiplicity { get; set; }

		/// <summary>
		/// Exposes whichever runtimes were created as the channels.
		/// </summary>
		public INumericalInputChannel [] GetDynamicChannels (object context = null) => Runtimes.OfType<INumericalInputChannel>().ToArray();

		protected override IEnumerable<TagMappedIOFunctionRuntimeBase> CreateRuntimes (TagMappedIOFunctionInitializationContext context)
		{
			var functions = context.Configuration.Functions.OfType<NumericalInputChannelTagMappedIOFunction> ();
			// Offset is the total Multiplicity of same-type functions listed before this one, e.g.
			// earlier functions with 2 and 3 channels give offset 5, so this function's first
			// channel becomes number 6.
			var offset = functions.TakeWhile (x => x != this).Sum (x => x.Multiplicity);
			return Enumerable.Range (0, Multiplicity).Select (index => new NumericalInputChannelTagMappedIOFunctionRuntime (this, index, offset));
		}
	}
}
