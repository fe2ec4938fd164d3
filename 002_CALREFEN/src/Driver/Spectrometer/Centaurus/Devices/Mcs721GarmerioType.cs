/*
 * Configures an Ethernet Centaurus device as a single transmission measurement unit. The
 * constructor only chains to the base class, so all structure appears when CreateChildComponents
 * runs. That method links a new unit to the device and populates the device through the shared
 * helper with a fixed flag set. It then sets integration-time checking, reference refresh limits,
 * dark and signal thresholds, shutter timing, stream acceleration, beam state and lamp behaviour.
 */
using CALREFEN.Composables;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using System.Linq;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    /// <summary>
    /// McsType based on the mesurement unit of the GarmeRio.
    /// </summary>
    [ComposableType(
        ComposableKind.Device,
        "Spectrometer.Garmerio.MCS721 for GARMERIO",
        "Spectrometer.PelbeVel.MCS721TP",
        CompatibleNames = new[] {
            "Spectrometer.Garmerio.MCS721 for GARMERIO",
            "Spectrometer.PelbeVel.MCS721 for PelbeVel" }
        )]
    public class Mcs721GarmerioType : CentaurusDeviceBaseEthernet
    {
        #region Construction

        public override void CreateChildComponents()
        {
            // The unit is linked to this device before population, so PopulateMeasurementUnit can
            // attach its modules under it.
            var measurementUnit = new MeasurementUnits.GarmerioTransmissionMeasurementUnit();
            AddLink(measurementUnit);            
            var flags = new CentaurusCreationFlags
            {
                InternalMaximumReferenceSupport = false, //Only by certificates
                IsTransmission = true,
                SupportsExternLamp = false,
                ConnectionType = ConnectionType,
                TiltMirror = false,
                IsGarmerioSS = true,
                HasOssMotor = false,
                IsLampAlwaysOn = false,
                ForcedDioLength = 8u,
                Mcs732 = false,
                HasA10 = false,
                IsCombinedMuxLamp = false, 
                UseLedOfCombinedMuxLamp = false,
                SeparateDioBoard = true,
            };
            
            // Called with this device itself, unlike the CLH711 type, which populates a separate
            // sub-device for each profile.
            PopulateMeasurementUnit(this, ModulesDescriptorType.VisSingleBeam, flags);

            measurementUnit.VerifyIntegrationTime = true;
            // Integration-time verification is on, with a critical integration time of 60.
            measurementUnit.CriticalIntegrationTime = 60;
            measurementUnit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.OnExternalMaximumMeasurement;
            measurementUnit.MaxRefreshTimeInSecondsForExternalReference = 5 * 3600; //Data of certificates valid no longer that 5 hours 
            measurementUnit.CriticalDarkLevelPercent = 5.0;
            measurementUnit.CriticalNettoSignalInInterpolRangeLevelPercent = 0.5;
            LampShutterSwitchingTimeMs = 1000;
            LampShutterSwitchingOffTimeMs = 1000;
            StreamIsAcceleratedByHw = true;
            // The internal reference refresh limit is 24 * 3600 = 86400 seconds, compared with 5 *
            // 3600 = 18000 seconds for external references.
            measurementUnit.MaxRefreshTimeInSecondsForInternalReference = 24*3600;
            measurementUnit.DeltaTemperatureInGrad = 2.0;
            DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.Opened;
            // The lamp is looked up only after population and takes the first continuous lamp
            // found at any depth under the unit. It is dereferenced directly, so population has to
            // have created one.
            var lamp = measurementUnit.FindChildComponentsOfTypeRecursive<SpectralContinuousLampBase>()
                .FirstOrDefault();
            lamp.InitOpensMeasuringbeam = true;
            // Sets the device-level continuous lamp type to Unspecified after the unit's lamp has
            // been configured.
            LampTypeContinousCen = SpectralContinuousLampBase.LampTypeContinousCen.Unspecified;
            // Runs last, once modules exist, so module temperatures can be exposed as a numerical
            // channel.
            ActivateModuleTemperatureAsNumericalChannel();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Mcs721GarmerioType()
            : base()
        {
        }
        #endregion
    }
}
