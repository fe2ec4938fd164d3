/*
 * Serializes a list of composable configurations together with an XML format version and a store
 * version. The requested versions are not written to XML and, until set, read as the current
 * constants. Clone deep-copies every configuration and carries both the stored and the requested
 * versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Composables.Data
{
    [XmlRoot(ElementName = "ComposableConfigurationStore")]
    public class ComposableConfigurationStore : ICloneable<ComposableConfigurationStore>
    {
        public const int CurrentXmlVersion = 1;
        public const int CurrentStoreVersion = 1;

        private int? _requestedXmlVersion;
        private int? _requestedStoreVersion;

        #pragma warning disable 612
        /// <summary>
        /// Starts at the current versions, so XML lacking a version element deserializes with
        /// version 1, since the serializer only overwrites elements it finds.
        /// </summary>
        [Obsolete("Default constructor for XML serialization only!")]
        public ComposableConfigurationStore()
            : this(new List<ComposableConfiguration>(), CurrentXmlVersion, CurrentStoreVersion)
        {
        }

        public ComposableConfigurationStore(List<ComposableConfiguration> composableConfigurations,
                                            int xmlVersion, int storeVersion)
        {
            ComposableConfigurations = composableConfigurations;

            XmlVersion = xmlVersion;
            StoreVersion = storeVersion;
        }
        #pragma warning restore 612

        [XmlElement(ElementName = "XmlVersion")]
        public int XmlVersion { get; set; }

        [XmlElement(ElementName = "StoreVersion")]
        public int StoreVersion { get; set; }

        [XmlArray(ElementName = "ComposableConfigurations")]
        [XmlArrayItem(ElementName = "ComposableConfiguration")]
        public List<ComposableConfiguration> ComposableConfigurations { get; set; }

        [XmlIgnore]
        public int RequestedXmlVersion
        {
            // A null backing field means never set, so the current version is reported, e.g. a
            // store loaded with XmlVersion 0 still reports RequestedXmlVersion 1 until it is set.
            get => _requestedXmlVersion ?? CurrentXmlVersion;
            set => _requestedXmlVersion = value;
        }

        [XmlIgnore]
        public int RequestedStoreVersion
        {
            get => _requestedStoreVersion ?? CurrentStoreVersion;
            set => _requestedStoreVersion = value;
        }

        public ComposableConfigurationStore Clone()
        {
            return new ComposableConfigurationStore(ComposableConfigurations.Select(x => x.Clone()).ToList(),
                                                    XmlVersion, StoreVersion)
            {
                // Reading through the getters turns an unset request into an explicit one holding
                // the current value, which reads the same in the clone.
                RequestedStoreVersion = RequestedStoreVersion,
                RequestedXmlVersion = RequestedXmlVersion
            };
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public override string ToString()
        {
            return $"Store with {ComposableConfigurations.Count} configurations (XML version {XmlVersion} | Store version {StoreVersion})";
        }
    }
}
