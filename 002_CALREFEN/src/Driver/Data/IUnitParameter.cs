namespace CALREFEN.Driver.Data
{
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using CALREFEN.Common;
    using CALREFEN.Common.Data;
    using CALREFEN.Composables;

    /// <summary>
    ///     Defines parameters used for configuring measurement units
    /// </summary>
    public interface IUnitParameter : INamedSource, IIsInitialized
    {
        /// <summary>
        /// Gets or sets the currently active trigger mode
        /// </summary>
        [XmlElement("TriggerMode")]
        [DataMember(Name = "TriggerMode")]
        TriggerMode TriggerMode { get; set; }

        /// <summary>
        /// Gets a list of alternative trigger modes
        /// <para>
        /// If new Trigger modes (i.e. modes that haven't been active before) are added to this list,
        /// they will remain in the collection, even when the measurement unit is disposed.
        /// </para>
        /// </summary>
        [XmlElement("AvailableTriggerModes")]
        [DataMember(Name = "AvailableTriggerModes")]
        TriggerModeCollection AvailableTriggerModes { get; }

        /// <summary>
        ///     Gets the time interval waited between each stream cycle.
        /// </summary>
        [DataMember(Name = "StreamIntervalMs")]
        [XmlElement("StreamIntervalMs")]
        uint StreamIntervalMs { get; set; }

        /// <summary>
        ///     Gets the number of stream cycle if in stream mode. 0 means infinite.
        /// </summary>
        [DataMember(Name = "StreamCycleCount")]
        [XmlElement("StreamCycleCount")]
        uint StreamCycleCount { get; set; }

        /// <summary>
        ///     Gets the estimated duration of the measurement in milliseconds.
        /// </summary>
        [DataMember(Name = "MeasurementDurationMs")]
        [XmlElement("MeasurementDurationMs")]
        double MeasurementDurationMs { get; }

        /// <summary>
        ///     Gets the estimated time between two measurements in milliseconds.
        /// </summary>
        [DataMember(Name = "DurationBetweenMeasurementsMs")]
        [XmlElement("DurationBetweenMeasurementsMs")]
        double DurationBetweenMeasurementsMs { get; }

        /// <summary>
        ///     Gets a value indicating whether the stream mode is accelerated by hardware.
        /// </summary>
        [DataMember(Name = "IsStreamModeAcceleratedByHardware")]
        [XmlElement("IsStreamModeAcceleratedByHardware")]
        bool IsStreamModeAcceleratedByHardware { get; }
    }
}
