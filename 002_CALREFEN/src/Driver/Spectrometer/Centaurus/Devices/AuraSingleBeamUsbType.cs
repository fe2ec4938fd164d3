/*
 * Registers the USB single-beam Aura as a composable device; building its children links a
 * transmission unit and fills creation flags as the Ethernet variant does. It then adjusts those
 * flags by connection type before handing them, with the VIS single-beam descriptor, to the
 * populate step.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Extensions;
using CALREFEN.Math;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    [ComposableType(ComposableKind.Device, "Spectrometer.Centaurus.Aura SB USB", "Spectrometer.Aura.SB USB")]
    public class AuraSingleBeamUsbType : CentaurusDeviceBaseUsb
    {
        public override void CreateChildComponents()
        {
            var transmissionMeasurementUnit = new TransmissionMeasurementUnit();
            AddLink(transmissionMeasurementUnit);

            var flags = new CentaurusCreationFlags
            {
                InternalMaximumReferenceSupport = false,
                IsTransmission = true,
                SupportsExternLamp = true,
                ConnectionType = ConnectionType,
                TiltMirror = false,
                IsGarmerioSS = false,
                HasOssMotor = false,
                IsLampAlwaysOn = false,
                ForcedDioLength = 0,
                Mcs732 = false,
                HasA10 = false,
                IsCombinedMuxLamp = false,
                UseLedOfCombinedMuxLamp = false,
                SeparateDioBoard=false
            };

            // A serial link, either plain RS232 or CzCanRS232, marks the device as LCS; any other
            // connection type, USB included, leaves IsLcs false and the flags unchanged.
            flags.IsLcs = ConnectionType == DeviceConnectionType.RS232 ||
                          ConnectionType == DeviceConnectionType.CzCanRS232;

            // if this is LCS and not an AURA, don't use Ext Lamp.
            if (flags.IsLcs)
            {
                flags.SupportsExternLamp = false;
                // UseDio defaults to true in the flags class, so LCS has to clear it here
                // explicitly.
                flags.UseDio = false;
            }

            PopulateMeasurementUnit(this, ModulesDescriptorType.VisSingleBeam, flags);
        }
    }

}
