/*
 * Registers a single-beam Aura device reached over Ethernet as a composable type; building its
 * children links a transmission unit, then hands creation flags and the VIS single-beam descriptor
 * to the populate step.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Extensions;
using CALREFEN.Math;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    [ComposableType(ComposableKind.Device, "Spectrometer.Centaurus.Aura SB Ethernet", "Spectrometer.Aura.SB Ethernet")]
    public class AuraSingleBeamEthernetType : CentaurusDeviceBaseEthernet
    {
        public override void CreateChildComponents()
        {
            AddLink(new TransmissionMeasurementUnit());

            // Only transmission and the external lamp are enabled; UseDio stays at its default of
            // true and IsLcs stays false, because nothing here sets them.
            var flags = new CentaurusCreationFlags
            {
                InternalMaximumReferenceSupport = false,
                IsTransmission = true,
                SupportsExternLamp = true,
                ConnectionType = ConnectionType,
                TiltMirror = false,
                IsGarmerioSS = false,
                HasOssMotor=false,
                IsLampAlwaysOn = false,
                ForcedDioLength = 0,
                Mcs732=false,
                HasA10 = false,
                IsCombinedMuxLamp = false,
                UseLedOfCombinedMuxLamp = false,
                SeparateDioBoard=false
            };
            PopulateMeasurementUnit(this, ModulesDescriptorType.VisSingleBeam, flags);
        }
    }

}
