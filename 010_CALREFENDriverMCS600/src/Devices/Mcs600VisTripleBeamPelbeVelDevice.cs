/*
 * Builds one Garmerio reflection-transmission measurement unit on the dual VIS module descriptor.
 * It then sets the device's beam state, lamp timing and lamp type, and the unit's reference,
 * integration-time and dark settings. These settings are written after CreateChildren, so they are
 * the values left once this method returns.
 */
using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Extensions;

namespace CALREFEN.Driver.MCS600.Devices
{
    /// <summary>
    /// Garmerio rack with one combined reflection-transmission unit on a dual VIS descriptor,
    /// without the per-line sharing used by the web devices.
    /// </summary>
    [ComposableType(ComposableKind.Device,
        "Spectrometer.PelbeVel.MCS600 Rack VIS TB",
        "Spectrometer.PelbeVel.MCS600 Rack VIS TB")]
    public class Mcs600VisTripleBeamPelbeVelDevice : Mcs600DeviceBase
    {
        public override void CreateChildComponents()
        {
            var mu = new GarmerioReflectionTransmissionMeasurementUnit();
            AddLink(mu);
            CreateChildren(this, mu, ModulesDescriptorType.GarmerioDualVIS,
                false, false, false, false, false, false, false, true, true, false);

            DefaultMeasuringBeamState = MeasuringBeamState.Sample;
            LampShutterSwitchingTimeMs = 2500;
            // Switching on waits 2500 ms but switching off only 1000 ms, unlike the wide-range
            // devices, which use 2500 ms for both.
            LampShutterSwitchingOffTimeMs = 1000;

            // The internal reference is measured automatically and the external one is not. The
            // integration time comes from the external reference rather than a manual value for
            // sample measurements.
            mu.AutomaticExternalReferenceMeasurement = false;
            mu.AutomaticInternalReferenceMeasurement = true;
            mu.SampleMeasurementUseManualIntegrationTime = false;
            mu.DetermineIntegrationTimeOnExternalReference = true;
            mu.CriticalIntegrationTime = 90.0;
            mu.CriticalNettoSignalInInterpolRangeLevelPercent = 0.5;
            mu.CriticalDarkLevelPercent = 5.0;
            // On external reference the dark is set to zero, as in the reflection wide-range
            // device.
            mu.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.SetDarkOnZero;

            LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.DualBeam;
            mu.BehaviourMappingSetDontMeasure(SpectralOperationBehavior.All, SpectralMeasurementChannelType.Unspecified, true);

        }
         
    }
}
