using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Represents a view item that has a snapshot, e.g. profile view item
	/// </summary>
	public interface IViewItemSettingWithSnapshot
	{
		/// <summary>
		/// The ID of the snapshot to be used
		/// </summary>
		[XmlElement("SnapshotId"), DataMember(Name = "SnapshotId")]
		Guid? SnapshotId { get; set; }
	}
}
