/*
 * Defines an Ethernet Corona Extreme profiled device with three profiles. The constructor sets
 * hardware feature fields, with an OSS motor and no combined mux lamp, LED or DIO board, and
 * registers three template names. CreateChildComponents builds the default profile from an
 * extracted resource file, layers two additional profiles on it, and then assigns a fixed default
 * address. CreateProfileSubDeviceHelper rebuilds one named profile over an existing sub-device.
 * Every profile created here passes true for the photodiode argument.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    /// <summary>
    /// The HLab3000 device
    /// </summary>
    [ComposableType(
        ComposableKind.Device,
        "Spectrometer.Centaurus.HLab3000 Ethernet",
        "Spectrometer.HLab.HLab3000"
        )]
    public class RalsaRo3000Device : CoronaExtremeProfiledDeviceBase
    {
        #region Construction

        /// <summary>
        /// These feature fields are set in the constructor, before any child components are
        /// created.
        /// </summary>
        public RalsaRo3000Device()
        {
            _hasOssMotor = true;
            _isCombinedMuxLamp = false;
            _hasLed = false;
            _hasDioBoard = false;

            _listAvailableProfileTemplates.Add(DefaultProfileName);
            _listAvailableProfileTemplates.Add(TurnstepProfileName);
            _listAvailableProfileTemplates.Add(ManureProfileName);
        }

        public override void CreateChildComponents()
        {
            // Passed to every profile creation call in this method, so all three profiles use the
            // same photodiode setting.
            const Boolean isPhotoDiode = true;

            //
            // Create standard profile:
            var defaultProfile = CreateStandardProfile(DefaultProfileName, "RFB Sapphire 5mm.dat",
                CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat"), isPhotoDiode);
            // The default profile is linked before the overlays are created, and each overlay
            // takes it as its base argument.
            AddLink(defaultProfile);

            //
            // Create 'Turnstep' profile overlay:
            var turnStepProfile = CreateAdditionalProfile(TurnstepProfileName, TurnstepProfileName,
                defaultProfile, "RFB Petri dish.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Petri dish.dat"), isPhotoDiode);
            AddLink(turnStepProfile);

            //
            // Create 'Manure' profile overlay:
            turnStepProfile = CreateAdditionalProfile(ManureProfileName, ManureProfileName,
                defaultProfile, "RFB Sapphire 5mm.dat", CALREFEN.Common.Utility.ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat"), isPhotoDiode);
            // The manure overlay reuses the sapphire resource file of the default profile but
            // keeps its own profile name.
            AddLink(turnStepProfile);

            // Assigned after all profiles are linked, giving the device a fixed default endpoint.
            DeviceAddress = "10.190.174.100";
        }

        /// <summary>
        /// Uses case-insensitive invariant-culture matching against the three template names and
        /// returns null for any other name. A null name also returns null when the template names
        /// are non-null.
        /// </summary>
        protected override ISpectrometerDevice CreateProfileSubDeviceHelper(string profileName, ISpectrometerDevice existingProfileSubDevice)
        {
            const Boolean isPdMeasurementUnit = true;

            if (string.Compare(profileName, DefaultProfileName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // The default profile is rebuilt as an additional profile with an empty first
                // argument, layered over the existing sub-device.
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

            // Null tells the caller that no profile template matched the name.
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
