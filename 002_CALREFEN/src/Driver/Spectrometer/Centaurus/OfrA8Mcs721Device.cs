/*
 * Declares the A8 MCS721 device and builds its children through the shared A8 base routine with
 * VIS single-beam and double-beam layouts.
 */
namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    using CALREFEN.Composables;

    /// <summary>
    /// Device A8MCS721 consists of 1 VIS-Detector
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.A8.MCS721", "Spectrometer.OFR A8|A10.OFR A8 MCS721")]
    public class OfrA8Mcs721Device : A8DeviceBase
    {
        /// <inheritdoc/>
        public override void CreateChildComponents()
        {
            // Passes false as the third argument where the MCS731 device passes true.
            CreateChildComponentsInternal(ModulesDescriptorType.VisSingleBeam, ModulesDescriptorType.VisDoubleBeam, false);
        }
    }
}
