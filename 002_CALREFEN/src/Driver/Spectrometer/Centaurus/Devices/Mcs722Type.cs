/*
 * Builds the MCS722 tree in the same sequence as MCS721, but with a reflection measurement unit
 * and a VIS double-beam module layout, and with IsTransmission false to match. Only the
 * integration, dark-level and net-signal limits are set on the unit, so its refresh intervals and
 * temperature delta stay as the unit has them.
 */
using System.Linq;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer.Centaurus.Core;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    
    /// <summary>
    /// Device composable for the MCS722.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.MCS7xx.MCS722")]
    public class Mcs722Type: CentaurusDeviceBaseEthernet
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
                Mcs732 = false,
                HasA10 = false,
                IsCombinedMuxLamp=false,
                UseLedOfCombinedMuxLamp=false,
                SeparateDioBoard = true
                
            };

            // Meas Units
            PopulateMeasurementUnit(this, ModulesDescriptorType.VisDoubleBeam, creationFlags);
            measUnit.CriticalIntegrationTime = 60;
            measUnit.CriticalDarkLevelPercent = 5;
            measUnit.CriticalNettoSignalInInterpolRangeLevelPercent = 0.5;
            // Dark is tied to the external minimum measurement, whereas the transmission types in
            // this folder tie it to the external maximum.
            measUnit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior
                .OnExternalMinimumMeasurement;
          
            // The shutter takes 2500 ms to switch on but only 1000 ms to switch off.
            LampShutterSwitchingTimeMs = 2500;
            LampShutterSwitchingOffTimeMs = 1000;
            StreamIsAcceleratedByHw = true;
            DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.Open;
            // Only the first continuous lamp found under measUnit is flagged, which expects
            // population to have created at least one.
            measUnit.FindChildComponentsOfTypeRecursive<SpectralContinuousLampBase>().FirstOrDefault()
                    .InitOpensMeasuringbeam = true;
            LampTypeContinousCen = SpectralContinuousLampBase.LampTypeContinousCen.Unspecified;
            ActivateModuleTemperatureAsNumericalChannel();
        }
        
    } // class Mcs722Type
} //  namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
