/*
 * Registers the OFR A10c MCS722 device, which reports itself as A10c and parallel and leaves all
 * child creation to CreateChildComponentsInternal.
 */
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    /// <inheritdoc />
    /// <summary>
    /// This device implements the OFR A10C-MCS722(QTH)
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.A10c.MCS722", "Spectrometer.OFR A8|A10.OFR A10c MCS722")]
    public class OfrA10cMcs722Device : A10cDeviceBase
    {
        /// <inheritdoc />
        public override bool IsA10c => true;

        /// <inheritdoc />
        public override bool IsParallel => true;

        /// <inheritdoc />
        public override void CreateChildComponents()
        {
            // Passes VisSingleBeam and VisDoubleBeam with false; the MCS732 device passes the
            // VisNir counterparts with true.
            CreateChildComponentsInternal(ModulesDescriptorType.VisSingleBeam, ModulesDescriptorType.VisDoubleBeam, false);
        }
    }
}
