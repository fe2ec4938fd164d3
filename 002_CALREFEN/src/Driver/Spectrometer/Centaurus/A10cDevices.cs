/*
 * Registers the A10c variants of the MCS721 and MCS731 devices. Like the A10 types, each builds
 * its children from the VIS or VIS-NIR single/double-beam descriptor pair, and each overrides
 * IsA10c to return true.
 */
namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    using CALREFEN.Composables;

    [ComposableType(ComposableKind.Device, "Spectrometer.A10c.MCS721", "Spectrometer.OFR A8|A10.OFR A10c MCS721")]
    public class OfrA10cMcs721Device : A10cDeviceBase
    {
        /// <summary>
        /// Base code can branch on this flag; the A8 mirror routines, for example, pass IsA10c on
        /// when they read stored increments and write result files.
        /// </summary>
        public override bool IsA10c
        {
            get { return true; }
        }

        public override void CreateChildComponents()
        {
            this.CreateChildComponentsInternal(ModulesDescriptorType.VisSingleBeam, ModulesDescriptorType.VisDoubleBeam,
                false);
        }
    }

    [ComposableType(ComposableKind.Device, "Spectrometer.A10c.MCS731", "Spectrometer.OFR A8|A10.OFR A10c MCS731")]
    public class OfrA10cMcs731Device : A10cDeviceBase
    {
        public override bool IsA10c
        {
            get { return true; }
        }

        public override void CreateChildComponents()
        {
            this.CreateChildComponentsInternal(ModulesDescriptorType.VisNirSingleBeam,
                ModulesDescriptorType.VisNirDoubleBeam, false);
        }
    }
}
