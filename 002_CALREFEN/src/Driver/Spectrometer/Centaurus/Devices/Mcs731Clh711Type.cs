/*
 * Builds a profiled device with two selectable profiles, each its own sub-device carrying a
 * VIS-NIR single-beam transmission unit: one with no lamp filter and one enhanced for blue. The
 * constructor registers the two template names, and CreateChildComponents creates both profiles
 * through CreateProfile and links them. It then passes both profiles' spectral units, first
 * profile first, to the SpectrometerDeviceBase adapt helpers and AdaptCenLamps, so the second
 * profile's lamps take the first profile's frames. Finally it sets the lamp filters, enables
 * module temperature results and zeroes the shutter times.
 */
using CALREFEN.Composables;
using System.Linq;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer.Centaurus.Core;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    /// <summary>
    /// Its profiles are separate UserDefinedDevice children rather than measurement units added to
    /// this device.
    /// </summary>
    public class Mcs731Clh711Type : ProfiledDevice
    {
        #region Definitions

        /// <summary>
        /// The same strings become each created unit's ProfileName, which ties a built profile to
        /// its template entry.
        /// </summary>
        private static readonly string DefaultProfileName = "PROFILE_711_WITHOUT_FILTER";
        private static readonly string BlueEnhancedProfileName = "PROFILE_711_WITH_FILTER";

        #endregion

        #region Ctor

        public Mcs731Clh711Type()
        {
            // This is set before CreateChildComponents can run, so CreateProfile copies Tcp into
            // each profile's flags unless ConnectionType changes in between.
            ConnectionType = DeviceConnectionType.Tcp;

            // fill the template profiles for this type
            _listAvailableProfileTemplates.Add(DefaultProfileName);
            _listAvailableProfileTemplates.Add(BlueEnhancedProfileName);
        }

        #endregion // Ctor

        /// <summary>
        ///     Creates all child components of this item, links them as child and fills the LinkedComponents container.
        /// </summary>
        /// <remarks>
        ///     Before a component is linked to this hierarchy the Id is set.
        ///     This method is essential to create item hierarchies from class-dependencies and therefore can be used to
        ///     automate he process of migrating previously 'standalone' class based items into hierarchies.
        /// </remarks>
        public override void CreateChildComponents()
        {
            // create default profile and blue profile
            var firstProfile = CreateProfile(DefaultProfileName, "", CenSpectrometerContinuousLampClh711.LampFilter.None);
            AddLink(firstProfile);
            var secondProfile = CreateProfile(BlueEnhancedProfileName, " (Enhanced blue)", CenSpectrometerContinuousLampClh711.LampFilter.Blue);
            AddLink(secondProfile);

            // create shortcuts to the visnir spectrum measurement units
            var visNirUnit = firstProfile.MeasurementUnits?.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
            var visNirUnit2 = secondProfile.MeasurementUnits?.OfType<ISpectralMeasurementUnit>().FirstOrDefault();

            // adapt lamps
            SpectrometerDeviceBase.AdaptSpectrumSources(visNirUnit, visNirUnit2, true, false);

            SpectrometerDeviceBase.AdaptDios(firstProfile, secondProfile);

            SpectrometerDeviceBase.AdaptNumericalInputs(visNirUnit, visNirUnit2, null);
             
            // The first profile is the source and the second the destination, so the blue
            // profile's lamps take the default profile's frames.
            AdaptCenLamps(visNirUnit, visNirUnit2);

            // provide module temperatures as results
            for (int i = 0; GetModule(i, 0) is CenSpectrometerModule cenSpectrometer; i++)
            {
                // Indices are probed from 0 with second argument 0, and the loop stops at the
                // first one not holding a CenSpectrometerModule. For example, modules at 0 and 1
                // end it at i = 2, so a module at 3 after a gap is never reached.
                cenSpectrometer.ProvideTemperatureAsResult = true;
            }

            // hint 1st profile cannot contain second lamp
            var lamp1 = GetContinousLamp(0, visNirUnit) as CenSpectrometerContinuousLampClh711;
            // In both profiles the first continuous lamp opens the measuring beam on init; only
            // the filter differs, none here and blue for lamp2.
            lamp1.InitOpensMeasuringbeam = true;
            lamp1.Filter = CenSpectrometerContinuousLampClh711.LampFilter.None;
            var lamp2 = GetContinousLamp(0, visNirUnit2) as CenSpectrometerContinuousLampClh711;
            lamp2.Filter = CenSpectrometerContinuousLampClh711.LampFilter.Blue;
            lamp2.InitOpensMeasuringbeam = true;

            visNirUnit.IsStreamModeAcceleratedByHardware = true;
            visNirUnit2.IsStreamModeAcceleratedByHardware = true;

            visNirUnit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior
                .OnExternalMaximumMeasurement;
            visNirUnit2.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior
                .OnExternalMaximumMeasurement;

            // All shutter switching times are zero, unlike the 1000 to 2500 ms used by the
            // single-device MCS7xx types.
            firstProfile.LampShutterSwitchingTimeMs = 0;
            secondProfile.LampShutterSwitchingTimeMs = 0;
            firstProfile.LampShutterSwitchingOffTimeMs = 0;
            secondProfile.LampShutterSwitchingOffTimeMs = 0;
            firstProfile.DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.Open;
            secondProfile.DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.Open;
        }
     
        /// <summary>
        /// Returns a detached profile device that the caller links. muName becomes the unit's
        /// display name: empty for the default profile and " (Enhanced blue)" for the other.
        /// </summary>
        protected SpectrometerDeviceBase CreateProfile(string profileName, string muName, CenSpectrometerContinuousLampClh711.LampFilter filter)
        {
            var profileDevice = new UserDefinedDevice
            {
                ShowSlotProperties = false
            };

            var visNirUnit = new Driver.MeasurementUnits.GarmerioTransmissionMeasurementUnit();
            profileDevice.AddLink(visNirUnit);
            visNirUnit.Name = muName;
            visNirUnit.ProfileName = profileName;
            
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
                ForcedDioLength = 0, 
                Mcs732 = false,
                HasA10 = false,
                IsCombinedMuxLamp = false,
                UseLedOfCombinedMuxLamp = false,
                SeparateDioBoard = true,
                HasClh711 = true
            };

            // This static base call populates profileDevice, not this device. ForcedDioLength 0
            // and HasClh711 true set these flags apart from the single-device types.
            CentaurusDeviceBase.PopulateMeasurementUnit(profileDevice, ModulesDescriptorType.VisNirSingleBeam, creationFlags);
        
            return profileDevice;
        }

        /// <summary>
        /// For each source spectrum source, this finds the destination source with the same
        /// spectral type and range, then pairs Cen lamps by equal LampType. Every pair must exist,
        /// because both lookups are dereferenced directly.
        /// </summary>
        protected static void AdaptCenLamps(ISpectralMeasurementUnit srcUnit, ISpectralMeasurementUnit destUnit)
        {
            foreach (var srcSs in srcUnit.SpectrumSources)
            {
                var destSS = destUnit.SpectrumSources.FirstOrDefault(p =>
                    p.SpectralType == srcSs.SpectralType && p.SpectralRange == srcSs.SpectralRange);

                foreach (var srcLamp in srcSs.ContinuousLamps.OfType<CenSpectrometerContinuousLampBase>())
                {
                    var destLamp = destSS.ContinuousLamps.OfType<CenSpectrometerContinuousLampBase>().FirstOrDefault(l =>
                        ((CenSpectrometerContinuousLampBase)l).LampType ==
                        srcLamp.LampType);
                    // Clearing first leaves the destination lamp linked to the source lamp's frame
                    // instead of its defaults.
                    destLamp.Frames.Clear(); // remove default frames
                    destLamp.AddLink(srcLamp.Frame); // link the same frame
                }
            }
        }
    }
}
