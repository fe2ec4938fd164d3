/*
 * Abstract data-contract base for process controller settings: it passes a source ID to the
 * ConfigurationSection base and adds three serializable strings, a display name, a description and
 * a recent product name.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Toolkit.Configuration;

namespace CALREFEN.Toolkit.Process
{
    [DataContract]
    public abstract class ProcessControllerConfiguration : ConfigurationSection
    {
        protected ProcessControllerConfiguration(Guid sourceID)
            : base(sourceID)
        {
        }

        #region Properties

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string RecentProductName { get; set; }

        #endregion
    }
}
