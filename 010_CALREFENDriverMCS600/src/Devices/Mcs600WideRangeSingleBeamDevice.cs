/*
 * Configures a single-beam MCS600 with one VIS and one NIR sample channel. The protected
 * _isTransmission flag switches the device between transmission and reflection. The four index
 * properties read and write slot and module numbers through the base class, and they pick the
 * channel type from that flag on every access, so the flag must hold its final value before
 * CreateChildComponents runs. CreateChildComponents links a TransmissionMeasurementUnit and lets
 * CreateChildren build its modules. It then tunes the unit and the lamp, and places VIS in slot 0
 * and NIR in slot 1 as its last step.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.MeasurementUnits;
using System.Linq;

namespace CALREFEN.Driver.MCS600.Devices
{
    /// <summary>
    /// Represents an MCS600 with a specific channel assignment.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.MCS600.VIS-NIR SB", "Spectrometer.MCS6xx Transmission.Single beam with CLH 600 (VIS-NIR)")]
    public class Mcs600WideRangeSingleBeamDevice : Mcs600DeviceBase
    {
        #region Fields

        /// <summary>
        /// Defaults to transmission. The reflection variants clear it in their constructors, which
        /// run after this initializer, so later property accesses and the CreateChildren call pick
        /// the Reflection channel type.
        /// </summary>
        protected bool _isTransmission = true;

        #endregion Fields

        #region Constructors

        public Mcs600WideRangeSingleBeamDevice()
        {
            _showSlotProperties = true;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Slot index of NIR sample module
        /// </summary>
        public uint SlotIndexSampleNIR
        {
            // GetSlotIndex takes the spectral range first and the channel type second, while
            // GetModuleIndex below takes them the other way round; keep each order when copying
            // these accessors.
            get => GetSlotIndex(CALREFEN.Common.Constants.SpectralRange.NIR, _isTransmission ? SpectralMeasurementChannelType.Transmission : SpectralMeasurementChannelType.Reflection);
            set => SetSlotIndex(value, CALREFEN.Common.Constants.SpectralRange.NIR, _isTransmission ? SpectralMeasurementChannelType.Transmission : SpectralMeasurementChannelType.Reflection);
        }

        public uint ModuleIndexSampleNIR
        {
            get => GetModuleIndex(_isTransmission ? SpectralMeasurementChannelType.Transmission : SpectralMeasurementChannelType.Reflection, CALREFEN.Common.Constants.SpectralRange.NIR);
            set => SetModuleIndex(_isTransmission ? SpectralMeasurementChannelType.Transmission : SpectralMeasurementChannelType.Reflection, CALREFEN.Common.Constants.SpectralRange.NIR, value);
        }

        /// <summary>
        /// Slot index of VIS sample module
        /// </summary>
        public uint SlotIndexSampleVIS
        {
            get => GetSlotIndex(CALREFEN.Common.Constants.SpectralRange.VIS, _isTransmission ? SpectralMeasurementChannelType.Transmission : SpectralMeasurementChannelType.Reflection);
            set => SetSlotIndex(value, CALREFEN.Common.Constants.SpectralRange.VIS, _isTransmission ? SpectralMeasurementChannelType.Transmission : SpectralMeasurementChannelType.Reflection);
        }

        public uint ModuleIndexSampleVIS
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
            CreateChildren(this, device, ModulesDescriptorType.Mcs6xxSingleBeamWideRange, false, false, false, _isTransmission, true, false, false, true, true, false);
            device.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.MeasureDarkAfterMeasuringExternalReferences;
            // Five hours as whole seconds: 5 × 3600 = 18000.
            device.MaxRefreshTimeInSecondsForExternalReference = (int)new System.TimeSpan(5, 0, 0).TotalSeconds;
            device.VerifyIntegrationTime = false;
            DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.On;

            // Needs CreateChildren to have put at least one SpectralContinuousLampBase under the
            // unit. With none, FirstOrDefault returns null and this assignment throws. Only the
            // first lamp found gets the flag.
            device.FindChildComponentsOfTypeRecursive<SpectralContinuousLampBase>().FirstOrDefault().InitOpensMeasuringbeam = true;

            //Reduce switching times
            LampShutterSwitchingTimeMs = 150;
            LampShutterSwitchingOffTimeMs = 150;

            // Runs last, after the children are created. VIS goes to slot 0 and NIR to slot 1,
            // both on module 0, on whichever channel type _isTransmission selects.
            SlotIndexSampleVIS = 0;
            ModuleIndexSampleVIS = 0;

            SlotIndexSampleNIR = 1;
            ModuleIndexSampleNIR = 0;
        }
    }
}
