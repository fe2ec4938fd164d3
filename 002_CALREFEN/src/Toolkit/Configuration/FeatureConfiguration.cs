/*
 * Serializable configuration section describing one feature by name, type and description, with an
 * enabled flag and a property collection, tied to a source id through the base constructor.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Configuration
{
    [DataContract]
    [ReflectionKnownType]
    public class FeatureConfiguration : ConfigurationSection
    {
        #region Constructors

        public FeatureConfiguration(Guid sourceID, string sectionName, string name, string type, string description) : base(sourceID)
        {
            _sectionName = sectionName;
            Name = name;
            Type = type;
            Description = description;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Not serialized itself; the value travels in _sectionName below.
        /// </summary>
        [IgnoreDataMember]
        public override string SectionName => _sectionName;

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public string Type { get; private set; }

        [DataMember]
        public string Description { get; private set; }

        [DataMember]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        [DataMember]
        public PropertyCollection Properties { get; set; }

        #endregion

        #region Private fields

        /// <summary>
        /// Private field marked as a data member, so the section name survives serialization.
        /// </summary>
        [DataMember]
        private readonly string _sectionName;

        #endregion
    }
}
