/*
 * Defines the Rev11 variant of the Ethernet Corona Extreme profiled device. Its constructor sets
 * hardware feature fields and registers three templates. CreateChildComponents builds a default
 * profile plus turnstep and manure overlays layered on it, all with the photodiode argument set to
 * true, and then assigns a fixed default address. CreateProfileSubDeviceHelper rebuilds a single
 * named profile over an existing sub-device and returns null for unknown names. External
 * referencing is fixed at off.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    [ComposableType(
        ComposableKind.Device,
        "Spectrometer.Centaurus.HLab3000Rev11 Ethernet",
        "Spectrometer.HLab.HLab3000Rev11"
        )]
    public class RalsaRo3000Rev11Device : CoronaExtremeProfiledDeviceBase
    {
        #region Construction

        /// <summary>
        /// This differs from the RalsaRo3000 device only in the combined mux lamp flag.
        /// </summary>
        public RalsaRo3000Rev11Device()
        {
            _hasOssMotor = true;
            // The only feature field whose value differs from the RalsaRo3000 constructor.
            _isCombinedMuxLamp = true;
            _hasLed = false;
            _hasDioBoard = false;

            // The three template names registered here are the same three that
            // CreateProfileSubDeviceHelper recognises.
            _listAvailableProfileTemplates.Add(DefaultProfileName);
            _listAvailableProfileTemplates.Add(TurnstepProfileName);
            _listAvailableProfileTemplates.Add(ManureProfileName);
        }

        public override void CreateChildComponents()
        {
            // One shared value, so all profiles built here use the same photodiode
            // measurement-unit setting.
            const Boolean isPdMeasurementUnit = true;

            //
            // Create standard profile:
            var defaultProfile = CreateStandardProfile(DefaultProfileName, "RFB Sapphire 5mm.dat",
                CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat"), isPdMeasurementUnit);
            // Linked first, because both overlays take this default profile as their base
            // argument.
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
            // Uses the same sapphire resource file as the default profile, under the manure
            // profile name.
            AddLink(turnStepProfile);

            // Assigned after the profiles are linked, giving the device a fixed default endpoint.
            DeviceAddress = "10.190.174.100";
        }

        /// <summary>
        /// Compares names case-insensitively under invariant culture. For example, a name that
        /// differs from ManureProfileName only in letter case selects the sapphire resource file
        /// with the manure name.
        /// </summary>
        protected override ISpectrometerDevice CreateProfileSubDeviceHelper(string profileName, ISpectrometerDevice existingProfileSubDevice)
        {
            const Boolean isPdMeasurementUnit = true;

            if (string.Compare(profileName, DefaultProfileName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // Passes an empty first argument when rebuilding the default profile, while the
                // overlays pass their own profile name.
                return CreateAdditionalProfile(string.Empty, DefaultProfileName,
                    existingProfileSubDevice, "RFB Sapphire 5mm.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat"),
                    isPdMeasurementUnit);
            }

            if (string.Compare(profileName, TurnstepProfileName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return CreateAdditionalProfile(TurnstepProfileName, TurnstepProfileName,
                    existingProfileSubDevice, "RFB Petri dish.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Petri dish.dat"),
                    isPdMeasurementUnit);
            }

            if (string.Compare(profileName, ManureProfileName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return CreateAdditionalProfile(ManureProfileName, ManureProfileName,
                    existingProfileSubDevice, "RFB Sapphire 5mm.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat"),
                    isPdMeasurementUnit);
            }

            // Any name outside the three templates produces null.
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

        #endregion
    }
}
