/*
 * Reflection form of the double-beam device without shutter. The constructor clears
 * _isTransmission, so the inherited SlotIndexSampleA pair addresses the Reflection channel while
 * the bypass pair stays on Bypass. CreateChildComponents replaces the base version entirely. It
 * passes false as the fifth CreateChildren flag where Mcs621DoubleBeamDevice passes true, and it
 * uses 2500 ms lamp switching times.
 */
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
    [ComposableType(ComposableKind.Device, "Spectrometer.MCS600.MCS600 DB woS R", "Spectrometer.MCS6xx Reflection.Double beam with CLH 606 / SVS 600")]
    public class Mcs621DoubleBeamDevice_WithoutShutter_R : Mcs621DoubleBeamDevice
    {
        #region Constructors

        public Mcs621DoubleBeamDevice_WithoutShutter_R()
        {
            _isTransmission = false;
        }

        #endregion Constructors

        /// <inheritdoc/>
        public override void CreateChildComponents()
        {
            var device = new ReflectionMeasurementUnit();

            // Centaurus MCS 6xx double beam
            ((IComposable)this).AddLink(device);
            CreateChildren(this, device, ModulesDescriptorType.Mcs6xxDoubleBeam, false, false, false, _isTransmission, false, false, false, true, true, false);
            device.VerifyIntegrationTime = false;
            // Set to None, whereas the transmission sibling uses
            // MeasureDarkAfterMeasuringExternalReferences.
            device.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.None;
            DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.On;
            device.FindChildComponentsOfTypeRecursive<SpectralContinuousLampBase>().FirstOrDefault().InitOpensMeasuringbeam = true;

            //Reduce switching times
            LampShutterSwitchingTimeMs = 2500;
            LampShutterSwitchingOffTimeMs = 2500;

            // Sample at slot 0 and bypass at slot 1, both on module 0, assigned after the children
            // are created.
            SlotIndexSampleA = 0;
            ModuleIndexSampleA = 0;

            SlotIndexBypassA = 1;
            ModuleIndexBypassA = 0;
        }
    }
}
