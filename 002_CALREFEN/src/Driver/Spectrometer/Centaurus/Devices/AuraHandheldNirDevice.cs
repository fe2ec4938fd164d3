/*
 * Defines the AURA handheld NIR as a USB Centaurus device with one reflection unit, whose RFB
 * certificate comes from a file extracted by ResourceHelper. It adds battery reporting and a
 * battery status LED. The constructor wires two wrappers that look up child frames only once the
 * device is initialized. CreateChildComponents builds the unit, populates NIR double-beam modules
 * with handheld flags, and then adds numerical channels from the first module and lamp.
 */
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Handheld;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;
using CALREFEN.Driver.MeasurementUnits;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    [ComposableType(ComposableKind.Device, "Spectrometer.Centaurus.Aura Handheld NIR", "Spectrometer.Aura.Handheld NIR")]
    public class AuraHandheldNirDevice : CentaurusDeviceBaseUsb, IBatteryPoweredDevice, IBatteryStatusLed
    {
        private readonly BatteryPoweredDeviceWrapper _batteryWrapper;
        private readonly BatteryStatusLedWrapper _batteryStatusLedWrapper;

        public override bool AllowExternalReferencing
        {
            get => false;
        }

        public override bool SupportsWaveTrace { get; set; } = true;

        public AuraHandheldNirDevice()
        {
            // Battery state comes from the combined lamp-mux frame, and the LED from the
            // spectrometer frame with device id 2. Both lookups wait for IsInitialized, and until
            // then the wrappers return without caching anything.
            _batteryWrapper = new BatteryPoweredDeviceWrapper(
                () => this.SearchChildren<CenCombinedLampMuxFrame>(),
                () => IsInitialized);

            _batteryStatusLedWrapper = new BatteryStatusLedWrapper(2,
                () => this.SearchChildren<CenSpectrometerFrame>(),
                () => IsInitialized);
        }

        public override string GenericRootName
        {
            get => "AURA handheld NIR";
        }

        public override bool AllowLampOperatingHoursReset => false;

        /// <summary>
        /// The unit is linked before PopulateMeasurementUnit runs, and module 0 and lamp 0 of unit
        /// 0 are looked up after it, so the lookups see the populated modules. Module 0 is marked
        /// to provide its temperature as a result before its frame is used for the channels.
        /// </summary>
        public override void CreateChildComponents()
        {
            var unit = new ReflectionMeasurementUnit
            {
                RfbCertificateData = new NamedByteData
                {
                    Name = "RFB Sapphire 5mm.dat",
                    Data =
                        ResourceHelper.ExtractFile("RFB Sapphire 5mm.dat")
                },
            };

            AddLink(unit, false);

            var creationFlags = new CentaurusCreationFlags
            {
                InternalMaximumReferenceSupport = true,
                IsTransmission = false,

                SupportsExternLamp = false,
                ConnectionType = ConnectionType,
                TiltMirror = false,
                IsGarmerioSS = false,
                HasOssMotor = true,
                IsLampAlwaysOn = true,
                ForcedDioLength = 0,
                Mcs732 = false,
                HasA10 = false,
                IsCombinedMuxLamp = true,
                UseLedOfCombinedMuxLamp = false,
                SeparateDioBoard = false,
                IsAuraHandheld = true
            };

            PopulateMeasurementUnit(this, ModulesDescriptorType.NirDoubleBeam, creationFlags);

            DefaultMeasuringBeamState = MeasuringBeamState.On;

            // External references get a refresh time of 0, consistent with
            // AllowExternalReferencing returning false.
            unit.MaxRefreshTimeInSecondsForExternalReference = 0;

            var lamp = GetContinousLamp(0, 0) as CenSpectrometerContinuousLampBase;
            var specModule = GetModule(0, 0) as CenSpectrometerModule;

            specModule.ProvideTemperatureAsResult = true;

            AddNumericalChannels(unit, specModule.Frame, lamp.Frame, true, false, true, true);
        }

        /// <summary>
        /// Explicit interface members are reachable only through IBatteryPoweredDevice or
        /// IBatteryStatusLed, and they forward to the wrappers.
        /// </summary>
        bool IBatteryPoweredDevice.GetIsBatteryStateCritical()
        {
            return _batteryWrapper.GetIsBatteryStateCritical();
        }

        void IBatteryStatusLed.SetBatteryState(double batteryLevel, bool isBatteryCharging)
        {
            _batteryStatusLedWrapper.SetBatteryState(batteryLevel, isBatteryCharging);
        }

        /// <summary>
        /// These service actions call the inherited helpers that take a device, passing this
        /// device.
        /// </summary>
        [ComposableAction("CheckWavelengthDrift", "://L/SCheck wavelength drift", "://L/SCheck wavelength drift", IsServiceModeOnly = true)]
        public ComposableActionResult CheckWavelengthDrift()
        {
            return CheckWavelengthDrift(this);
        }

        [ComposableActionAttribute("RemoveWavelengthFrom3S", "://L/SRemove wavelength from 3S", "://L/SRemove wavelength from 3S compensation on hardware", IsServiceModeOnly = true)]
        public ComposableActionResult RemoveWavelengthFrom3S()
        {
            return RemoveWavelengthFrom3SOnHw(this);
        }
    }
}
