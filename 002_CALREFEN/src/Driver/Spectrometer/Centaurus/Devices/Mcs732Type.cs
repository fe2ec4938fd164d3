/*
 * Builds the MCS732 tree with a reflection unit and a VIS-NIR double-beam module layout. It is the
 * only type here that sets the Mcs732 creation flag. The limits follow MCS722 except for an
 * integration time of 120, and the shutter takes 2500 ms both ways.
 */
using System.Linq;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer.Centaurus.Core;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    /// <summary>
    /// Device composable for the MCS732.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.MCS7xx.MCS732")]
    public class Mcs732Type : CentaurusDeviceBaseEthernet
    {
        public override void CreateChildComponents()
        {
            var measUnit = new Driver.MeasurementUnits.ReflectionMeasurementUnit();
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
                Mcs732 = true,
                HasA10 = false,
                IsCombinedMuxLamp=false,
                UseLedOfCombinedMuxLamp=false,
                SeparateDioBoard = true
                
            };

            // Meas Units
            
            PopulateMeasurementUnit(this, ModulesDescriptorType.VisNirDoubleBeam, creationFlags);
            
            // The integration limit is 120, as in MCS731; no dark-level percentage is set on this
            // unit.
            measUnit.CriticalIntegrationTime = 120;
            measUnit.CriticalNettoSignalInInterpolRangeLevelPercent = 0.5;
            // As with the other reflection types, dark is taken on the external minimum
            // measurement.
            measUnit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior
                .OnExternalMinimumMeasurement;
            LampShutterSwitchingTimeMs = 2500;
            LampShutterSwitchingOffTimeMs = 2500;
            StreamIsAcceleratedByHw = true;
            DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.Open;
            // The first continuous lamp under measUnit, which must exist after population, opens
            // the measuring beam on init.
            measUnit.FindChildComponentsOfTypeRecursive<SpectralContinuousLampBase>().FirstOrDefault()
                    .InitOpensMeasuringbeam = true;
            LampTypeContinousCen = SpectralContinuousLampBase.LampTypeContinousCen.Unspecified;
            ActivateModuleTemperatureAsNumericalChannel();
        }

        #region Ctor

        #endregion //Ctor
    } // class Mcs732Type
} //  namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
