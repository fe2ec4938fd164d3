using Appccelerate.Formatters;
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Common.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Driver.Data
{
    /// <summary>
    /// Describes the information (parameters) of a measurement schema.
    /// </summary>
    [DataContract(Name = "UnitParameter")]
    [XmlRoot("UnitParameter")]
    [XmlInclude(typeof(SpectralUnitParameter))]
    [XmlInclude(typeof(SpectralResultChannelParameter))]
    [XmlInclude(typeof(GarmerioSpectralUnitParameter))]
    [XmlInclude(typeof(SpectrumSourceParameter))]
    [XmlInclude(typeof(GarmerioIIIPSpectrumSourceParameter))]
    [XmlInclude(typeof(GarmerioIVPSpectrumSourceParameter))]
    [XmlInclude(typeof(GarmerioResistanceUnitParameter))]
    [XmlInclude(typeof(ResistanceResultChannelParameter))]
    [XmlInclude(typeof(NumericalResultChannelParameter))]
    [KnownType(typeof(SpectralUnitParameter))]
    [KnownType(typeof(SpectralResultChannelParameter))]
    [KnownType(typeof(GarmerioSpectralUnitParameter))]
    [KnownType(typeof(SpectrumSourceParameter))]
    [KnownType(typeof(GarmerioIIIPSpectrumSourceParameter))]
    [KnownType(typeof(GarmerioIVPSpectrumSourceParameter))]
    [KnownType(typeof(GarmerioResistanceUnitParameter))]
    [KnownType(typeof(ResistanceResultChannelParameter))]
    [KnownType(typeof(NumericalResultChannelParameter))]
    public class UnitParameter : IUnitParameter
    {
        /// <summary>
        /// Gets or sets the id of this measurement unit.
        /// </summary>
        /// <value>The id.</value>
        [XmlAttribute("SourceID")]
        [DataMember(Name = "SourceID")]
        public Guid SourceID { get; set; }

        /// <summary>
        /// Gets or sets the name of this measurement unit.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute("SourceName")]
        [DataMember(Name = "SourceName")]
        public string SourceName { get; set; }

        /// <summary>
        /// Gets or sets the trigger mode.
        /// </summary>
        /// <value>The trigger mode.</value>
        [XmlElement("TriggerMode")]
        [DataMember(Name = "TriggerMode")]
        public TriggerMode TriggerMode { get; set; }

        /// <summary>
        /// Gets or sets the available trigger modes.
        /// </summary>
        /// <value>The available trigger modes.</value>
        [XmlElement("AvailableTriggerModes")]
        [DataMember(Name = "AvailableTriggerModes")]
        public TriggerModeCollection AvailableTriggerModes { get; set; }

        /// <summary>
        /// Delegates to the (id, name) constructor, so the result is initialized, enabled, has an
        /// empty trigger-mode list and TriggerMode.None.
        /// </summary>
        public UnitParameter() : this(Guid.Empty, string.Empty) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitParameter"/> class.
        /// </summary>
        public UnitParameter(Guid unitId, string name) : this(unitId, name, new TriggerModeCollection(new List<TriggerMode>()), TriggerMode.None, true, true, false, 0, 0, 1) { }


        /// <summary>
        /// A new, empty ChannelParameters list is always created here; callers add channels
        /// afterwards.
        /// </summary>
        public UnitParameter(Guid unitId, string name, TriggerModeCollection availableTriggerModes, TriggerMode triggerMode,
                             bool isInitialized, bool isEnabled, bool isStreamModeAcceleratedByHardware,
                             uint measurementDelayMs, uint streamCycleIntervalMs, uint streamCycleCount)
        {
            SourceID = unitId;
            // Created before the other fields so that ChannelParameters is never null after
            // construction.
            ChannelParameters = new ResultChannelParameterList();

            SourceName = name;
            TriggerMode = triggerMode;
            IsInitialized = isInitialized;
            IsEnabled = isEnabled;
            IsStreamModeAcceleratedByHardware = isStreamModeAcceleratedByHardware;
            MeasurementDelayMs = measurementDelayMs;
            StreamIntervalMs = streamCycleIntervalMs;
            // The default chain passes 1 here and 0 for both the delay and the interval.
            StreamCycleCount = streamCycleCount;

            AvailableTriggerModes = availableTriggerModes;
        }

        #region IUnitParameter Members

        /// <summary>
        /// Indicates whether this instance is initialized.
        /// </summary>
        [XmlElement("IsInitialized")]
        [DataMember(Name = "IsInitialized")]
        public bool IsInitialized { get; set; }

        /// <summary>
        /// Indicates whether this instance is enabled.
        /// </summary>
        [XmlElement("IsEnabled")]
        [DataMember(Name = "IsEnabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets the channel parameters.
        /// </summary>
        /// <value>The channel parameters.</value>
        [XmlArray("ResultChannelParameters")]
        [XmlArrayItem("ResultChannelParameter")]
        [DataMember(Name = "ChannelParameters")]
        public virtual ResultChannelParameterList ChannelParameters { get; set; }


        /// <summary>
        /// Gets a value indicating whether this instance has completed the measuring for all spectrum sources.
        /// i.e. all wanted columns of measured data are filled. The IsMeasDataComplete property in the Done
        /// Section should be set to true then.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is complete; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsComplete
        {
            // The base unit counts as complete once it is initialized. ChannelParameters is
            // virtual and subclasses may override this.
            get { return IsInitialized; }
        }

        #endregion

        #region Trigger Delay and Stream
        /// <summary>
        /// Gets or sets the measurement delay in TXXX/ms.
        /// </summary>
        /// <value>The measurement delay.</value>
        [DataMember(Name = "MeasurementDelayMs")]
        [XmlElement("MeasurementDelayMs")]
        public uint MeasurementDelayMs { get; set; }

        /// <summary>
        /// Gets or sets the stream interval in TXXX/ms.
        /// </summary>
        /// <value>The stream interval.</value>
        [DataMember(Name = "StreamIntervalMs")]
        [XmlElement("StreamIntervalMs")]
        public uint StreamIntervalMs { get; set; }

        /// <summary>
        /// Gets or sets the stream cycle count.
        /// </summary>
        /// <value>The stream cycle count.</value>
        [DataMember(Name = "StreamCycleCount")]
        [XmlElement("StreamCycleCount")]
        public uint StreamCycleCount { get; set; }

        /// <summary>
        /// Gets or sets the measurement durarion in T
        /// </summary>
        /// <value>The measurement duration.</value>
        [DataMember(Name = "MeasurementDurationMs")]
        public double MeasurementDurationMs { get; set; }

        /// <summary>
        /// Protected setter: only derived types set this, and this class leaves it 0.
        /// </summary>
        [DataMember(Name = "DurationBetweenMeasurementsMs")]
        public double DurationBetweenMeasurementsMs { get; protected set; }

        /// <summary>
        /// Fixed at construction; only the full constructor or a serializer sets it.
        /// </summary>
        [DataMember(Name = "IsStreamModeAcceleratedByHardware")]
        public bool IsStreamModeAcceleratedByHardware { get; private set; }
        #endregion

        /// <summary>
        /// The device name of this measurement unit.
        /// </summary>
        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public bool IsDeviceEnabled { get; set; }


        [DataMember]
        public string DeviceProfile { get; set; }

        [DataMember]
        public string ActiveDeviceProfile { get; set; }

        [DataMember]
        public string[] AvailableDeviceProfiles { get; set; }

        /// <summary>
        /// Converts to spectral module parameter.
        /// </summary>
        /// <returns></returns>
        public SpectralUnitParameter ToSpectralUnitParameter()
        {
            // Returns null when this instance is not that subtype. The same holds for the two
            // conversions below.
            return this as SpectralUnitParameter;
        }

        public GarmerioSpectralUnitParameter ToGarmerioSpectralUnitParameter()
        {
            return this as GarmerioSpectralUnitParameter;
        }

        public GarmerioResistanceUnitParameter ToGarmerioResistanceUnitParamter()
        {
            return this as GarmerioResistanceUnitParameter;
        }

        public override string ToString()
        {
            // FormatHelper receives AvailableTriggerModes as is, so a null collection from a
            // caller reaches it unchanged.
            return ""
                   + "Measurement Unit " + "\"" + SourceName + "\"" + "\r\n"
                   + "---------------------------------------\r\n\r\n"
                   + "Initialized            :  " + IsInitialized + "\r\n"
                   + "Trigger Mode           :  " + EnumDescriptionReflector.GetDescription(TriggerMode) + "\r\n"
                   + "Avaiable Trigger Modes :  " + FormatHelper.ConvertToString(AvailableTriggerModes, "; ") + "\r\n";
        }
    }

    [XmlRoot("UnitParameterList")]
    [CollectionDataContract(Name = "UnitParameterList")]
    public class UnitParameterList : List<UnitParameter>
    {
        public UnitParameterList(IEnumerable<UnitParameter> list) : base(list) { }

        public UnitParameterList() 
        {
        }

        /// <summary>
        /// First match wins and null means no unit has that SourceID.
        /// </summary>
        public UnitParameter this[Guid id]
        {
            get
            {
                return this.FirstOrDefault(delegate(UnitParameter unitParameter)
                {
                    return unitParameter.SourceID.Equals(id);
                });
            }
        }
    }
}
