/*
 * Defines two agricultural sensor device types with the same three-profile layout: one attached
 * over LibUsb and limited to service mode, and one in bridge mode attached over TCP. Each
 * constructor registers three template names. CreateChildComponents builds a default profile from
 * an extracted resource file, layers turnstep and manure profiles on it, and links all three.
 * CreateProfileSubDeviceHelper rebuilds a named profile over an existing sub-device. Both types
 * turn off external referencing. The bridge-mode type also sets a fixed default address and fixes
 * the forced DIO length at 3.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    [ComposableType(
        ComposableKind.Device,
        "Spectrometer.Centaurus.RalsaRo4000V1",
        "Spectrometer.HLab.HLab4000V1",
        ServiceModeOnly = true
        )]
    public class RalsaRo4000Device : AgriSensDeviceBase
    {
        public RalsaRo4000Device()
        {
            // This variant has the same profile setup as the bridge-mode type below but uses a
            // LibUsb connection.
            ConnectionType = DeviceConnectionType.LibUsb;

            _listAvailableProfileTemplates.Add(DefaultProfileName);
            _listAvailableProfileTemplates.Add(TurnstepProfileName);
            _listAvailableProfileTemplates.Add(ManureProfileName);
        }

        public override void CreateChildComponents()
        {
            // True is passed to all three profiles created in this method.
            const Boolean isPdMeasurementUnit = true;
            var defaultProfile = CreateStandardProfile(DefaultProfileName, "RFB Sapphire 5mm.dat",
                CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat"), isPdMeasurementUnit);
            AddLink(defaultProfile);

            // Built on the default profile, with its own petri-dish resource file.
            var turnStepProfile = CreateAdditionalProfile(TurnstepProfileName, TurnstepProfileName,
                defaultProfile, "RFB Petri dish.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Petri dish.dat"), isPdMeasurementUnit);
            AddLink(turnStepProfile);

            // The variable is reused for the manure profile, which is linked right away, so
            // reusing it loses nothing.
            turnStepProfile = CreateAdditionalProfile(ManureProfileName, ManureProfileName,
                defaultProfile, "RFB Sapphire 5mm.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat"), isPdMeasurementUnit);
            AddLink(turnStepProfile);
        }

        /// <summary>
        /// Compares names case-insensitively under invariant culture and returns null when none of
        /// the three templates match. Every branch passes false as the final argument.
        /// </summary>
        protected override ISpectrometerDevice CreateProfileSubDeviceHelper(string profileName, ISpectrometerDevice existingProfileSubDevice)
        {
            if (string.Compare(profileName, DefaultProfileName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // The default profile is rebuilt as an additional profile with an empty first
                // argument over the existing sub-device.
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

            // Null tells the caller that no template matched.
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
        "Spectrometer.Centaurus.RalsaRo4000BridgeModeV1",
        "Spectrometer.HLab.HLab4000BridgeModeV1"
        )]
    public class RalsaRo4000BridgeModeDevice : AgriSensDeviceBase
    {
        public RalsaRo4000BridgeModeDevice()
        {
            ConnectionType = DeviceConnectionType.Tcp;

            _listAvailableProfileTemplates.Add(DefaultProfileName);
            _listAvailableProfileTemplates.Add(TurnstepProfileName);
            _listAvailableProfileTemplates.Add(ManureProfileName);
        }

        public override void CreateChildComponents()
        {
            // True is passed to all three profiles created in this method.
            const Boolean isPdMeasurementUnit = true;
            
            //
            // Create standard profile:
            var defaultProfile = CreateStandardProfile(DefaultProfileName, "RFB Sapphire 5mm.dat",
                CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat"), isPdMeasurementUnit);
            AddLink(defaultProfile);

            //
            // Create 'Turnstep' profile overlay:
            var turnStepProfile = CreateAdditionalProfile(TurnstepProfileName, TurnstepProfileName,
                defaultProfile, "RFB Petri dish.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Petri dish.dat"), isPdMeasurementUnit);
            AddLink(turnStepProfile);

            //
            // Create 'Manure' profile overlay:
            turnStepProfile = CreateAdditionalProfile(ManureProfileName, ManureProfileName,
                defaultProfile, "RFB Sapphire 5mm.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat"), isPdMeasurementUnit);
            AddLink(turnStepProfile);

            // Assigned after the profiles are linked, giving the device a fixed default endpoint.
            DeviceAddress = "192.168.0.100";
        }

        /// <summary>
        /// Has the same matching rules as the LibUsb variant: case-insensitive invariant-culture
        /// comparison, false as the final argument, and null for unknown names.
        /// </summary>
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


        /// <summary>
        /// Returns 3 for this bridge-mode type only. The LibUsb variant above does not override
        /// this property.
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
