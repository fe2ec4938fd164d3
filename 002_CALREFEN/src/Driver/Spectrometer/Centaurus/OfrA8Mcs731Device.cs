/*
 * Declares the A8 MCS731 device and builds its children through the shared A8 base routine with
 * VIS/NIR single-beam and double-beam layouts.
 */
namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    using CALREFEN.Composables;

    /// <summary>
    /// Device A8MCS731 consists of 1 VIS- and 1 NIR-Detector
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.A8.MCS731", "Spectrometer.OFR A8|A10.OFR A8 MCS731")]
    public class OfrA8Mcs731Device : A8DeviceBase
    {
        /// <inheritdoc/>
        public override void CreateChildComponents()
        {
            // Passes true as the third argument where the MCS721 device passes false.
            CreateChildComponentsInternal(ModulesDescriptorType.VisNirSingleBeam, ModulesDescriptorType.VisNirDoubleBeam, true);
        }
    }
}
