/*
 * Names a composable kind plus a list of IDs of configurations of that kind, and is stored as a
 * property value inside a configuration. The kind is held both as an enum and as the raw text read
 * from XML, so an unrecognized kind is written back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Composables.Data
{
    [XmlRoot(ElementName = "ComposableConfigurationReferences")]
    [ReflectionKnownType]
    public class ComposableConfigurationReferences : ICloneable<ComposableConfigurationReferences>
    {
        [Obsolete("Default constructor for XML serialization only!")]
        public ComposableConfigurationReferences()
            : this(ComposableKind.Unknown, new List<Guid>())
        {
        }

        public ComposableConfigurationReferences(ComposableKind composableKind, List<Guid> references)
        {
            ComposableKind = composableKind;
            References = references;
        }

        [XmlIgnore]
        public ComposableKind ComposableKind { get; set; }

        [XmlElement(ElementName = "ComposableKind")]
        public string SerializedComposableKind
        {
            get
            {
                // With an Unknown kind and no loaded text the literal "Unknown" is written, so
                // this element is always present, e.g. after reading "Foo" the output stays "Foo".
                return ComposableKind == ComposableKind.Unknown
                    ? string.IsNullOrEmpty(LoadedComposableKind)
                          ? ComposableKind.Unknown.ToString()
                          : LoadedComposableKind
                    : ComposableKind.ToString();
            }
            set
            {
                ComposableKind composableKind;
                // Unmatched or null text gives Unknown, while the text itself is still kept below.
                ComposableKind = Enum.TryParse(value, out composableKind) ? composableKind : ComposableKind.Unknown;

                LoadedComposableKind = value;
            }
        }

        [XmlIgnore]
        public string LoadedComposableKind { get; private set; }

        [XmlElement(ElementName = "References")]
        public List<Guid> References { get; set; }

        public ComposableConfigurationReferences Clone()
        {
            // A new list is built, so the clone's IDs can change independently of this object's
            // list.
            return new ComposableConfigurationReferences(ComposableKind, new List<Guid>(References))
            {
                LoadedComposableKind = LoadedComposableKind
            };
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public override string ToString()
        {
            return $"Reference to '{SerializedComposableKind}' ({References.Count})";
        }
    }
}
