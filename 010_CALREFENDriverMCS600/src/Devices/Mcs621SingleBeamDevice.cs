using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.MeasurementUnits;

namespace CALREFEN.Driver.MCS600.Devices
{
    /// <summary>
    /// Represents an MCS600 with a specific channel assignment.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.MCS600.MCS621 SB", "Spectrometer.MCS6xx Transmission.Single beam with CLH 600 / CLD 600",
            CompatibleNames = new[] { "Spectrometer.MCS600.MCS611 SB", "Spectrometer.MCS600.MCS651 SB", "Spectrometer.MCS600.MCS601 SB" }
            )]    
    public class Mcs621SingleBeamDevice : Mcs600DeviceBase
    {
        #region Fields

        // Reflection subclasses set this to false in their constructor; it picks T or R for the
        // SR0_Vis sample slot and module on every access.
        protected bool _isTransmission = true;

        #endregion Fields

        #region Constructors

        public Mcs621SingleBeamDevice()
        {
            // Makes the slot and module index properties visible for this configuration and its
            // subclasses.
            _showSlotProperties = true;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Slot index of sample module
        /// </summary>
        public uint SlotIndexSampleA
        {
            get => GetSlotIndex(CALREFEN.Common.Constants.SpectralRange.VIS, _isTransmission ? SpectralMeasurementChannelType.Transmission : SpectralMeasurementChannelType.Reflection);
            set => SetSlotIndex(value, CALREFEN.Common.Constants.SpectralRange.VIS, _isTransmission ? SpectralMeasurementChannelType.Transmission : SpectralMeasurementChannelType.Reflection);
        }

        // Module index of the sample module on the same channel type as SlotIndexSampleA.
        public uint ModuleIndexSampleA
        {
            get => GetModuleIndex(_isTransmission ? SpectralMeasurementChannelType.Transmission : SpectralMeasurementChannelType.Reflection, CALREFEN.Common.Constants.SpectralRange.VIS);
            set => SetModuleIndex(_isTransmission ? SpectralMeasurementChannelType.Transmission : SpectralMeasurementChannelType.Reflection, CALREFEN.Common.Constants.SpectralRange.VIS, value);
        }

        #endregion Properties

        /// <inheritdoc/>
        public override void CreateChildComponents()
        {
            var device = new TransmissionMeasurementUnit();

            // Centaurus MCS 6xx single beam
            ((IComposable)this).AddLink(device);
            // Uses the single beam descriptor; the second flag is true here, unlike the double
            // beam and wide range variants.
            CreateChildren(this, device, ModulesDescriptorType.Mcs6xxSingleBeam, false, true, false, _isTransmission, true, false, false, true, true, false);
            device.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.MeasureDarkAfterMeasuringExternalReferences; ////On MCS600 the time to measure dark is only about 1 second and can be neglected, as the measurements in external reference mode take much longer than SMPL or REF integrations.
            device.VerifyIntegrationTime = false;
            // 5 h = 18000 seconds before an external reference must be refreshed.
            device.MaxRefreshTimeInSecondsForExternalReference = (int)new System.TimeSpan(5, 0, 0).TotalSeconds;
            // The beam is off by default in single beam mode; subclasses that need it on override
            // this.
            DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.Off;

            //Reduce switching times
            LampShutterSwitchingTimeMs = 150;
            LampShutterSwitchingOffTimeMs = 150;
        }
    }
}
