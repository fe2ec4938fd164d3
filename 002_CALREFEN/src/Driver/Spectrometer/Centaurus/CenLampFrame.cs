/*
 * Registers the lamp frame as a composable spectrometer frame type, overriding the logical address
 * offset so it defaults to 191 and is hidden from editing.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.SpectrometerFrame, "Cen Lamp Frame")]
    public class CenLampFrame : CenFrameBase
    {
        [Property("logicalAddressOffset", "Logical Address Offset", "Hardware Reference",
            "Offset for logical address of frame", 191u, IsVisible = false)]
        public override uint LogicalAddressOffset { get; set; }
    }
}
