/*
 * Registers a Corona extreme device whose child components are four measurement profiles, each a
 * sub-device with one reflection unit. CreateChildComponents builds the Flange S profile first and
 * links it, then builds the sample-bowl, GEA and turnstep profiles by adapting them from that
 * standard one. Profile display names ("Standard", "TURNSTEP", "GEA", "SAMPLE BOWL") are rewritten
 * to their PROFILE_* identifiers, case-insensitively, on configuration refresh and in both
 * property-list overrides. CreateProfileSubDeviceHelper rebuilds a single profile from an existing
 * sub-device and returns null for any name it does not match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    [ComposableType(ComposableKind.Device, "Spectrometer.Centaurus.Xtrem NIR DB Profiled Ethernet",
        "Spectrometer.Corona.Corona extreme")]
    public class CoronaExtremeProfiledDevice : CoronaExtremeProfiledDeviceBase
    {
        public CoronaExtremeProfiledDevice()
        {
            // The base class copies this flag into HasOssMotor when it builds each profile, so it
            // must be set here in the constructor, before CreateChildComponents runs.
            _hasOssMotor = false;

            // These four identifiers are the only ones CreateProfileSubDeviceHelper matches; any
            // other template name yields null there.
            _listAvailableProfileTemplates.Add(ProfileFlangeS);
            _listAvailableProfileTemplates.Add(ProfileSampleBowl);
            _listAvailableProfileTemplates.Add(ProfileGea);
            _listAvailableProfileTemplates.Add(ProfileTurnstep);
        }

        public override bool AllowLampOperatingHoursReset => false;

        public override void CreateChildComponents()
        {
            // The same flag goes to all four initial profiles, while profiles rebuilt later take
            // it from the existing sub-device instead.
            var checkProfileCompatibility = true;

            // Only the standard profile gets numerical channels, through CreateStandardProfile,
            // and its unit has an empty name; the other three profiles copy spectrum sources, DIOs
            // and numerical inputs from it, so it must be created first.
            ISpectrometerDevice standard = CreateStandardProfile(ProfileFlangeS, "RFB Sapphire 5mm.dat",
                CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat"), checkProfileCompatibility);
            AddLink(standard, false);

            // The variable named turnstep holds the sample-bowl profile at this point and is
            // reassigned to the turnstep profile after linking.
            var turnstep = CreateAdditionalProfile(SampleBowlProfileName, ProfileSampleBowl, standard, "RFB Petri dish.dat",
                CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Petri dish.dat"), checkProfileCompatibility);
            AddLink(turnstep, false);

            // An empty file name and null data make CreateDeviceTemplate leave RfbCertificateData
            // null, so the GEA profile carries no RFB certificate.
            var gea = CreateAdditionalProfile(GeaProfileName, ProfileGea, standard, string.Empty, null, checkProfileCompatibility);
            AddLink(gea, false);

            // The turnstep profile uses the same petri-dish RFB file as the sample bowl, extracted
            // again for this call.
            turnstep = CreateAdditionalProfile(TurnstepProfileName, ProfileTurnstep, standard, "RFB Petri dish.dat",
                CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Petri dish.dat"), checkProfileCompatibility);
            AddLink(turnstep, false);

        }

        /// <summary>
        /// Compares invariantly and ignoring case, e.g. "standard" gives "PROFILE_FLANGE_S" and
        /// "Gea" gives "PROFILE_GEA"; any unmatched name, including an identifier already
        /// converted, is returned unchanged, so repeated calls are harmless.
        /// </summary>
        private string ConvertProfileName(string name)
        {
            if (String.Compare(name, DefaultProfileName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return ProfileFlangeS;
            }
            if (String.Compare(name, TurnstepProfileName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return ProfileTurnstep;
            }
            if (String.Compare(name, GeaProfileName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return ProfileGea;
            }
            if (String.Compare(name, SampleBowlProfileName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return ProfileSampleBowl;
            }

            return name;
        }

        /// <summary>
        /// Renames only user-defined sub-devices that have a spectral unit, plus ActiveProfile,
        /// before the base refresh also hides their slot properties.
        /// </summary>
        public override bool RefreshConfigurationProperties()
        {
            foreach (UserDefinedDevice dev in Devices.OfType<UserDefinedDevice>().Where(sdev => sdev.SpectralUnit != null))
            {
                dev.DisplayName = ConvertProfileName(dev.DisplayName);
            }
            ActiveProfile = ConvertProfileName(ActiveProfile);

            return base.RefreshConfigurationProperties();
        }

        protected override List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
        {
            properties = base.UpdateComposableProperties(properties);

            // First throws if the base list holds no ActiveProfile entry; a value that is not a
            // string is left as it is.
            var property = properties.First(x => x.Name == nameof(ActiveProfile));
            if (property.GetValue() is string val)
                property.SetValue(ConvertProfileName(val));

            return properties;
        }

        /// <summary>
        /// Same conversion as the other overload, applied to the configuration-property list
        /// instead of the attribute list.
        /// </summary>
        protected override List<Composables.Data.ComposableConfigurationProperty> UpdateComposableProperties(List<Composables.Data.ComposableConfigurationProperty> properties)
        {
            properties = base.UpdateComposableProperties(properties);

            var property = properties.First(x => x.Name == nameof(ActiveProfile));
            if (property.Value is string val)
                property.Value = ConvertProfileName(val);

            return properties;
        }

        protected override ISpectrometerDevice CreateProfileSubDeviceHelper(string profileName,
            ISpectrometerDevice existingProfileSubDevice)
        {
            // existingProfileSubDevice is dereferenced here, so it must not be null; its flag
            // carries over to the rebuilt profile.
            var checkProfileCompatibility = existingProfileSubDevice.CheckProfileCompatibility;

            // Unlike in CreateChildComponents, Flange S is built here as an additional profile, so
            // it adapts inputs from the existing sub-device and gets no numerical channels of its
            // own.
            if (String.Compare(profileName, ProfileFlangeS, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return CreateAdditionalProfile(string.Empty, ProfileFlangeS, existingProfileSubDevice,
                    "RFB Sapphire 5mm.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat"), checkProfileCompatibility);
            }

            if (String.Compare(profileName, ProfileSampleBowl, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return CreateAdditionalProfile(SampleBowlProfileName, ProfileSampleBowl, existingProfileSubDevice,
                    "RFB Petri dish.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Petri dish.dat"),
                    checkProfileCompatibility);
            }

            if (String.Compare(profileName, ProfileGea, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return CreateAdditionalProfile(GeaProfileName, ProfileGea, existingProfileSubDevice,
                    string.Empty, null, checkProfileCompatibility);
            }

            if (String.Compare(profileName, ProfileTurnstep, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return CreateAdditionalProfile(TurnstepProfileName, ProfileTurnstep, existingProfileSubDevice,
                    "RFB Petri dish.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Petri dish.dat"), checkProfileCompatibility);
            }

            // Any name that matches none of the four identifiers, such as a display name not yet
            // converted, gives null.
            return null;
        }

    }
}
