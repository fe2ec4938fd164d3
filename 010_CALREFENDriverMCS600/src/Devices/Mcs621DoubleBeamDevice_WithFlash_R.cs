/*
 * Reflection form of the flash-lamp double-beam device. The constructor clears _isTransmission, so
 * SlotIndexSampleA and ModuleIndexSampleA address the Reflection channel, and
 * CreateChildrenWithFlashLamp receives false for it.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.MeasurementUnits;

namespace CALREFEN.Driver.MCS600.Devices
{
    /// <summary>
    /// Represents an MCS600 with a specific channel assignment.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.MCS600.MCS600 DB wF R", "Spectrometer.MCS6xx Reflection.Double beam with flash lamp")]
    public class Mcs621DoubleBeamDevice_WithFlash_R : Mcs621DoubleBeamDevice
    {
        public Mcs621DoubleBeamDevice_WithFlash_R()
        {
            _isTransmission = false;
        }

        /// <inheritdoc/>
        public override void CreateChildComponents()
        {
            var device = new ReflectionMeasurementUnit();

            // Centaurus MCS 6xx double beam
            ((IComposable)this).AddLink(device);
            CreateChildrenWithFlashLamp(device, ModulesDescriptorType.Mcs6xxDoubleBeam, _isTransmission, true, true, false);
            device.CriticalDarkLevelPercent = 5;
            device.VerifyIntegrationTime = false;
            device.VerifyDeltaTemperature = false;
            device.WarningMinSignalLevelPercent = 75;

            // DarkOnExternalReferenceBehavior is not assigned here, unlike in the transmission
            // flash variant, so the unit keeps its initial value. Sample goes to slot 0 and bypass
            // to slot 1, both on module 0.
            SlotIndexSampleA = 0;
            ModuleIndexSampleA = 0;

            SlotIndexBypassA = 1;
            ModuleIndexBypassA = 0;
        }
    }
}
