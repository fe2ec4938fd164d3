/*
 * Builds the MCS731 tree with a transmission unit and a VIS-NIR single-beam module layout, using
 * the same creation flags as MCS721. It uses 2500 ms shutter times in both directions and a
 * critical integration time of 120 instead of 60. The device timing properties are assigned before
 * the unit limits here, and no dark-level percentage is set.
 */
using System.Linq;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer.Centaurus.Core;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    /// <summary>
    /// Device composable for the MCS731.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.MCS7xx.MCS731")]
    public class Mcs731Type : CentaurusDeviceBaseEthernet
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

            // Meas Units
            PopulateMeasurementUnit(this, ModulesDescriptorType.VisNirSingleBeam, creationFlags);
            // The shutter takes 2500 ms both to switch on and to switch off, compared with 1000 ms
            // each way for MCS721.
            LampShutterSwitchingTimeMs = 2500;
            LampShutterSwitchingOffTimeMs = 2500;
            StreamIsAcceleratedByHw = true;
            measUnit.DeltaTemperatureInGrad = 2.0;
            // The integration limit is 120, twice the 60 used by the VIS-only types.
            measUnit.CriticalIntegrationTime = 120;
            // 86400 seconds is one day for the internal reference; below, 18000 seconds is five
            // hours for the external one.
            measUnit.MaxRefreshTimeInSecondsForInternalReference = 60 * 60 * 24;
            measUnit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior
                .OnExternalMaximumMeasurement;
            measUnit.MaxRefreshTimeInSecondsForExternalReference = 60 * 60 * 5;
            measUnit.CriticalNettoSignalInInterpolRangeLevelPercent = 0.5;
            DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.Open;
            // This expects population to have created a continuous lamp under measUnit, and only
            // the first one found is flagged.
            measUnit.FindChildComponentsOfTypeRecursive<SpectralContinuousLampBase>().FirstOrDefault()
                    .InitOpensMeasuringbeam = true;
            LampTypeContinousCen = SpectralContinuousLampBase.LampTypeContinousCen.Unspecified;
            ActivateModuleTemperatureAsNumericalChannel();
        }
        
        #region Ctor

        #endregion //Ctor
    } // class Mcs731Type
} //  namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
