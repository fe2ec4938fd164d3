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
    [ComposableType(ComposableKind.Device, "Spectrometer.MCS600.MCS600 DB", "Spectrometer.MCS6xx Transmission.Double beam with CLH 600 / CLD 600")]
    public class Mcs621DoubleBeamDevice : Mcs621SingleBeamDevice
    {
        #region Properties

        /// <summary>
        /// Slot index of the bypass channel B1 in range SR0_Vis; it does not depend on
        /// _isTransmission.
        /// </summary>
        public uint SlotIndexBypassA
        {
            get => GetSlotIndex(CALREFEN.Common.Constants.SpectralRange.VIS, SpectralMeasurementChannelType.Bypass);
            set => SetSlotIndex(value, CALREFEN.Common.Constants.SpectralRange.VIS, SpectralMeasurementChannelType.Bypass);
        }

        /// <summary>
        /// Module index of the bypass channel B1.
        /// </summary>
        public uint ModuleIndexBypassA
        {
            get => GetModuleIndex(SpectralMeasurementChannelType.Bypass, CALREFEN.Common.Constants.SpectralRange.VIS);
            set => SetModuleIndex(SpectralMeasurementChannelType.Bypass, CALREFEN.Common.Constants.SpectralRange.VIS, value);
        }

        #endregion Properties

        /// <inheritdoc/>
        public override void CreateChildComponents()
        {
            var device = new TransmissionMeasurementUnit();

            // Centaurus MCS 6xx double beam
            ((IComposable)this).AddLink(device);
            // Uses the double beam descriptor; unlike the single beam base, the second flag is
            // false and no external reference refresh limit is set here.
            CreateChildren(this, device, ModulesDescriptorType.Mcs6xxDoubleBeam, false, false, false, _isTransmission, true, false, false, true, true, false);
            device.VerifyIntegrationTime = false;
            device.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.MeasureDarkAfterMeasuringExternalReferences; //On MCS600 the time to measure dark is only about 1 second and can be neglected, as the measurements in external reference mode take much longer than SMPL or REF integrations.

            // Double beam runs with the measuring beam on by default, while the single beam base
            // defaults to off.
            DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.On;

            // This throws if no continuous lamp was created among the children.
            device.FindChildComponentsOfTypeRecursive<SpectralContinuousLampBase>().FirstOrDefault().InitOpensMeasuringbeam = true;

            //Reduce switching times
            LampShutterSwitchingTimeMs = 150;
            LampShutterSwitchingOffTimeMs = 150;

            // Sample channel in slot 0 and bypass channel in slot 1, both on module 0.
            SlotIndexSampleA = 0;
            ModuleIndexSampleA = 0;

            SlotIndexBypassA = 1;
            ModuleIndexBypassA = 0;
        }
    }
}
