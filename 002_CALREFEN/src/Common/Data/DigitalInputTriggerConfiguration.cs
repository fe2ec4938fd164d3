using System;
using System.Xml.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// XML root name is "StartTriggerConfiguration", not the class name, so renaming the element
    /// breaks reading previously stored files.
    /// </summary>
    [Serializable]
    [ReflectionKnownType]
    [XmlRoot(ElementName = "StartTriggerConfiguration")]
    public class DigitalInputTriggerConfiguration : DigitalInConfiguration
    {
        /// <summary>
        ///     Configures, when the trigger is active, is, if edge is high or low.
        /// </summary>
        [XmlElement(ElementName = "Edge")]
        public TriggerEdge Edge { get; set; }

        public DigitalInputTriggerConfiguration()
        {
            // Defaults to High so a freshly created or deserialized trigger without an Edge
            // element fires on the high level.
            Edge = TriggerEdge.High;
        }
    }
}
