/*
 * Serializable description of a service by name, description and computer name, usable with both
 * data contract and XML serialization. Equality and hashing use only these three strings. Version,
 * ProtocolVersion and IsInUse are runtime-only: they are neither serialized nor compared.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Toolkit.Interface;

namespace CALREFEN.Toolkit
{
    [DataContract(Name = "GenericServiceDescription")]
    [XmlRoot("GenericServiceDescription")]
    public class GenericServiceDescription : IServiceDescription
    {
        #region Constructors

        public GenericServiceDescription()
        {
        }

        public GenericServiceDescription(string name, string description, string computerName)
        {
            Name = name;
            Description = description;
            ComputerName = computerName;
        }

        #endregion

        #region Methods

        protected bool Equals(GenericServiceDescription other)
        {
            // Ordinal, case-sensitive comparison; two null values count as equal.
            return string.Equals(Name, other.Name) && string.Equals(Description, other.Description) &&
                   string.Equals(ComputerName, other.ComputerName);
        }

        public override int GetHashCode()
        {
            // Overflow wraps instead of throwing; null parts add 0, so an instance with all three
            // values null hashes to 0.
            unchecked
            {
                var hashCode = Name?.GetHashCode() ?? 0;
                hashCode = (hashCode*397) ^ (Description?.GetHashCode() ?? 0);
                hashCode = (hashCode*397) ^ (ComputerName?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance with the same values.
            if (obj.GetType() != GetType()) return false;
            return Equals((GenericServiceDescription) obj);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setters are public; changing these three values while the object sits in a hash set
        /// or as a dictionary key changes its hash.
        /// </summary>
        [DataMember(Name = "Name")]
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [DataMember(Name = "Description")]
        [XmlAttribute("Description")]
        public string Description { get; set; }

        [DataMember(Name = "ComputerName")]
        [XmlAttribute("ComputerName")]
        public string ComputerName { get; set; }

        [IgnoreDataMember]
        [XmlIgnore]
        public VersionInfo Version { get; set; }

        [IgnoreDataMember]
        [XmlIgnore]
        public int ProtocolVersion { get; set; }

        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsInUse { get; set; }

        #endregion
    }
}
