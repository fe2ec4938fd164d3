/*
 * Defines four OFR 104 and OFR 155 spectrometer device types, each registered with a
 * ComposableType attribute under an identifier and a display path. Each CreateChildComponents
 * override creates an Ofr104MeasurementUnit and links it to the device. It then passes the device
 * and a CentaurusCreationFlags set to CentaurusDeviceBase.PopulateMeasurementUnit. The flags are
 * identical in all four types, so the ModulesDescriptorType argument is what sets their module
 * layouts apart. Each override then sets shutter timings and unit limits, chooses lamp defaults,
 * moves DIO channels onto the unit, wires swiveling channels to bit masks and finally sets the
 * lamp type.
 */
using System;
using CALREFEN.Composables;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Extensions;
using Constants = CALREFEN.Common.Constants;
using Data = CALREFEN.Common.Data;
using Utility = CALREFEN.Common.Utility;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
#pragma warning disable CS1591 // Fehlender Kommentar zu XML für öffentlich sichtbaren Typ oder Element
    [ComposableType(ComposableKind.Device, "Spectrometer.OFR104.MCS722", "Spectrometer.OFR 104|155.OFR 104 MCS722")]
    public class Ofr104Mcs722Type : Ofr104155Base
    {
        /// <summary>
        /// Builds the MCS722 setup: a double-beam descriptor, a swiveling black channel on
        /// Channel2, a swiveling white channel on Channel3, and automatic external reference
        /// measurement.
        /// </summary>
        public override void CreateChildComponents()
        {
            var unit = new Ofr104MeasurementUnit();
            // The unit is linked to this device before PopulateMeasurementUnit is given the
            // device, and this same instance is configured further below.
            AddLink(unit);
            // Besides ConnectionType, which copies this device's own value, only IsGarmerioSS,
            // ForcedDioLength 8 and SeparateDioBoard are set to non-false values; all four types
            // here use exactly this set.
            var flags = new CentaurusCreationFlags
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
                IsCombinedMuxLamp = false,
                UseLedOfCombinedMuxLamp = false,
                SeparateDioBoard = true
            };
            // VisDoubleBeam is the only argument that differs from the MCS723 call, which uses
            // VisTripleBeam with the same flags.
            CentaurusDeviceBase.PopulateMeasurementUnit(this, ModulesDescriptorType.VisDoubleBeam, flags);

            // 2500 ms switching and 1000 ms switching-off time are shared with MCS723; MCS721 uses
            // 1000 ms for both, and MCS731 ends at 2500 ms for both.
            LampShutterSwitchingTimeMs = 2500;
            LampShutterSwitchingOffTimeMs = 1000;
            StreamIsAcceleratedByHw = true;

            unit.DeltaTemperatureInGrad = 2;
            unit.CriticalDarkLevelPercent = 5;
            unit.AutomaticExternalReferenceMeasurement = true;
            // Both OFR 104 types choose OnExternalMinimumMeasurement, while both OFR 155 types use
            // OnExternalMaximumMeasurement.
            unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.OnExternalMinimumMeasurement;

            DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.ReferenceBeam;
            // Unlike the OFR 155 types, no SetLampsOnForAllBehaviours or SetDefaultLampIndex call
            // is made here.
            SetDefaultLampStateToOn();
            ActivateModuleTemperatureAsNumericalChannel();

            unit.HasBlueLed = true;
            unit.Type = OfrType.Ofr104;
            // DIO channels are moved onto the unit before the swiveling channels are prepared on
            // it.
            MoveDioChannelsToMeasurementUnit(unit);
            // Both mask arguments name the same bit: Channel2 for black here and Channel3 for
            // white below.
            PrepareSwivelingBlack(unit, CALREFEN.Common.Data.WordBitMask.Channel2, CALREFEN.Common.Data.WordBitMask.Channel2);
            PrepareSwivelingWhite(unit, CALREFEN.Common.Data.WordBitMask.Channel3, CALREFEN.Common.Data.WordBitMask.Channel3);
            PrepareOthers(unit);
            // Every type here ends by setting the continuous lamp type to Unspecified.
            this.LampTypeContinousCen = CALREFEN.Driver.Core.SpectralContinuousLampBase.LampTypeContinousCen.Unspecified;
        }
    }

    [ComposableType(ComposableKind.Device, "Spectrometer.OFR104.MCS723", "Spectrometer.OFR 104|155.OFR 104 MCS723")]
    public class Ofr104Mcs723Type : Ofr104155Base
    {
        /// <summary>
        /// Same as MCS722 except for four points: the triple-beam descriptor, no swiveling black
        /// channel, no AutomaticExternalReferenceMeasurement assignment, and a mapping that
        /// excludes the black channel from the internal maximum reference behaviour.
        /// </summary>
        public override void CreateChildComponents()
        {
            var unit = new Ofr104MeasurementUnit();
            AddLink(unit);
            var flags = new CentaurusCreationFlags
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
                IsCombinedMuxLamp = false,
                UseLedOfCombinedMuxLamp = false,
                SeparateDioBoard = true
            };
            CentaurusDeviceBase.PopulateMeasurementUnit(this, ModulesDescriptorType.VisTripleBeam, flags);
          
            LampShutterSwitchingTimeMs = 2500;
            LampShutterSwitchingOffTimeMs = 1000;
            StreamIsAcceleratedByHw = true;
            
            unit.DeltaTemperatureInGrad = 2;
            unit.CriticalDarkLevelPercent = 5;
            unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.OnExternalMinimumMeasurement;

            DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.ReferenceBeam;
            SetDefaultLampStateToOn();
            ActivateModuleTemperatureAsNumericalChannel();

            // Passing true marks the black channel as not measured for the internal maximum
            // reference behaviour; accordingly, no swiveling black channel is prepared below.
            unit.BehaviourMappingSetDontMeasure(CALREFEN.Common.Constants.SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, CALREFEN.Common.Constants.SpectralMeasurementChannelType.BlackChannel, true);

            unit.HasBlueLed = true;
            unit.Type = OfrType.Ofr104;
            MoveDioChannelsToMeasurementUnit(unit);
            // Only a swiveling white channel is prepared, on Channel3 as in MCS722.
            PrepareSwivelingWhite(unit, CALREFEN.Common.Data.WordBitMask.Channel3, CALREFEN.Common.Data.WordBitMask.Channel3);
            PrepareOthers(unit);
            this.LampTypeContinousCen = CALREFEN.Driver.Core.SpectralContinuousLampBase.LampTypeContinousCen.Unspecified;
        }
    }

    [ComposableType(ComposableKind.Device, "Spectrometer.OFR155.MCS721", "Spectrometer.OFR 104|155.OFR 155 MCS721")]
    public class Ofr155Mcs721Type : Ofr104155Base
    {
        /// <summary>
        /// Single-beam OFR 155 variant that adds several settings to the OFR 104 setup: reference
        /// refresh limits, a critical integration time, lamps on for all behaviours, default lamp
        /// index 2, and certificate data for the maximum reference.
        /// </summary>
        public override void CreateChildComponents()
        {
            var unit = new Ofr104MeasurementUnit();
            AddLink(unit);
            var flags = new CentaurusCreationFlags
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
                IsCombinedMuxLamp = false,
                UseLedOfCombinedMuxLamp = false,
                SeparateDioBoard = true
            };
            CentaurusDeviceBase.PopulateMeasurementUnit(this, ModulesDescriptorType.VisSingleBeam, flags);

            LampShutterSwitchingTimeMs = 1000;
            LampShutterSwitchingOffTimeMs = 1000;
            StreamIsAcceleratedByHw = true;

            // 24 * 60 * 60 = 86400 s for the internal reference, and 5 * 60 * 60 = 18000 s for the
            // external one.
            unit.MaxRefreshTimeInSecondsForInternalReference = 24 * 60 * 60;
            unit.MaxRefreshTimeInSecondsForExternalReference = 5 * 60 * 60;
            unit.AutomaticExternalReferenceMeasurement = true;
            unit.DeltaTemperatureInGrad = 2;
            // 80.0 here; the VisNir MCS731 uses 160.0 and leaves CriticalDarkLevelPercent unset.
            unit.CriticalIntegrationTime = 80.0;
            unit.CriticalDarkLevelPercent = 5;
            unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.OnExternalMaximumMeasurement;

            DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.ReferenceBeam;
            // Applied to the unit before the default lamp state and lamp index are set.
            SetLampsOnForAllBehaviours(unit);
            SetDefaultLampStateToOn();
            SetDefaultLampIndex(2);
            ActivateModuleTemperatureAsNumericalChannel();

            unit.HasBlueLed = true;
            unit.Type = OfrType.Ofr155;
            MoveDioChannelsToMeasurementUnit(unit);
            // The OFR 155 types put the swiveling white channel on Channel2 rather than Channel3.
            PrepareSwivelingWhite(unit, CALREFEN.Common.Data.WordBitMask.Channel2, CALREFEN.Common.Data.WordBitMask.Channel2);
            PrepareOthers(unit);
            this.LampTypeContinousCen = CALREFEN.Driver.Core.SpectralContinuousLampBase.LampTypeContinousCen.Unspecified;
            // The certificate name and the resource name passed to ExtractFile are the same
            // string, so the stored name matches the extracted content.
            unit.MaximumCertificateData = new CALREFEN.Common.Data.NamedByteData
            {
                Name = "Ideal white standard (for absolute reflection probes).dat",
                Data = Utility.ResourceHelper.ExtractFile("Ideal white standard (for absolute reflection probes).dat")
            };
        }
    }

    [ComposableType(ComposableKind.Device, "Spectrometer.OFR155.MCS731", "Spectrometer.OFR 104|155.OFR 155 MCS731")]
    public class Ofr155Mcs731Type : Ofr104155Base
    {
        /// <summary>
        /// Same setup as MCS721, with these differences: the VisNir single-beam descriptor,
        /// critical integration time 160.0, no CriticalDarkLevelPercent, and different final
        /// shutter timings.
        /// </summary>
        public override void CreateChildComponents()
        {
            var unit = new Ofr104MeasurementUnit();
            AddLink(unit);
            var flags = new CentaurusCreationFlags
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
                IsCombinedMuxLamp = false,
                UseLedOfCombinedMuxLamp = false,
                SeparateDioBoard = true
            };
            CentaurusDeviceBase.PopulateMeasurementUnit(this, ModulesDescriptorType.VisNirSingleBeam, flags);

            LampShutterSwitchingTimeMs = 1000;
            LampShutterSwitchingOffTimeMs = 1000;
            StreamIsAcceleratedByHw = true;

            unit.MaxRefreshTimeInSecondsForInternalReference = 24 * 60 * 60;
            unit.MaxRefreshTimeInSecondsForExternalReference = 5 * 60 * 60;
            unit.AutomaticExternalReferenceMeasurement = true;
            unit.DeltaTemperatureInGrad = 2;
            unit.CriticalIntegrationTime = 160.0;
            unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.OnExternalMaximumMeasurement;

            DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.ReferenceBeam;
            SetLampsOnForAllBehaviours(unit);
            SetDefaultLampStateToOn();
            SetDefaultLampIndex(2);
            ActivateModuleTemperatureAsNumericalChannel();

            unit.HasBlueLed = true;
            unit.Type = OfrType.Ofr155;
            MoveDioChannelsToMeasurementUnit(unit);
            PrepareSwivelingWhite(unit, CALREFEN.Common.Data.WordBitMask.Channel2, CALREFEN.Common.Data.WordBitMask.Channel2);
            PrepareOthers(unit);
            this.LampTypeContinousCen = CALREFEN.Driver.Core.SpectralContinuousLampBase.LampTypeContinousCen.Unspecified;
            // These assignments replace the 1000 ms values set after PopulateMeasurementUnit, so
            // this device ends with 2500 ms for both switching times.
            LampShutterSwitchingTimeMs = 2500;
            LampShutterSwitchingOffTimeMs = 2500;
            unit.MaximumCertificateData = new CALREFEN.Common.Data.NamedByteData
            {
                Name = "Ideal white standard (for absolute reflection probes).dat",
                Data = Utility.ResourceHelper.ExtractFile("Ideal white standard (for absolute reflection probes).dat")
            };
        }
    }
#pragma warning restore CS1591 // Fehlender Kommentar zu XML für öffentlich sichtbaren Typ oder Element
}
