using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Common
{
    /// <summary>
    /// Provides a container class for source with access to source name.
    /// </summary>
    [Serializable]
    [ReflectionKnownType]
    [DataContract]
    public class NamedSource : INamedSource
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public NamedSource()
        {
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="sourceID">ID of source</param>
        /// <param name="sourceName">name of the source</param>
        public NamedSource(Guid sourceID, string sourceName)
        {
            // The parameterless constructor and public setters let serializers create and fill
            // instances. Both serialized names come from nameof, so renaming either property
            // changes the stored XML attribute and data member names.
            this.SourceID = sourceID;
            this.SourceName = sourceName;
        }

        /// <summary>
        /// The <see cref="Guid"/> of the source 
        /// </summary>
        [XmlAttribute(nameof(SourceID))]
        [DataMember(Name = nameof(SourceID))]
        public Guid SourceID { get; set; }

        /// <summary>
        /// The name of the source
        /// </summary>
        [XmlAttribute(nameof(SourceName))]
        [DataMember(Name = nameof(SourceName))]
        public string SourceName { get; set; }
    }
}
