/*
 * Single-beam reflection variant with a different lamp setup. The constructor clears
 * _isTransmission, and CreateChildren gets false as its fifth flag where Mcs621SingleBeamDevice
 * passes true. Lamps are switched on for all behaviours, and the inherited LampTypeContinous600 is
 * set to the type with shutter at the end.
 */
using System;
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.MeasurementUnits;


namespace CALREFEN.Driver.MCS600.Devices
{
    /// <summary>
    /// Represents an MCS600 with a specific channel assignment.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.MCS600.MCS621 SB SVS", "Spectrometer.MCS6xx Reflection.Single beam with SVS 600")]
    public class Mcs621SingleBeamDevice_SVS : Mcs621SingleBeamDevice
    {
        #region Constructors

        public Mcs621SingleBeamDevice_SVS()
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
            CreateChildren(this, device, ModulesDescriptorType.Mcs6xxSingleBeam, false, true, false, _isTransmission, false, false, false, true, true, false);
            // 24 h = 86400 s for the internal reference, against 5 h = 18000 s for the external
            // one below.
            device.MaxRefreshTimeInSecondsForInternalReference = (int)new TimeSpan(24, 0, 0).TotalSeconds;
            device.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.MeasureDarkAfterMeasuringExternalReferences;
            device.VerifyIntegrationTime = false;
            // This line also calls SetLampsOnForAllBehaviours on the unit, after the external
            // refresh limit is set.
            device.MaxRefreshTimeInSecondsForExternalReference = (int)new TimeSpan(5, 0, 0).TotalSeconds;            SpectrometerDeviceBase.SetLampsOnForAllBehaviours(device);

            // Beam defaults to On here, where the base single-beam devices use Off.
            DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.On;

            //Reduce switching times
            LampShutterSwitchingTimeMs = 2500;
            LampShutterSwitchingOffTimeMs = 2500;

            //We have a continuous lamp with a shutter
            base.LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.Type5_WithShutter;
        }
    }
}
