/*
 * Defines a PLC-backed positioning device and a line speed channel for it. CreateChildComponents
 * builds one PlcPositioningService, passes it to CreateChildren, and then reaches it through
 * PositioningChannels[0] to link a LineSpeedChannel and a PositioningSystemDigitalOutputChannel to
 * it and to the device. PlcType and DeviceAddress keep no state of their own. They read and write
 * through the first service of the first positioning channel, so they take effect only once that
 * service exists. LineSpeedChannel passes reads and writes on to its first linked positioning
 * service.
 */
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Babel;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.Driver.PositioningChannel.Plc;

namespace CALREFEN.Driver.PositioningChannel
{
    #region Positioning Devices and Channels

    #region PLC

    [ComposableType(ComposableKind.Device, "Positioning.CECX", "Positioning.Traverse.CECX")]
    public class PlcPositioningDevice : PositioningDeviceBase
    {
        #region Constructors

        /// <summary>
        /// TCP is the default connection type; the PLC is reached at the IP address held by its
        /// service.
        /// </summary>
        public PlcPositioningDevice()
        {
            ConnectionType = DeviceConnectionType.Tcp;
        }

        #endregion Constructors

        #region Properties

        [ComposableLink(ComposableKind.NumericalOutputChannel, 2, 1, 1)]
        public IComposableCollection<INumericalOutputChannel> NumericalOutputChannels { get; set; }

        [ComposableLink(ComposableKind.DigitalOutputChannel, 1, 0, 1)]
        public IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

        #region ExternalDevice

        /// <summary>
        /// //Overtake device info for backward compat for OSH => CALREFEN migration
        /// </summary>
        [Composables.Property("DeviceInfo", "DeviceInfo", Babel.CategoryNames.General, "DeviceInfo_Description", IsVisible = false, IsPersisted = false, IsReadonly = true)]
        public override string DeviceInfo { get { return DeviceAddress; } }

        #endregion ExternalDevice

        #region Settings

        /// <summary>
        /// Not persisted here because the value lives on the service. If the first service of the
        /// first channel is of another type, the getter reports Unspecified and the setter drops
        /// the value.
        /// </summary>
        [Composables.Property("PlcType", "PLC Type", "Hardware Settings", "PlcType_Description", SortOrder = 100, IsPersisted = false)]
        public PlcTypeEnum PlcType
        {
            get
            {
                var service = PositioningChannels[0].PositioningServices[0] as PlcPositioningService;
                if (service == null)
                {
                    return PlcTypeEnum.Unspecified;
                }
                return service.PlcType;
            }
            set
            {
                var service = PositioningChannels[0].PositioningServices[0] as PlcPositioningService;
                if (service == null)
                {
                    return;
                }
                service.PlcType = value;
            }
        }

        /// <summary>
        /// Backed by the service's IPAddress, which DeviceInfo also returns. With a non-PLC service
        /// the getter yields an empty string and assignments are ignored.
        /// </summary>
        [Composables.Property("ipaddress", "IP address", "Hardware Settings", "The IP address of the PLC", EditorType = Common.Constants.EditorType.IpAddress, SortOrder = 101, IsPersisted = false)]
        public override string DeviceAddress
        {
            get
            {
                var service = PositioningChannels[0].PositioningServices[0] as PlcPositioningService;
                if (service == null)
                {
                    return string.Empty;
                }
                return service.IPAddress;
            }
            set
            {
                var service = PositioningChannels[0].PositioningServices[0] as PlcPositioningService;
                if (service == null)
                {
                    return;
                }
                service.IPAddress = value;
            }
        }

        #endregion Settings

        #endregion Properties

        #region Methods

