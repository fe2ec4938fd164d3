/*
 * Builds a TCP-connected device with two profiles. Each profile is a separately populated
 * user-defined sub-device that holds a transmission measurement unit: one is set up without a lamp
 * filter and one with the blue filter. CreateChildComponents creates and links both profiles
 * first, because the adapt calls that follow read the measurement unit of each. It then passes
 * profile one's unit and profile two's unit to those calls, including AdaptCenLamps, which relinks
 * profile two's lamp frames to profile one's. Only after that does it configure modules, lamps,
 * stream acceleration, dark handling, shutter timing and beam state for both profiles.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using System;
using System.Linq;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    [ComposableType(
        ComposableKind.Device,
        "Spectrometer.PelbeVel.MCS721 with CLH711"
        )]
    public class Mcs721Clh711Type : ProfiledDevice
    {
        #region Construction

        /// <summary>
        /// Registers both private profile names as templates.
        /// </summary>
        public Mcs721Clh711Type()
        {
            ConnectionType = DeviceConnectionType.Tcp;

            _listAvailableProfileTemplates.Add(DefaultProfileName);
            _listAvailableProfileTemplates.Add(BlueEnhancedProfileName);
        }

        public override void CreateChildComponents()
        {
            // The default profile's measurement unit gets an empty name, while the blue profile's
            // unit gets a suffix, which tells the two units apart.
            var profile1 = CreateProfile(DefaultProfileName, "", CenSpectrometerContinuousLampClh711.LampFilter.None);
            AddLink(profile1);

            var profile2 = CreateProfile(BlueEnhancedProfileName, " (Enhanced blue)",
                CenSpectrometerContinuousLampClh711.LampFilter.Blue);
            AddLink(profile2);
            
            // Takes the first spectral measurement unit of each profile. If MeasurementUnits is
            // null, the null-conditional operator makes the result null instead of throwing.
            var srcUnit1 = profile1.MeasurementUnits?.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
            var srcUnit2 = profile2.MeasurementUnits?.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
            AdaptSpectrumSources(srcUnit1, srcUnit2, true, false);
            AdaptDios(profile1, profile2);
            AdaptNumericalInputs(srcUnit1, srcUnit2);
            // Runs after the spectrum-source, DIO and numerical-input adaptations, with profile
            // one's unit as the source and profile two's unit as the destination.
            AdaptCenLamps(srcUnit1, srcUnit2);

            // Walks the modules from index 0 upward and stops at the first index whose result is
            // not a CenSpectrometerModule. For example, if indices 0 and 1 return modules and
            // index 2 returns null, only those two get temperature reporting.
            var moduleIndex = 0;
            CenSpectrometerModule module;
            while ((module = GetModule(moduleIndex++, 0) as CenSpectrometerModule) != null)
            {
                module.ProvideTemperatureAsResult = true;
            }

            // Fetches the continuous lamp at index 0 of each unit and sets its filter to match the
            // profile's filter argument. Lamp one gets None and lamp two gets Blue, and both open
            // the measuring beam on init.
            var lamp1 = GetContinousLamp(0, srcUnit1) as CenSpectrometerContinuousLampClh711;
            lamp1.InitOpensMeasuringbeam = true;
            lamp1.Filter = CenSpectrometerContinuousLampClh711.LampFilter.None;

            var lamp2 = GetContinousLamp(0, srcUnit2) as CenSpectrometerContinuousLampClh711;
            lamp2.Filter = CenSpectrometerContinuousLampClh711.LampFilter.Blue;
            lamp2.InitOpensMeasuringbeam = true;


            // Hardware stream acceleration and dark-on-maximum-measurement behaviour are set the
            // same way on both units, so neither profile differs in these respects.
            srcUnit1.IsStreamModeAcceleratedByHardware = true;
            srcUnit2.IsStreamModeAcceleratedByHardware = true;
            srcUnit1.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.OnExternalMaximumMeasurement;
            srcUnit2.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.OnExternalMaximumMeasurement;
            // Both the on and off shutter switching times are zero for both profiles. Together
            // with KeepOpen, this means no shutter settling delay is configured here.
            profile1.LampShutterSwitchingTimeMs = 0;
            profile2.LampShutterSwitchingTimeMs = 0;
            profile1.LampShutterSwitchingOffTimeMs = 0;
            profile2.LampShutterSwitchingOffTimeMs = 0;
            profile1.DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.KeepOpen;
            profile2.DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.KeepOpen;
        }

        /// <summary>
        /// Builds one profile as a standalone user-defined device. The new transmission unit is
        /// linked to the device before its name and profile name are set, and then the shared
        /// static helper populates the device with the VisSingleBeam layout and the flags below.
        /// The filter parameter is not read in this method; the lamp filters are set later in
        /// CreateChildComponents.
        /// </summary>
        protected SpectrometerDeviceBase CreateProfile(string profileName, string muName,
            CenSpectrometerContinuousLampClh711.LampFilter filter)
        {
            var device = new UserDefinedDevice
            {
                ShowSlotProperties = false
            };
            var measurementUnit = new GarmerioTransmissionMeasurementUnit();
            device.AddLink(measurementUnit);
            measurementUnit.Name = muName;
            measurementUnit.ProfileName = profileName;

            // ForcedDioLength is 0 here, while the Garmerio device forces 8.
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
                ForcedDioLength = 0,
                Mcs732 = false,
                HasA10 = false,
                IsCombinedMuxLamp = false,
                UseLedOfCombinedMuxLamp = false,
                SeparateDioBoard = true,
                HasClh711 = true,
            };

            // Passes the new device rather than this one, so each profile receives its own module
            // tree built from the same flags.
            CentaurusDeviceBase.PopulateMeasurementUnit(device, ModulesDescriptorType.VisSingleBeam, flags);
            return device;
        }

        /// <summary>
        /// For each spectrum source of srcUnit, finds the source in destUnit with both the same
        /// spectral type and the same spectral range. Then, for each Centaurus continuous lamp in
        /// that source, it finds the destination lamp with the same lamp type, clears its frames,
        /// and links the source lamp's frame in their place.
        /// </summary>
        protected static void AdaptCenLamps(ISpectralMeasurementUnit srcUnit, ISpectralMeasurementUnit destUnit)
        {
            using (var srcSusIt = srcUnit.SpectrumSources.GetEnumerator())
            {
                while (srcSusIt.MoveNext())
                {
                    var srcSs = srcSusIt.Current;
                    var destSs = destUnit.SpectrumSources.FirstOrDefault(p => p.SpectralType == srcSs.SpectralType
                        && p.SpectralRange == srcSs.SpectralRange);

                    using (var srcLampsIt = srcSs.ContinuousLamps.OfType<CenSpectrometerContinuousLampBase>().GetEnumerator())
                    {
                        while (srcLampsIt.MoveNext())
                        {
                            var srcLamp = srcLampsIt.Current;
                            var destLamp = destSs.ContinuousLamps.OfType<CenSpectrometerContinuousLampBase>()
                                .FirstOrDefault(l => l.LampType == srcLamp.LampType);
                            // Clearing first leaves the destination lamp with only the one frame
                            // linked from the source, rather than that frame added to the lamp's
                            // old ones.
                            destLamp.Frames.Clear();
                            destLamp.AddLink(srcLamp.Frame);
                        }
                    }
                }
            }
        }

        #endregion
        #region Private data

        /// <summary>
        /// Private names used both as template entries and as the profile names handed to
        /// CreateProfile.
        /// </summary>
        private static readonly String DefaultProfileName = "PROFILE_711_WITHOUT_FILTER";
        private static readonly String BlueEnhancedProfileName = "PROFILE_711_WITH_FILTER";

        #endregion
    }
}
