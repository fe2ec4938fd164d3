/*
 * Defines two spectrometer device types that share one profile layout: one attached over LibUsb
 * and limited to service mode, and one in bridge mode attached over TCP. Each constructor
 * registers three profile template names. CreateChildComponents builds a standard default profile
 * from an extracted resource file, layers two additional profiles on that default, and links all
 * three as children. CreateProfileSubDeviceHelper rebuilds any one of those three profiles on top
 * of an existing sub-device, choosing the resource file by profile name. Both types turn off
 * external referencing. The bridge-mode type also sets a fixed default address and overrides the
 * forced DIO length.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    [ComposableType(
        ComposableKind.Device,
        "Spectrometer.Centaurus.HalosV1",
        "Spectrometer.Halos.Halos",
        ServiceModeOnly = true
        )]
    public class HalosDevice : AgriSensDeviceBase
    {
        /// <summary>
        /// Registers the same three template names that CreateProfileSubDeviceHelper recognises, so
        /// each listed template has a matching rebuild branch.
        /// </summary>
        public HalosDevice()
        {
            ConnectionType = DeviceConnectionType.LibUsb;

            _listAvailableProfileTemplates.Add(DefaultProfileName);
            _listAvailableProfileTemplates.Add(TurnstepProfileName);
            _listAvailableProfileTemplates.Add(ManureProfileName);
        }

        public override void CreateChildComponents()
        {
            // The default profile must exist first, because both additional profiles take it as
            // their base argument. Every profile in this type passes false as the final argument.
            var defaultProfile = CreateStandardProfile(DefaultProfileName, "RFB Sapphire 5mm.dat",
                CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat"), false);
            AddLink(defaultProfile);

            // The additional profile receives its own resource file, while the default profile
            // object supplies the rest of its setup.
            var turnStepProfile = CreateAdditionalProfile(TurnstepProfileName, TurnstepProfileName,
                defaultProfile, "RFB Petri dish.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Petri dish.dat"), false);
            AddLink(turnStepProfile);

            // The variable is reused for the third profile. Only the arguments differ, and each
            // call's result is linked right away, so reusing the variable loses nothing.
            turnStepProfile = CreateAdditionalProfile(ManureProfileName, ManureProfileName,
                defaultProfile, "RFB Sapphire 5mm.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat"), false);
            AddLink(turnStepProfile);
        }

        /// <summary>
        /// Matches the requested name against the three template names, ignoring case under
        /// invariant culture. For example, a name that differs from TurnstepProfileName only in
        /// letter case still selects the petri-dish resource file. A name that matches none of the
        /// templates, including null when the template names are non-null, falls through and
        /// returns null.
        /// </summary>
        protected override ISpectrometerDevice CreateProfileSubDeviceHelper(string profileName, ISpectrometerDevice existingProfileSubDevice)
        {
            if (string.Compare(profileName, DefaultProfileName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // The default profile is rebuilt as an additional profile over the existing
                // sub-device. Its first argument is an empty string, whereas the other two
                // branches pass their profile name there.
                return CreateAdditionalProfile(string.Empty, DefaultProfileName,
                    existingProfileSubDevice, "RFB Sapphire 5mm.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat"), false);
            }

            if (string.Compare(profileName, TurnstepProfileName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return CreateAdditionalProfile(TurnstepProfileName, TurnstepProfileName,
                    existingProfileSubDevice, "RFB Petri dish.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Petri dish.dat"), false);
            }

            if (string.Compare(profileName, ManureProfileName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return CreateAdditionalProfile(ManureProfileName, ManureProfileName,
                    existingProfileSubDevice, "RFB Sapphire 5mm.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat"), false);
            }

            // A null result tells the caller that no sub-device could be made for this name.
            return null;
        }

        /// <summary>
        /// Fixed at false, so this device never reports support for external referencing.
        /// </summary>
        public override bool AllowExternalReferencing
        {
            get
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Has the same profile layout as the type above, but connects over TCP and is not marked
    /// service-mode only.
    /// </summary>
    [ComposableType(
        ComposableKind.Device,
        "Spectrometer.Centaurus.HalosBridgeModeV1",
        "Spectrometer.Halos.HalosBridgeMode"
        )]
    public class HalosBridgeModeDevice : AgriSensDeviceBase
    {
        public HalosBridgeModeDevice()
        {
            ConnectionType = DeviceConnectionType.Tcp;

            _listAvailableProfileTemplates.Add(DefaultProfileName);
            _listAvailableProfileTemplates.Add(TurnstepProfileName);
            _listAvailableProfileTemplates.Add(ManureProfileName);
        }

        public override void CreateChildComponents()
        {
            var defaultProfile = CreateStandardProfile(DefaultProfileName, "RFB Sapphire 5mm.dat",
                CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat"), false);
            AddLink(defaultProfile);

            var turnStepProfile = CreateAdditionalProfile(TurnstepProfileName, TurnstepProfileName,
                defaultProfile, "RFB Petri dish.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Petri dish.dat"), false);
            AddLink(turnStepProfile);

            turnStepProfile = CreateAdditionalProfile(ManureProfileName, ManureProfileName,
                defaultProfile, "RFB Sapphire 5mm.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat"), false);
            AddLink(turnStepProfile);

            // The address is assigned after the profiles are created and linked, so it gives this
            // device a fixed default endpoint.
            DeviceAddress = "192.168.0.100";
        }

        protected override ISpectrometerDevice CreateProfileSubDeviceHelper(string profileName, ISpectrometerDevice existingProfileSubDevice)
        {
            if (string.Compare(profileName, DefaultProfileName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return CreateAdditionalProfile(string.Empty, DefaultProfileName,
                    existingProfileSubDevice, "RFB Sapphire 5mm.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat"), false);
            }

            if (string.Compare(profileName, TurnstepProfileName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return CreateAdditionalProfile(TurnstepProfileName, TurnstepProfileName,
                    existingProfileSubDevice, "RFB Petri dish.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Petri dish.dat"), false);
            }

            if (string.Compare(profileName, ManureProfileName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return CreateAdditionalProfile(ManureProfileName, ManureProfileName,
                    existingProfileSubDevice, "RFB Sapphire 5mm.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat"), false);
            }

            return null;
        }

        public override bool AllowExternalReferencing
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Fixed at 3 for the bridge-mode variant. The LibUsb variant above does not override this
        /// property.
        /// </summary>
        protected override UInt32 ForcedDioLength
        {
            get
            {
                return 3u;
            }
        }
    }
}