        /// <summary>
        /// Order matters here: CreateChildren must run before PositioningChannels[0] is indexed.
        /// The line speed channel is linked to the first child component of that channel, and each
        /// new channel is also linked back to this device.
        /// </summary>
        public override void CreateChildComponents()
        {
            var positioningService = new PlcPositioningService()
            {
                Name = "PLC"
            };

            CreateChildren(positioningService);

            var linespeedChannel = new LineSpeedChannel();
            ((IComposable)linespeedChannel).AddLink(((IComposable)(PositioningChannels[0])).GetChildComponents()[0], false);
            ((IComposable)this).AddLink(linespeedChannel, false);

            // Unlike the line speed channel, this channel is linked to the service object created
            // above rather than looked up through the channel.
            var positioningSystemDigitalOutputChannel = new PositioningSystemDigitalOutputChannel();
            ((IComposable)positioningSystemDigitalOutputChannel).AddLink(positioningService, false);
            ((IComposable)this).AddLink(positioningSystemDigitalOutputChannel, false);
        }

        /// <summary>
        /// Accepts every target, so this device refuses no link.
        /// </summary>
        public override bool CanAddLink(IComposable target)
        {
            return true;
        }

        #endregion Methods

        #region Enums

        /// <summary>
        /// Stored as ushort. The members after Disabled take consecutive values, so CmmX is 1 and
        /// CalculateLongitudinalPositionFromLineSpeed is 4.
        /// </summary>
        public enum PlcAxisType : ushort
        {
            [LocalizedDescription("Disabled_Description")]
            Disabled = 0,

            [LocalizedDescription("CmmX_Description")]
            CmmX,

            [LocalizedDescription("Passive_Description")]
            Passive,

            [LocalizedDescription("CalculateLongitudinalPositionWithIncrementalEncoder_Description")]
            CalculateLongitudinalPositionWithIncrementalEncoder,

            [LocalizedDescription("CalculateLongitudinalPositionFromLineSpeed_Description")]
            CalculateLongitudinalPositionFromLineSpeed
        }

        /// <summary>
        /// Cpx is 0 and Cecx is 1; Unspecified (2) is what PlcType reports when the first service
        /// is not a PLC service.
        /// </summary>
        public enum PlcTypeEnum
        {
            [LocalizedDescription("PLCCPX")]
            Cpx = 0,

            [LocalizedDescription("PLCCECX")]
            Cecx,

            [LocalizedDescription("PLCUNSPECIFIED")]
            Unspecified,
        }

        #endregion Enums
    }

    [ComposableType(ComposableKind.NumericalOutputChannel, "Linespeed")]
    public class LineSpeedChannel : NumericalOutputChannelBase
    {
        /// <summary>
        /// Null when no service is linked, so OnReading and OnWriting need the link that
        /// PlcPositioningDevice.CreateChildComponents adds.
        /// </summary>
        IPositioningService PosService => PositioningServices.FirstOrDefault();

        [ComposableLink(ComposableKind.TraversingService, 1, 1, 1)]
        public IComposableCollection<Data.Positioning.IPositioningService> PositioningServices { get; set; }

        /// <summary>
        /// Keeps the timestamp that came with the service's reading, not the time of this call, and
        /// adds this channel's id, name and fixed measurement type.
        /// </summary>
        protected override Common.Data.NumericalChannelData OnReading()
        {
            var data = PosService.ReadLinespeed();
            return new Common.Data.NumericalChannelData(UniqueID, Name, MeasurementType, data.TimeStamp, data.Data);
        }

        protected override void OnWriting(double data)
        {
            PosService.WriteLineSpeed(data);
        }

        /// <summary>
        /// Always Linespeed; the empty setter discards assignments.
        /// </summary>
        public override Constants.NumericalMeasurementType MeasurementType
        {
            get { return Constants.NumericalMeasurementType.Linespeed; }
            set { }
        }
    }
    #endregion PLC

    #endregion Positioning Devices and Channels

    #region Helpers

    /// <summary>
    /// Holds the trace category string for positioning logging; being abstract, it cannot be
    /// instantiated.
    /// </summary>
    abstract class PositiningLoggingCategories
    {
        internal const string PlcTrace = "CALREFEN.Driver.Positioning";
    }

    #endregion Helpers
}
