using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Configuration
{
    /// <summary>
    /// Sections compare equal by SourceID only, so two sections of one source count as equal
    /// regardless of their content.
    /// </summary>
    [DataContract]
    public abstract class ConfigurationSection : ISource
    {
        protected ConfigurationSection(Guid sourceID)
        {
            // The list is created here for code construction. Deserialization skips constructors,
            // so OnDeserializing sets it up again.
            ConfigurationSections = new ConfigurationSectionList();
            SourceID = sourceID;
        }

        /// <summary>
        /// Gets the name of the section.
        /// This is used when scanning the configuration for a <see cref="ConfigurationSection"/>.
        /// Override to return a value that identifies this instance uniquely.
        /// </summary>
        /// <value>
        /// The name of the section.
        /// </value>
        public virtual string SectionName => GetType().Name;

        /// <summary>
        /// Gets or sets the configuration sections.
        /// Use this to create a hierarchical configuration
        /// <see cref="SectionName"/>
        /// </summary>
        /// <value>
        /// The nested configuration sections.
        /// </value>
        [DataMember(Name = "ConfigurationSections")]
        public ConfigurationSectionList ConfigurationSections { get; set; }

        /// <summary>
        /// Gets identifier of the <see cref="ISource"/> which created the <see cref="ConfigurationSection"/>
        /// </summary>
        [DataMember(Name = "SourceID")]
        public Guid SourceID { get; private set; }

        /// <summary>
        /// Retrieves a list of <see cref="ConfigurationSection"/>s of a certain type, including this configuration section if its type identifies.
        /// </summary>
        /// <typeparam name="T">The type of the <see cref="ConfigurationSection"/> to search for.</typeparam>
        /// <returns>A List of all <see cref="ConfigurationSection"/>s that either are,
        ///  or are part of this <see cref="ConfigurationSection"/>, of type T.</returns>
        public List<T> GetConfigurationSectionsByType<T>() where T : class
        {
            var list = new List<T>();
            // The search covers this section and then all nested sections depth first, in list
            // order.
            if (this is T section)
                list.Add(section);

            foreach (var nestedSection in ConfigurationSections.Select(cs => cs.GetConfigurationSectionsByType<T>()))
                list.AddRange(nestedSection);
            
            return list;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Sections of different runtime types are never equal, even with the same SourceID.
            if (obj.GetType() != GetType())
                return false;
            return Equals((ConfigurationSection)obj);
        }

        protected bool Equals(ConfigurationSection other)
        {
            return SourceID.Equals(other.SourceID);
        }

        public override int GetHashCode()
        {
            return SourceID.GetHashCode();
        }

        #region Serialization

        /// <summary>
        /// DataContract deserialization does not run constructors or field initializers. This
        /// ensures the list exists before members are read, so a stream without
        /// ConfigurationSections still yields an empty list.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Initialize();
        }

        #endregion Serialization

        private void Initialize()
        {
            ConfigurationSections = new ConfigurationSectionList();
        }
    }
}
