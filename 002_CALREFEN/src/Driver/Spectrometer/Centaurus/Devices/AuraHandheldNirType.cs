/*
 * Builds the child components of the handheld NIR device. First it links an external reflection
 * measurement unit that carries embedded certificate data. Next it populates the NIR double-beam
 * measurement unit with handheld-specific creation flags. Last it adds numerical channels to the
 * reflection unit from the frames of the first module and the first lamp. The module and lamp are
 * looked up only after PopulateMeasurementUnit has run, so this order must stay.
 */
namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    using CALREFEN.Common;
    using CALREFEN.Common.Data;
    using CALREFEN.Common.Extensions;
    using CALREFEN.Common.Logging;
    using CALREFEN.Common.Constants;
    using CALREFEN.Composables;
    using CALREFEN.Math;
    using CALREFEN.Driver.MeasurementUnits;

    /// <summary>
    /// Not registered as a device composable: the handheld's kind and name belong to
    /// AuraHandheldNirDevice, which the device factory creates.
    /// </summary>
    public class AuraHandheldNirType : CentaurusDeviceBaseUsb
    {
        public override string GenericRootName { get { return "AURA handheld NIR"; } }

        public override void CreateChildComponents()
        {
            //add the external optics, as it is an external measuring unit
            ReflectionMeasurementUnit rfb = new ReflectionMeasurementUnit
            {
                RfbCertificateData = new NamedByteData
                {
                    Name = "RFB_Sapphire_5mm.dat",
                    Data = Properties.Resource.RFB_Sapphire_5mm
                }
            };
            ((IComposable)this).AddLink(rfb, false);

            CentaurusCreationFlags flags = new CentaurusCreationFlags
            {
                InternalMaximumReferenceSupport = true,
                IsTransmission = false,
                SupportsExternLamp = false,
                ConnectionType = DeviceConnectionType.Usb,
                TiltMirror = false,
                IsGarmerioSS = false,
                HasOssMotor = true,
                IsLampAlwaysOn = false,
                ForcedDioLength = 0,
                Mcs732 = false,
                HasA10 = false,
                IsCombinedMuxLamp = true,
                UseLedOfCombinedMuxLamp = false,
                SeparateDioBoard = false,
                IsAuraHandheld = true,
            };

            // Creates the modules and lamps from the NIR double-beam layout and the flags above,
            // which GetModule(0, 0) and GetContinousLamp(0, 0) read below.
            CentaurusDeviceBase.PopulateMeasurementUnit(this, ModulesDescriptorType.NirDoubleBeam, flags);

            //External Reference by default
            DefaultMeasuringBeamState = MeasuringBeamState.Open;
            // Set on the reflection unit created at the start, together with the open default beam
            // state for the external reference.
            rfb.MaxRefreshTimeInSecondsForExternalReference = 0;

            //get objects
            CenSpectrometerContinuousLampBase mantisLamp = GetContinousLamp(0, 0) as CenSpectrometerContinuousLampBase;
            CenSpectrometerModule mantisModule = GetModule(0, 0) as CenSpectrometerModule;
            //Add a channel to record the extern NIR detector temperature
            mantisModule.ProvideTemperatureAsResult = true;
            // ProvideTemperatureAsResult is set on the module before this call. The channels are
            // attached to the reflection unit and built from the module and lamp frames.
            SpectrometerDeviceBase.AddNumericalChannels(rfb, mantisModule.Frame, mantisLamp.Frame,
                true, false, true, true);
        }
    }
}
