/*
 * Defines a triple-beam VIS spectrometer device that keeps two network addresses, one for the
 * frame of the Db channel and one for the frame of the Transmission channel. Building the device
 * adds one measurement unit and creates its modules, lamp and DIO through the shared MCS600
 * helpers. It then tunes the unit's signal thresholds and builds a complete remote single-beam
 * device whose spectrum sources and DIO channels are moved into this one. Both address properties
 * read and write the frames created by that step, so they only take effect after the child
 * components exist.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Extensions;

namespace CALREFEN.Driver.MCS600.Devices
{
    /// <summary>
    /// Registers the device under two composable type names, so either name produces this class.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.CORONA PLUS.VIS TF", "Spectrometer.PelbeVel.CP VIS TB")]
    public class CoronaPlusVisTripleBeamDevice : Mcs600DeviceBase
    {
        /// <summary>
        /// Overrides the base default of false.
        /// </summary>
        public override bool IsCoronaPlus
        {
            get
            {
                return true;
            }
        }

        [Property("DeviceInfo", "DeviceInfo", "General", "DeviceInfo_Description", IsPersisted = false, IsReadonly = true)]
        public override string DeviceInfo
        {
            get
            {
                // Shows the Db address first and the Transmission address second, for example "a /
                // b".
                return IpAddress + " / " + DeviceAddress;
            }
        }

        /// <summary>
        /// The device address is the IP of the first frame of the Transmission-channel module. The
        /// getter returns an empty string and the setter does nothing when that module is not an
        /// MCS600 module or has no frame.
        /// </summary>
        [Property("ipaddressSB", "IP address SB", "Hardware Settings", "IpAddressSb_Description", IsPersisted = false, EditorType = EditorType.IpConfigurationEditor)]
        public override string DeviceAddress
        {
            get
            {
                var framSb = GetFrame(this, SpectralMeasurementChannelType.Transmission);
                if (framSb == null)
                {
                    return string.Empty;
                }
                return framSb.IpAddress;
            }
            set
            {
                var framSb = GetFrame(this, SpectralMeasurementChannelType.Transmission);
                if (framSb == null)
                {
                    return;
                }
                framSb.IpAddress = value;
            }
        }

        /// <summary>
        /// Same pattern as DeviceAddress, but bound to the Db-channel frame.
        /// </summary>
        [Property("ipaddress", "IP address DB", "Hardware Settings", "IpAddressDb_Description", IsPersisted = false, EditorType = EditorType.IpConfigurationEditor)]
        public string IpAddress
        {
            get
            {
                var framDb = GetFrame(this, SpectralMeasurementChannelType.Db);
                if (framDb == null)
                {
                    return string.Empty;
                }
                return framDb.IpAddress;
            }
            set
            {
                var framDb = GetFrame(this, SpectralMeasurementChannelType.Db);
                if (framDb == null)
                {
                    return;
                }
                framDb.IpAddress = value;
            }
        }

        [ComposableLink(ComposableKind.DigitalInputChannel, 30, 0, 2)]
        public override IComposableCollection<IDigitalInputChannel> DigitalInputChannels { get; set; }

        [ComposableLink(ComposableKind.DigitalOutputChannel, 40, 0, 2)]
        public override IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

        #region Public methods

        /// <summary>
        /// The unit and its frames must exist before the two addresses are assigned, because both
        /// setters drop the value when no frame is found.
        /// </summary>
        public override void CreateChildComponents()
        {
            CreateChildComponents(this, new GarmerioReflectionTransmissionMeasurementUnit());
            IpAddress = "192.168.0.101";
            DeviceAddress = "192.168.0.100";
        }

        #endregion
        #region Public static methods

        /// <summary>
        /// Public and static so it can be run against any SpectrometerDeviceBase together with a
        /// unit supplied by the caller.
        /// </summary>
        public static void CreateChildComponents(SpectrometerDeviceBase device, ISpectralMeasurementUnit unit)
        {
            device.AddLink(unit);
            // The flags map in order to internalMaximumReferenceSupport false, slot0Vis false,
            // isCoronaPlus true, isTransmission false, hasShutter false,
            // internalMaximumReferenceByArmor false, isGarmerioSS false, createLamp true,
            // createDio true and isLampAlwaysOn false. This descriptor is not one of the two
            // Garmerio single-beam descriptors, so CreateChildren takes the MCS600 path: it adds a
            // lamp without a shutter, adds no multiplexer, and adds DIO channels with 4-bit
            // arrays.
            CreateChildren(device, unit, ModulesDescriptorType.GarmerioPelbeVelOptoVisNir119, false, false, true, false, false, false, false, true, true, false);
            unit.CriticalIntegrationTime = 90;
            unit.CriticalNettoSignalInInterpolRangeLevelPercent = 0.5;
            unit.WarningMinSignalLevelPercent = 75.0;
            unit.CriticalDarkLevelPercent = 5.0;
            unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.AlwaysMeasure;

            // The helper device is fully built first so that it has spectrum sources and DIO
            // channels to hand over to this device.
            var remoteVisDevice = new CoronaPlusRemoteVisSingleBeamDevice();
            remoteVisDevice.CreateChildComponents();
            AddSpectrumSourcesAndDioChannelsFromSingleBeamToTripeBeamDevice(remoteVisDevice, device);
            // During sample measurement, the Transmission channel is mapped to not be measured.
            unit.BehaviourMappingSetDontMeasure(SpectralOperationBehavior.SampleMeasurementBehaviour, SpectralMeasurementChannelType.Transmission, true);
            device.DefaultMeasuringBeamState = MeasuringBeamState.Db;
            device.LampShutterSwitchingTimeMs = 2500;
            device.LampShutterSwitchingOffTimeMs = 1000;

            device.LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.PelbeVelAdditional;
        }

        #endregion
    }
}
