/*
 * Reflection counterpart of Mcs600WideRangeSingleBeamDevice. The constructor clears
 * _isTransmission, so the inherited VIS and NIR index properties address Reflection channels, and
 * the override builds the children around a ReflectionMeasurementUnit. The override does not call
 * the base version, so each setting it needs is repeated here with the same values: 18000 s
 * external reference refresh, beam on, 150 ms switching, VIS in slot 0 and NIR in slot 1.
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
    [ComposableType(ComposableKind.Device, "Spectrometer.MCS600.VIS-NIR SB R", "Spectrometer.MCS6xx Reflection.Single beam with CLH 600 (VIS-NIR)")]
    public class Mcs600WideRangeSingleBeamDevice_R : Mcs600WideRangeSingleBeamDevice
    {
        #region Constructors

        public Mcs600WideRangeSingleBeamDevice_R()
        {
            // Runs after the base constructor and replaces the field's true initializer;
            // CreateChildComponents and the index properties read the flag afterwards.
            _isTransmission = false;
        }

        #endregion Constructors

        /// <inheritdoc/>
        public override void CreateChildComponents()
        {
            var device = new ReflectionMeasurementUnit();

            // Centaurus MCS 6xx single beam
            ((IComposable)this).AddLink(device);
            CreateChildren(this, device, ModulesDescriptorType.Mcs6xxSingleBeamWideRange, false, false, false, _isTransmission, true, false, false, true, true, false);
            device.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.MeasureDarkAfterMeasuringExternalReferences;
            device.MaxRefreshTimeInSecondsForExternalReference = (int)new System.TimeSpan(5, 0, 0).TotalSeconds;
            device.VerifyIntegrationTime = false;
            DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.On;

            // Throws if CreateChildren created no continuous lamp, because FirstOrDefault then
            // yields null.
            device.FindChildComponentsOfTypeRecursive<SpectralContinuousLampBase>().FirstOrDefault().InitOpensMeasuringbeam = true;

            //Reduce switching times
            LampShutterSwitchingTimeMs = 150;
            LampShutterSwitchingOffTimeMs = 150;

            SlotIndexSampleVIS = 0;
            ModuleIndexSampleVIS = 0;

            SlotIndexSampleNIR = 1;
            ModuleIndexSampleNIR = 0;
        }
    }
}
