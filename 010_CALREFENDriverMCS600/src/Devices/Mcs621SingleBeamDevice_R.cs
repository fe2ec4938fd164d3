/*
 * Reflection form of the MCS621 single-beam device. The constructor clears _isTransmission, so
 * SlotIndexSampleA and ModuleIndexSampleA address the Reflection channel, and CreateChildren
 * receives false for it. Its override mirrors the transmission base class with a
 * ReflectionMeasurementUnit, including the Off default beam state. Like the base class, it assigns
 * no slot index, no module index and no lamp flag.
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
    [ComposableType(ComposableKind.Device, "Spectrometer.MCS600.MCS621 SB R", "Spectrometer.MCS6xx Reflection.Single beam with CLH 600 / CLD 600")]
    public class Mcs621SingleBeamDevice_R : Mcs621SingleBeamDevice
    {
        #region Constructors

        public Mcs621SingleBeamDevice_R()
        {
            _isTransmission = false;
        }

        #endregion Constructors

        /// <inheritdoc/>
        public override void CreateChildComponents()
        {
            var device = new ReflectionMeasurementUnit();

            // Centaurus MCS 6xx single beam
            ((IComposable)this).AddLink(device);
            CreateChildren(this, device, ModulesDescriptorType.Mcs6xxSingleBeam, false, true, false, _isTransmission, true, false, false, true, true, false);
            device.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.MeasureDarkAfterMeasuringExternalReferences;
            device.VerifyIntegrationTime = false;
            // 18000 s, that is 5 h × 3600, as the longest external reference refresh time.
            device.MaxRefreshTimeInSecondsForExternalReference = (int)new System.TimeSpan(5, 0, 0).TotalSeconds;
            DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.Off;

            //Reduce switching times
            LampShutterSwitchingTimeMs = 150;
            LampShutterSwitchingOffTimeMs = 150;
        }
    }
}
