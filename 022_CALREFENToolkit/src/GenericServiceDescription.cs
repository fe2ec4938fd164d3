/*
 * Describes a service by name, description and computer name, serializable both by data contract
 * and as XML attributes under the same names. Version, DisplayVersion, ProtocolVersion and IsInUse
 * are excluded from both serializations and from equality. Two descriptions that differ only in
 * those therefore compare equal and hash alike.
 */
using System;
using CALREFEN.Common.Reflection;
using CALREFEN.Toolkit.Interfaces;
using Update.UpdateApi;
using DataContract = System.Runtime.Serialization.DataContractAttribute;
using DataMember = System.Runtime.Serialization.DataMemberAttribute;
using IgnoreDataMember = System.Runtime.Serialization.IgnoreDataMemberAttribute;
using XmlAttribute = System.Xml.Serialization.XmlAttributeAttribute;
using XmlIgnore = System.Xml.Serialization.XmlIgnoreAttribute;
using XmlRoot = System.Xml.Serialization.XmlRootAttribute;

namespace CALREFEN.Toolkit
{
	[DataContract(Name = "GenericServiceDescription")]
	[XmlRoot("GenericServiceDescription")]
	public class GenericServiceDescription : IServiceDescription
	{
		/// <summary>
		/// XmlSerializer requires a public parameterless constructor; the properties are then
		/// filled from the XML attributes.
		/// </summary>
		public GenericServiceDescription()
		{
			
		}

		public GenericServiceDescription(string name, string description, string computerName)
		{
			Name = name;
			Description = description;
			ComputerName = computerName;
		}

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
		public string DisplayVersion { get; set; }

		[IgnoreDataMember]
		[XmlIgnore] 
		public int ProtocolVersion { get; set; }

		[IgnoreDataMember]
		[XmlIgnore] 
		public bool IsInUse { get; set; }

		#region Equals

		protected bool Equals(GenericServiceDescription other)
		{
			// Uses ordinal string comparison, in which two null values count as equal.
			return string.Equals(Name, other.Name) && string.Equals(Description, other.Description) && string.Equals(ComputerName, other.ComputerName);
		}


		public override int GetHashCode()
		{
			// unchecked lets the multiplication by 397 wrap on overflow instead of throwing in
			// checked builds. A null field contributes 0, so a description with all three fields
			// null hashes to 0.
			unchecked
			{
				var hashCode = (Name != null ? Name.GetHashCode() : 0);
				hashCode = (hashCode*397) ^ (Description != null ? Description.GetHashCode() : 0);
				hashCode = (hashCode*397) ^ (ComputerName != null ? ComputerName.GetHashCode() : 0);
				return hashCode;
			}
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Requires an exact type match, so a derived instance never equals a base instance,
			// even with equal fields.
			if (obj.GetType() != GetType()) return false;
			return Equals((GenericServiceDescription) obj);
		}

		#endregion
	}
}
