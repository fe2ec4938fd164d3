/*
 * Registers two composable OFR A10 device types, MCS721 and MCS731. Both use the shared
 * A10DeviceBase child builder and differ only in the module descriptor pair they pass to it: VIS
 * single/double beam for MCS721, VIS-NIR single/double beam for MCS731.
 */
namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    using CALREFEN.Composables;

    [ComposableType(ComposableKind.Device, "Spectrometer.A10.MCS721", "Spectrometer.OFR A8|A10.OFR A10 MCS721")]
    public class OfrA10Mcs721Device : A10DeviceBase
    {

        public override void CreateChildComponents()
        {
            this.CreateChildComponentsInternal(ModulesDescriptorType.VisSingleBeam, ModulesDescriptorType.VisDoubleBeam, false);
        }
    }

    [ComposableType(ComposableKind.Device, "Spectrometer.A10.MCS731", "Spectrometer.OFR A8|A10.OFR A10 MCS731")]
    public class OfrA10Mcs731Device : A10DeviceBase
    {
        public override void CreateChildComponents()
        {
            this.CreateChildComponentsInternal(ModulesDescriptorType.VisNirSingleBeam, ModulesDescriptorType.VisNirDoubleBeam, false);
        }
    }
}
