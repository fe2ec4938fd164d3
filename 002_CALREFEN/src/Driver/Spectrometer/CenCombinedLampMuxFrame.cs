/*
 * Registers a composable spectrometer frame that keeps the revolver multiplexer frame's behaviour
 * and overrides only its two hardware-reference properties, so that their composable metadata
 * applies: a hidden logical address offset and a logical address picked from a combo list.
 */
using CALREFEN.Driver.Spectrometer.Centaurus;
namespace CALREFEN.Driver.Spectrometer
{
	[Composables.ComposableType(Composables.ComposableKind.SpectrometerFrame, "Cen Combined LampMuxLed Frame")]
	public class CenCombinedLampMuxFrame : CenRevolverMultiplexerOssFrame
	{
		#region Properties
		#region pHARDWARE_REFERENCE
		[Composables.Property("logicalAddressOffset", "Logical Address Offset", "Hardware Reference", "Offset for logical address of frame", 0xD3U, IsVisible = false)]
		public override uint LogicalAddressOffset { get; set; }
		/// <summary>
		/// The editor offers only the logical addresses 1 to 5, and the default is 1.
		/// </summary>
		[Composables.Property("logicalAddress", "Logical address", "Hardware Reference", "FrameD4_Description", 1U, AvailableValues = new object[]
		{
			1U,
			2U,
			3U,
			4U,
			5U
		}, EditorType = CALREFEN.Common.Constants.EditorType.Combo)]
		public override uint LogicalAddress { get; set; }
		#endregion
		#endregion
	}
}
