/*
 * Registers the revolver multiplexer frame as a composable spectrometer frame type, overriding the
 * logical address offset so it defaults to 211 and is hidden.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.SpectrometerFrame, "Cen Revolver Frame")]
    public class CenRevolverMultiplexerFrame : CenFrameBase
    {
        [Property("logicalAddressOffset", "Logical Address Offset", "Hardware Reference",
            "Offset for logical address of frame", 211u, IsVisible = false)]
        public override uint LogicalAddressOffset { get; set; }
    }
}
