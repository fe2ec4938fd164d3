/*
 * Builds the MCS721 component tree. A transmission measurement unit is linked to the device, and
 * PopulateMeasurementUnit fills the device for a VIS single-beam module layout from the creation
 * flags. The unit and the device are then tuned with limits, reference refresh intervals and lamp
 * shutter timings. The lamp lookup near the end runs only after population and searches below
 * measUnit.
 */
using System.Linq;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer.Centaurus.Core;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    
    /// <summary>
    /// Device composable for the MCS721; the sibling types in this folder differ mainly in unit
    /// type, module layout and timing values.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.MCS7xx.MCS721")]
    public class Mcs721Type : CentaurusDeviceBaseEthernet
    {
        public override void CreateChildComponents()
        {
            var measUnit = new Driver.MeasurementUnits.TransmissionMeasurementUnit();
            AddLink(measUnit);
            // insert components
            var creationFlags = new CentaurusCreationFlags()
            {
                InternalMaximumReferenceSupport = false,
                IsTransmission = true,
                SupportsExternLamp = false,
                ConnectionType = ConnectionType,

                TiltMirror = false,
                IsGarmerioSS = true,
                HasOssMotor = false,
                IsLampAlwaysOn = false,
                ForcedDioLength = 8,
                Mcs732 = false,
                HasA10 = false,
                IsCombinedMuxLamp=false,
                UseLedOfCombinedMuxLamp=false,
                SeparateDioBoard = true
                
            };

            // IsTransmission is true here, which matches the transmission unit linked above.
            PopulateMeasurementUnit(this, ModulesDescriptorType.VisSingleBeam, creationFlags);

            measUnit.DeltaTemperatureInGrad = 2.0;
            measUnit.CriticalIntegrationTime = 60;
            // 60 * 60 * 24 = 86400 seconds, one day, for the internal reference; the external
            // reference below gets 60 * 60 * 5 = 18000 seconds, five hours.
            measUnit.MaxRefreshTimeInSecondsForInternalReference = 60 * 60 * 24;
            measUnit.DarkOnExternalReferenceBehavior =
                DarkOnExternalReferenceBehavior.OnExternalMaximumMeasurement;
            measUnit.MaxRefreshTimeInSecondsForExternalReference = 60 * 60 * 5;
            measUnit.CriticalDarkLevelPercent = 5;
            measUnit.CriticalNettoSignalInInterpolRangeLevelPercent = 0.5;

            // The shutter switches in 1000 ms both on and off, whereas the other Ethernet MCS7xx
            // types here use 2500 ms to switch on.
            LampShutterSwitchingTimeMs = 1000;
            LampShutterSwitchingOffTimeMs = 1000;
            StreamIsAcceleratedByHw = true;
            DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.Open;
            // Only the first continuous lamp found anywhere under measUnit is set to open the
            // measuring beam on init, so population must have created at least one.
            measUnit.FindChildComponentsOfTypeRecursive<SpectralContinuousLampBase>().FirstOrDefault()
                    .InitOpensMeasuringbeam = true;
            LampTypeContinousCen = SpectralContinuousLampBase.LampTypeContinousCen.Unspecified;
            ActivateModuleTemperatureAsNumericalChannel();
        }

        #region Ctor

        #endregion //Ctor
    } // class Mcs721Type
} //  namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
