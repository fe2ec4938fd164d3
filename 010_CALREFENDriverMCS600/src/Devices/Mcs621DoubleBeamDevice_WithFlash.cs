/*
 * Double-beam transmission variant whose children come from CreateChildrenWithFlashLamp instead of
 * CreateChildren. Because base.CreateChildComponents is not called, the beam state, lamp flag and
 * switching times set by Mcs621DoubleBeamDevice are not applied here. Only the unit thresholds
 * below and the slot layout are set.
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
    [ComposableType(ComposableKind.Device, "Spectrometer.MCS600.MCS600 DB wF", "Spectrometer.MCS6xx Transmission.Double beam with flash lamp")]
    public class Mcs621DoubleBeamDevice_WithFlash : Mcs621DoubleBeamDevice
    {
        /// <inheritdoc/>
        public override void CreateChildComponents()
        {
            var device = new TransmissionMeasurementUnit();

            // Centaurus MCS 6xx double beam
            ((IComposable)this).AddLink(device);
            CreateChildrenWithFlashLamp(device, ModulesDescriptorType.Mcs6xxDoubleBeam, _isTransmission, true, true, false);
            device.CriticalDarkLevelPercent = 5;
            device.VerifyIntegrationTime = false;
            device.VerifyDeltaTemperature = false;
            device.WarningMinSignalLevelPercent = 75;
            device.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.MeasureDarkAfterMeasuringExternalReferences;

            // Sample channel in slot 0 and bypass channel in slot 1, both on module 0.
            SlotIndexSampleA = 0;
            ModuleIndexSampleA = 0;

            SlotIndexBypassA = 1;
            ModuleIndexBypassA = 0;
        }
    }
}
