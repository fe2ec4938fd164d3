/*
 * Holds one composable's description (an ID, a kind, a type name, a display name and named
 * properties) in a shape XmlSerializer can read and write, plus extension methods that look up and
 * merge those properties. The kind is kept both as an enum and as the raw text read from XML, so
 * text that names no enum member still round-trips. Clone deep-copies the property list through
 * each property's own Clone. The lookup helpers scan Properties in list order and return the first
 * hit, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Composables.Data
{
    [XmlRoot(ElementName = "ComposableConfiguration")]
    public class ComposableConfiguration : IUnique, ICloneable<ComposableConfiguration>
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; this one starts with an empty
        /// ID, an Unknown kind and an empty property list, so a deserialized object has no null
        /// list.
        /// </summary>
        [Obsolete("Default constructor for XML serialization only!")]
        public ComposableConfiguration()
            : this(Guid.Empty, ComposableKind.Unknown, "Unknown", string.Empty, new List<ComposableConfigurationProperty>())
        {
        }

        public ComposableConfiguration(Guid uniqueID,
                                       ComposableKind composableKind, string composableType,
                                       string name,
                                       List<ComposableConfigurationProperty> properties)
        {
            UniqueID = uniqueID;

            ComposableKind = composableKind;
            ComposableType = composableType;
            Name = name;

            // The list is stored as given, not copied, so later changes by the caller show up
            // here.
            Properties = properties;
        }

        [XmlElement(ElementName = "UniqueID")]
        public Guid UniqueID { get; set; }

        [XmlIgnore]
        public ComposableKind ComposableKind { get; set; }

        [XmlElement(ElementName = "ComposableKind")]
        public string SerializedComposableKind
        {
            // For an Unknown kind the text last read is written back: reading "Foo", which matches
            // no member, gives Unknown in code but writes "Foo" again; if nothing was read, the
            // getter yields null.
            get { return ComposableKind == ComposableKind.Unknown ? LoadedComposableKind : ComposableKind.ToString(); }
            set
            {
                ComposableKind composableKind;
                // Enum.TryParse is case-sensitive here and also accepts numeric text; null or
                // unmatched text falls back to Unknown, while the raw text is still kept below.
                ComposableKind = Enum.TryParse(value, out composableKind) ? composableKind : ComposableKind.Unknown;

                LoadedComposableKind = value;
            }
        }

        [XmlIgnore]
        public string LoadedComposableKind { get; private set; }

        [XmlElement(ElementName = "ComposableType")]
        public string ComposableType { get; set; }

        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlArray(ElementName = "Properties")]
        [XmlArrayItem(ElementName = "ComposableConfigurationProperty")]
        public List<ComposableConfigurationProperty> Properties { get; set; }

        public ComposableConfiguration Clone()
        {
            return new ComposableConfiguration(UniqueID,
                                               ComposableKind, ComposableType,
                                               Name, Properties.Select(x => x.Clone()).ToList())
            {
                // Copied so a clone keeps writing the same unrecognized kind text.
                LoadedComposableKind = LoadedComposableKind
            };
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public override string ToString()
        {
            return $"{ComposableKind}.{ComposableType} [{UniqueID} {Name}]";
        }
    }

    public static class ComposableConfigurationExtensions
    {
        public static void CopyPropertiesFrom(this ComposableConfiguration target, ComposableConfiguration source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // Properties are matched by case-sensitive name; a match takes the source value, a
            // missing one is appended as a clone, and target properties absent from the source are
            // left alone.
            foreach (ComposableConfigurationProperty property in source.Properties)
            {
                bool propertyFound = false;
                foreach (ComposableConfigurationProperty targetProperty in target.Properties)
                {
                    if (targetProperty.Name.Equals(property.Name))
                    {
                        propertyFound = true;
                        // The value comes through the Value getter, so an enum arrives as its
                        // underlying integer, and a reference-type value is shared rather than
                        // cloned.
                        targetProperty.Value = property.Value;
                        // Only the first target property with this name is updated.
                        break;
                    }
                        
                }

                if (!propertyFound)
                    target.Properties.Add(property.Clone());
            }
        }

        public static ComposableConfigurationProperty GetPropertyByName(this ComposableConfiguration configuration,
                                                                        string name)
        {
            // Blank or whitespace-only names are rejected before the search.
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException(nameof(name));

            return configuration.Properties.FirstOrDefault(property => property.Name.Equals(name));
        }

        public static ComposableConfigurationProperty GetPropertyByValue(this ComposableConfiguration configuration,
                                                                         object value)
        {
            // Stored enums are compared as their underlying integer, so an enum argument does not
            // match them; a null argument never matches.
            return configuration.Properties.FirstOrDefault(property => property.Value != null && property.Value.Equals(value));
        }

        public static ComposableConfigurationReferences GetReference(this ComposableConfiguration configuration,
                                                                     ComposableKind composableKind)
        {
            // Only properties whose value is a references object count; the first one of the given
            // kind is returned, or null.
            return configuration.Properties.Select(property => property.Value)
                                .OfType<ComposableConfigurationReferences>()
                                .FirstOrDefault(reference => reference.ComposableKind.Equals(composableKind));
        }

        public static ComposableConfigurationReferences[] GetReferences(this ComposableConfiguration configuration)
        {
            // Yields an empty array when no property holds references.
            return configuration.Properties.Select(property => property.Value)
                                .OfType<ComposableConfigurationReferences>()
                                .ToArray();
        }
    }
}
