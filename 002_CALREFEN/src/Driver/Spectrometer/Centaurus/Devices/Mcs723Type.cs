/*
 * Builds the MCS723 tree with a triple-beam standard unit and a VIS triple-beam module layout,
 * using the same creation flags as MCS722. After population, the same limits, shutter timings and
 * lamp setup are applied. The last step then adds a behavior mapping on the unit so the DIO
 * channel is not measured during the reflection-reference operation. That mapping runs after
 * population, so it applies to the channels population produced.
 */
using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer.Centaurus.Core;
using CALREFEN.Extensions;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    /// <summary>
    /// Device composable for the MCS723.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.MCS7xx.MCS723")]
    public class Mcs723Type : CentaurusDeviceBaseEthernet
    {
        
        public override void CreateChildComponents()
        {
            var measUnit = new Driver.MeasurementUnits.TripleBeamStandardUnit();
            AddLink(measUnit);
            // insert components
            var creationFlags = new CentaurusCreationFlags()
            {
                InternalMaximumReferenceSupport = false,
                IsTransmission = false,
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
            PopulateMeasurementUnit(this, ModulesDescriptorType.VisTripleBeam,creationFlags);
            // The limits match MCS722: integration time 60, net signal in the interpolation range
            // 0.5 percent, dark level 5 percent.
            measUnit.CriticalIntegrationTime = 60;
            measUnit.CriticalNettoSignalInInterpolRangeLevelPercent = 0.5;
            measUnit.CriticalDarkLevelPercent = 5.0;
            measUnit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior
                .OnExternalMinimumMeasurement;
            
            // As in MCS722, the shutter takes 2500 ms to switch on and 1000 ms to switch off.
            LampShutterSwitchingTimeMs = 2500;
            LampShutterSwitchingOffTimeMs = 1000;
            StreamIsAcceleratedByHw = true;
            DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.Open;
            // The chain flags the first continuous lamp under measUnit and expects one to exist
            // after population.
            measUnit.FindChildComponentsOfTypeRecursive<SpectralContinuousLampBase>().FirstOrDefault()
                    .InitOpensMeasuringbeam = true;
            LampTypeContinousCen = SpectralContinuousLampBase.LampTypeContinousCen.Unspecified;
            ActivateModuleTemperatureAsNumericalChannel();

            // hint DIO Module reflection is connected to Reference Intensity input here
            measUnit.BehaviourMappingSetDontMeasure(SpectralOperationBehavior.MeasureReflectionReference,
                SpectralMeasurementChannelType.Dio, true);
        }

        #region Ctor

        #endregion //Ctor
    } // class Mcs723Type
} //  namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
