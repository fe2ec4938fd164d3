using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.MeasurementUnits;
using System.Linq;

namespace CALREFEN.Driver.MCS600.Devices
{
    /// <summary>
    /// Represents an MCS600 with a specific channel assignment.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.MCS600.MCS600 DB woS", "Spectrometer.MCS6xx Transmission.Double beam with CLH 606 / SVS 600")]
    public class Mcs621DoubleBeamDevice_WithoutShutter : Mcs621DoubleBeamDevice
    {
        /// <inheritdoc/>
        public override void CreateChildComponents()
        {
            var device = new TransmissionMeasurementUnit();

            // Centaurus MCS 6xx double beam
            ((IComposable)this).AddLink(device);
            // The fifth flag is false here, unlike the shuttered double beam, which matches the
            // lamp without a shutter.
            CreateChildren(this, device, ModulesDescriptorType.Mcs6xxDoubleBeam, false, false, false, _isTransmission, false, false, false, true, true, false);
            device.VerifyIntegrationTime = false;
            device.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.MeasureDarkAfterMeasuringExternalReferences; //On MCS600 the time to measure dark is only about 1 second and can be neglected, as the measurements in external reference mode take much longer than SMPL or REF integrations.
            DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.On;
            device.FindChildComponentsOfTypeRecursive<SpectralContinuousLampBase>().FirstOrDefault().InitOpensMeasuringbeam = true;

            //Reduce switching times
            LampShutterSwitchingTimeMs = 2500;
            LampShutterSwitchingOffTimeMs = 2500;

            // Sample in slot 0 and bypass in slot 1, both on module 0.
            SlotIndexSampleA = 0;
            ModuleIndexSampleA = 0;

            SlotIndexBypassA = 1;
            ModuleIndexBypassA = 0;
        }
    }
}
