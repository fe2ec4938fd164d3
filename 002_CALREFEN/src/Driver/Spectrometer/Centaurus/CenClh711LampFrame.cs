/*
 * Registers the CLH 711 lamp frame as a composable spectrometer frame built on the lamp frame,
 * keeping its logical address offset.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.SpectrometerFrame, "Cen Clh711 Frame", "CLH 711")]
    public class CenClh711LampFrame : CenLampFrame
    {
        /// <summary>
        /// The logical address is fixed at 2: the property is read-only, and its combobox offers
        /// only that value.
        /// </summary>
        [Property("logicalAddress", "Logical address", "Hardware Reference", "Logical address of frame",
            2u, IsReadonly = true, IsVisible = true, EditorType = EditorType.UInt32Combobox,
            AvailableValues = new object[] { 2u })]
        public override uint LogicalAddress { get; set; }
    }
}
