/*
 * Defines a tree of configuration sections that serialize as data contracts. Each section holds a
 * list of child sections, and that list can look up a child by name. Two sections are equal when
 * they share a runtime type and a source ID, whatever else they contain.
 * GetConfigurationSectionsByType walks the tree depth first and collects every section that is of
 * a given type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Toolkit.Data;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Configuration
{
    [CollectionDataContract]
    public class ConfigurationSectionList : List<ConfigurationSection>
    {
        public ConfigurationSection this[string sectionName]
        {
            // Returns the first child whose SectionName matches exactly, or null when none does.
            get { return this.FirstOrDefault(s => s.SectionName == sectionName); }
        }
    }

    [DataContract]
    public abstract class ConfigurationSection : ISource
    {
        protected ConfigurationSection(Guid sourceID)
        {
            ConfigurationSections = new ConfigurationSectionList();
            SourceID = sourceID;
        }
 
        /// <summary>
        /// Defaults to the runtime type name, so each subclass reports its own class name unless it
        /// overrides this.
        /// </summary>
        public virtual string SectionName => GetType().Name;

        [DataMember(Name = "ConfigurationSections")]
        public ConfigurationSectionList ConfigurationSections { get; set; }

        [DataMember(Name = "SourceID")]
        public Guid SourceID { get; private set; }
 
        public List<T> GetConfigurationSectionsByType<T>() where T : class
        {
            var foundSections = new List<T>();
            // The section itself comes first in the result, followed by the matches from each
            // child subtree in list order.
            var optionListIfAny = this as T;
            if (optionListIfAny != null)
            {
                foundSections.Add(optionListIfAny);
            }
            var lists = ConfigurationSections
                .Select(cs => cs.GetConfigurationSectionsByType<T>()).ToArray();
                foreach (var list in lists)
                {
                    foundSections.AddRange(list);
                }
            return foundSections;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requiring the same runtime type keeps sections of different subclasses unequal even
            // when their SourceIDs match.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((ConfigurationSection) obj);
        }

        protected bool Equals(ConfigurationSection other)
        {
            return SourceID.Equals(other.SourceID);
        }

        /// <summary>
        /// The hash follows SourceID alone, so it agrees with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return SourceID.GetHashCode();
        }

        /// <summary>
        /// DataContract deserialization skips constructors, so this hook creates the child list
        /// before members are read; without it the list would stay null when the member is absent.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Initialize();
        }

        private void Initialize()
        {
            ConfigurationSections = new ConfigurationSectionList();
        }
        
    }

}
