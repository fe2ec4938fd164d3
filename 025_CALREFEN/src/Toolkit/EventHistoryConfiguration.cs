using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;
using CALREFEN.Toolkit.Configuration;
using System;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Settings for the system event history: list size, duplicate handling and one digital output
    /// per event level.
    /// </summary>
    [DataContract]
    [ReflectionKnownType]
    public class EventHistoryConfiguration : ConfigurationSection
    {
        public EventHistoryConfiguration(Guid sourceID) : base(sourceID)
        {
        }

        /// <summary>
        /// Defines max allowed items in list.
        /// </summary>
        [DataMember]
        public int MaxItemCount { get; set; }

        /// <summary>
        /// Defines if duplicated events should be removed.
        /// </summary>
        [DataMember]
        public bool OmitDuplicateItems { get; set; }

        /// <summary>
        /// IO setting for available events with an error level.
        /// </summary>
        [DataMember]
        public DigitalOutConfiguration ErrorAvailableOutputConfiguration { get; set; }

        /// <summary>
        /// IO setting for available events with a warning level.
        /// </summary>
        [DataMember]
        public DigitalOutConfiguration WarningAvailableOutputConfiguration { get; set; }

        /// <summary>
        /// IO setting for available events with an information level.
        /// </summary>
        [DataMember]
        public DigitalOutConfiguration InformationAvailableOutputConfiguration { get; set; }
    }
}
