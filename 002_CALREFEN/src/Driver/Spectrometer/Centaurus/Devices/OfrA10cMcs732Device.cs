/*
 * Registers the OFR A10c MCS732 device, which reports itself as A10c and parallel and leaves all
 * child creation to CreateChildComponentsInternal.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.MeasurementUnits;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    /// <inheritdoc />
    /// <summary>
    /// This device implements the OFR A10C-MCS732(QTH)+(LED)
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.A10c.MCS732", "Spectrometer.OFR A8|A10.OFR A10c MCS732")]
    public class OfrA10cMcs732Device : A10cDeviceBase
    {
        /// <inheritdoc />
        public override bool IsA10c => true;

        /// <inheritdoc />
        public override bool IsParallel => true;

        /// <inheritdoc />
        public override void CreateChildComponents()
        {
            // Passes the VisNir single- and double-beam descriptors with true, where the MCS722
            // device passes the Vis descriptors with false.
            CreateChildComponentsInternal(ModulesDescriptorType.VisNirSingleBeam, ModulesDescriptorType.VisNirDoubleBeam, true); 
        }
    }
}
