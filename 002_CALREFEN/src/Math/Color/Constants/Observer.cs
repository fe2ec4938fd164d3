/*
 * Enum of the standard observer angle, 2° or 10°, for color calculations, serialized by XML and
 * data contract as "0" or "1".
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Math.Color.Constants
{
	/// <summary>
	/// Defines the possible standard observers
	/// </summary>
	[DataContract(Name = "Observer"), XmlRoot("Observer")]
	public enum Observer
	{
		[Description("Observer_2°"), XmlEnum("0"), EnumMember(Value = "0")]
		TwoDegrees = 0,

		[Description("Observer_10°"), XmlEnum("1"), EnumMember(Value = "1")]
		TenDegrees = 1,
	}
}
